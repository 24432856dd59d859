/*
 * Writes a warning to standard error, tagged with the caller object's full type name.
 */
using System;

namespace CALRIBEX.LANVARO.Diagnostics
{
    public static class LoggingExtension
    {
        public static void TraceWarning(this object source, string message)
        {
            Console.Error.WriteLine("warning: {0}: {1}", source.GetType().FullName, message);
        }
    }
}
