using System;
using System.Diagnostics;

namespace ralnelia.Services.Logging
{
    /// <summary>
    /// Writes errors to the console's error output and debug messages to the debug output.
    /// </summary>
    public class LogService : ILogService
    {
        public void LogError(Exception exception, string methodName, string param)
        {
            Console.Error.WriteLine($"ERROR {methodName} ({param}): {exception}");
        }

        public void LogDebug(string methodName, string param, string message)
        {
            Debug.WriteLine($"DEBUG {methodName} ({param}): {message}");
        }
    }
}
