/*
 * Implements IMyLogger by writing each message at the matching level to two places: an EPiServer
 * logger chosen by name at construction, and the shared SerilogSingleton instance.
 */
using System;
using EPiServer.Logging;
using FenbeRio.EPiServer.Workspace.Helpers;

namespace Garveno.Translate
{
    public class Log4NetLogger : IMyLogger
    {
        private readonly EPiServer.Logging.ILogger _logger;

        public void LogError(string message)
        {
            _logger.Error(message);
            SerilogSingleton.Instance.LogError(message);
        }

        public void LogError(string message, Exception exception)
        {
            _logger.Error(message, exception);
            SerilogSingleton.Instance.LogError(message, exception);
        }

        public void LogInfo(string message)
        {
            _logger.Log(Level.Information, message);
            SerilogSingleton.Instance.LogInfo(message);
        }

        public void LogDebug(string message)
        {
            _logger.Log(Level.Debug, message);
            SerilogSingleton.Instance.LogDebug(message);
        }

        public Log4NetLogger(string loggerName)
        {
            // The named logger is resolved once here, and every log method depends on it.
            this._logger = LogManager.Instance.GetLogger(loggerName);
            // Each construction writes this info message to the Serilog logger.
            SerilogSingleton.Instance.LogInfo("Welcome to gelf4net with GrayLog");
        }
    }
}
