/*
 * Error and debug logging contract.
 */
using System;

namespace ralnelia.Services.Logging
{
    public interface ILogService
    {
        void LogError(Exception exception, string methodName, string param);
        /// <summary>
        /// A default interface method that forwards to the three-argument LogError with an empty
        /// param, so implementers need not write it.
        /// </summary>
        void LogError(Exception exception, string loggerParameters) => LogError(exception, loggerParameters, "");
        void LogDebug(string methodName, string param, string message);
    }
}
