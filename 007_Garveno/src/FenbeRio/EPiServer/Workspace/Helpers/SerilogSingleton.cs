/*
 * Process-wide logger that forwards error, info and debug messages to a Graylog server over HTTP.
 * On first access, Instance reads the URL and port from the first Workspace under the root page
 * and builds the Serilog logger under a five-second timeout. The _grayLogValid flag gates every
 * write. It is set to false when settings are missing, when setup fails, or when any write throws
 * or runs past 200 ms. Nothing here sets it back to true, so later messages are dropped silently.
 */
using Garveno.Translate;
using Polly;
using Serilog;
using Serilog.Sinks.Graylog;
using Serilog.Sinks.Graylog.Core.Transport;
using System;
using System.Linq;

namespace FenbeRio.EPiServer.Workspace.Helpers
{
    public sealed class SerilogSingleton
    {
        private Serilog.Core.Logger _logger;
        private const TransportType TransportTypeOption = TransportType.Http;
        /// <summary>
        /// The log methods read this without a lock; the constructor and ChangeGrayLogState write
        /// it.
        /// </summary>
        private bool _grayLogValid;
        /// <summary>
        /// Setting these after construction does not rebuild the logger, which keeps the values it
        /// was built with.
        /// </summary>
        public string GrayLogUrl { get; set; }

        public int GrayLogPort { get; set; }

        private static SerilogSingleton _instance;
        private static readonly object LockObj = new object();

        /// <summary>
        /// Each log call gets this budget; a slower write throws a timeout and turns logging off.
        /// </summary>
        private readonly TimeSpan _executeTime = TimeSpan.FromMilliseconds(200);

        private SerilogSingleton(string url, int port)
        {
            // An empty URL, or a port of zero or less, skips setup and leaves logging off.
            if (!string.IsNullOrEmpty(url) && port > 0)
            {
                try
                {
                    // The int overload counts seconds; the pessimistic strategy runs the delegate
                    // on another thread and stops waiting when the time runs out.
                    var timeout = Policy.Timeout(5, Polly.Timeout.TimeoutStrategy.Pessimistic);
                    timeout.Execute(() =>
                    {
                        GrayLogUrl = url;
                        GrayLogPort = port;
                        _logger = new LoggerConfiguration().WriteTo.Graylog(
                            new Serilog.Sinks.Graylog.Core.GraylogSinkOptions
                            {
                                HostnameOrAddress = GrayLogUrl,
                                Port = GrayLogPort,
                                TransportType = TransportType.Http,
                                StackTraceDepth = 10,
                                MinimumLogEventLevel = Serilog.Events.LogEventLevel.Verbose
                            }).CreateLogger();
                        // Uses the lock-free setter because Instance already holds LockObj while
                        // this delegate runs on another thread, so the locking version would wait
                        // on the caller's lock.
                        ChangeGrayLogStateWithoutLock(true);
                    });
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
                {
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            // Settings are read only once; a null workspace leaves an empty URL
                            // and port 0, so logging stays off.
                            var serviceLocator = global::EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<global::EPiServer.IContentRepository>();
                            var workspace = serviceLocator.GetChildren<Garveno.Translate.Workspace>(
                                global::EPiServer.Core.ContentReference.RootPage).FirstOrDefault();
                            var gLogUrl = string.Empty;
                            var gLogPort = 0;
                            if (workspace != null)
                            {
                                gLogUrl = workspace.GrayLogUrl;
                                gLogPort = workspace.GrayLogPort;
                            }

                            _instance = new SerilogSingleton(gLogUrl, gLogPort);
                        }
                    }
                }

                return _instance;
            }
        }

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

        public void LogError(string message)
        {
            try
            {
                // Every log method has this shape: a timeout policy around a flag-gated write,
                // where any exception turns off further logging.
                var timeout = Policy.Timeout(_executeTime, Polly.Timeout.TimeoutStrategy.Pessimistic);
                timeout.Execute(() =>
                {
                    if (_grayLogValid) _logger.Error(message);
                });
            }
            catch
            {
                ChangeGrayLogState(false);
            }
        }

        public void LogError(string message, Exception exception)
        {
            try
            {
                var timeout = Policy.Timeout(_executeTime, Polly.Timeout.TimeoutStrategy.Pessimistic);
                timeout.Execute(() =>
                {
                    if (_grayLogValid) _logger.Error(exception, message);
                });
            }
            catch
            {
                ChangeGrayLogState(false);
            }
        }

        public void LogInfo(string message)
        {
            try
            {
                var timeout = Policy.Timeout(_executeTime, Polly.Timeout.TimeoutStrategy.Pessimistic);
                timeout.Execute(() =>
                {
                    if (_grayLogValid) _logger.Information(message);
                });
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
                var timeout = Policy.Timeout(_executeTime, Polly.Timeout.TimeoutStrategy.Pessimistic);
                timeout.Execute(() =>
                {
                    if (_grayLogValid) _logger.Debug(message);
                });
            }
            catch
            {
                ChangeGrayLogState(false);
            }
        }
    }
}
