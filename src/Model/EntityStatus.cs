/*
 * A display status, a severity with its text, as returned by GetStatus of status containers.
 */
namespace CALRIBEX.LANVARO.Model
{
    public class EntityStatus
    {
        /// <summary>
        /// Success comes first, so it is the default.
        /// </summary>
        public enum StatusSeverity
        {
            Success,
            Warning,
            Error
        }

        public EntityStatus(StatusSeverity severity, string text)
        {
            Severity = severity;
            Text = text;
        }

        public virtual StatusSeverity Severity
        {
            get;
            set;
        }

        public virtual string Text
        {
            get;
            set;
        }
    }
}
