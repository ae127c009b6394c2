using System;
using System.Diagnostics;

namespace CoreLib.Diagnostics
{
    public static class TraceWriter
    {
        /// <summary>
        /// Writes a message and the exception it is about to the trace listeners.
        /// </summary>
        public static void WriteLine(string message, Exception exception)
        {
            Trace.WriteLine(exception == null ? message : $"{message} {exception}");
        }
    }
}
