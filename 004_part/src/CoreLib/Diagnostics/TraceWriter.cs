namespace CoreLib.Diagnostics
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Writes messages to the trace listeners.
    /// </summary>
    public static class TraceWriter
    {
        public static void WriteLine(string message, Exception ex)
        {
            Trace.WriteLine($"{message} {ex}");
        }
    }
}
