using System;
using System.Diagnostics;

namespace Telbeno.Lmo.Logger
{
    /// <summary>
    /// AddInTrace
    /// </summary>
    public static class AddInTrace
    {
        /// <summary>
        /// Writes the line to the trace listeners of the app config.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void WriteLine(string message)
        {
            // Trace calls are compiled in only when TRACE is defined; listeners come from the
            // configuration file.
            Trace.WriteLine(message);
        }

        /// <summary>
        /// Writes the exception to the trace listeners of the app config.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static void WriteException(Exception exception)
        {
            // ToString includes the type, message and stack trace. A null exception throws
            // NullReferenceException here.
            Trace.WriteLine(exception.ToString());
        }
    }
}
