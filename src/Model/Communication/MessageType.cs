/*
 * Kinds of message; Text comes first, so it is the default value.
 */
namespace CALRIBEX.LANVARO.Model.Communication
{
    public enum MessageType
    {
        Text,
        Command,
        Photo,
        Document
    }
}
