/*
 * Writes each log entry as one line to standard error: the UTC time in universal format, the
 * severity name, the caller in brackets, then the message or the exception's full text.
 */
using System;

namespace CVWebControllerCommserveStandard
{
    public enum Severity { verbose, trace, info, warning, error }

    public static class Logger
    {
        public static void Write(Severity severity, string message, string caller)
        {
            Console.Error.WriteLine("{0:u} {1} [{2}] {3}", DateTime.UtcNow, severity, caller, message);
        }

        public static void Write(Severity severity, Exception exception, string caller)
        {
            Write(severity, exception.ToString(), caller);
        }
    }
}
