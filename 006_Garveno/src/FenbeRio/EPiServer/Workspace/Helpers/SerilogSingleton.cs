/*
 * Provides one process-wide Serilog logger that writes to Graylog over HTTP. On first access to
 * Instance, the Graylog URL and port are read from the first Workspace item under the root page
 * and passed to the constructor, which builds the logger. _grayLogValid gates every log call. It
 * becomes false when the URL is empty, the port is not positive, logger creation throws, or any
 * log call throws. Only the constructor ever sets it true, and _instance is never reset, so once
 * logging is switched off it stays off for the life of the process.
 */
using Serilog;
using Serilog.Core;
using Serilog.Sinks.Graylog;
using Serilog.Sinks.Graylog.Core;
using System;
using System.Linq;
using Serilog.Sinks.Graylog.Core.Transport;
using EPiServer.ServiceLocation;
using EPiServer;
using EPiServer.Core;


namespace FenbeRio.EPiServer.Workspace.Helpers
{
    public sealed class SerilogSingleton
    {
        private Logger _logger;
        /// <summary>
        /// Read by the log methods without taking LockObj.
        /// </summary>
        private bool _grayLogValid;
        private static SerilogSingleton _instance;
        private static readonly object LockObj = new object();
        public string GrayLogUrl { get; set; }
        public int GrayLogPort { get; set; }
        private readonly TimeSpan _executeTime;
        /// <summary>
        /// Logging is enabled only for a non-empty URL together with a port above zero; the 0 used
        /// when no Workspace exists disables it.
        /// </summary>
        private SerilogSingleton(string url, int port)
        {
            _executeTime = TimeSpan.FromMilliseconds(200);
            if (!string.IsNullOrEmpty(url) && port > 0)
            {
                try
                {
                    GrayLogUrl = url;
                    GrayLogPort = port;
                    // The sink's minimum level is Verbose, and each logged exception carries up to
                    // 10 stack frames.
                    _logger = new LoggerConfiguration()
                                  .WriteTo.Graylog(new GraylogSinkOptions
                                      {
                                          HostnameOrAddress = GrayLogUrl,
                                          Port = GrayLogPort,
                                          TransportType = TransportType.Http,
                                          StackTraceDepth = 10,
                                          MinimumLogEventLevel = Serilog.Events.LogEventLevel.Verbose


                                      }).CreateLogger();

                    // The constructor runs while Instance holds LockObj, and this variant writes
                    // the flag without taking the lock again.
                    ChangeGrayLogStateWithoutLock(true);
                }
                catch
                {
                    ChangeGrayLogStateWithoutLock(false);
                }
            }
            else
            {
                ChangeGrayLogStateWithoutLock(false);
            }
            
        }

        public static SerilogSingleton Instance
        {
            get
            {
                if (_instance == null)
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            // Settings are read only once, while the instance is being created.
                            var ws = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Garveno.Translate.Workspace>(ContentReference.RootPage).FirstOrDefault();
                            string url = string.Empty;
                            int port = 0;
                            if (ws != null)
                            {
                                url = ws.GrayLogUrl;
                                port = ws.GrayLogPort;
                            }
                            _instance = new SerilogSingleton(url, port);
                            
                        }
                    }

                return _instance;
            }
        }

        /// <summary>
        /// Locks on the same static LockObj that guards creation of the instance.
        /// </summary>
        private void ChangeGrayLogState(bool val)
        {
            lock (LockObj)
            {
                _grayLogValid = val;
            }
        }

        private void ChangeGrayLogStateWithoutLock(bool val)
        {
            _grayLogValid = val;
        }

        /// <summary>
        /// Exceptions are swallowed; a failure only switches logging off.
        /// </summary>
        public void LogError(string message)
        {
            try
            {
                if (_grayLogValid)
                {
                    _logger.Error(message);
                }

            }
            catch (Exception ex)
            {
                // After this, later calls skip the logger entirely.
                ChangeGrayLogState(false);
            }
        }

        public void LogError(string message, Exception exception)
        {
            try
            {
                if (_grayLogValid)
                {
                    _logger.Error(exception, message);
                }
            }
            catch (Exception ex)
            {
                ChangeGrayLogState(false);

            }
        }


        public void LogInfo(string message)
        {
            try
            {
                if (_grayLogValid)
                {
                    _logger.Information(message);

                }
            }
            catch
            {
                ChangeGrayLogState(false);
            }
        }

        public void LogDebug(string message)
        {
            try
            {
                if (_grayLogValid)
                {
                    _logger.Debug(message);
                }
            }
            catch
            {
                ChangeGrayLogState(false);
            }
        }
    }
}
