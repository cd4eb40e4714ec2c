/*
 * Builds log lines with an info or error prefix and a UTC timestamp, and passes them to the given
 * ILogger; a null logger skips only that write. Overloads that take a project or asset first save
 * the line into that item's Log through the content repository, so every such call is a repository
 * save, and a null project or asset skips only the save. GetMicrosoftLogger returns the logger set
 * by SetLogger, then one from LoggerFactory, then a NullLogger. Error text built with an exception
 * lists the message and stack traces of each inner exception of an AggregateException, or of the
 * single exception.
 */
using System;
using EPiServer;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.Logging;

namespace Garveno.Translate
{
    /// <summary>
    /// The add-on's logging on Microsoft.Extensions.Logging. The "Lion" calls also write the line at
    /// the top of the project's or the asset's Log.
    /// </summary>
    public static class MicrosoftLogger
    {
        /// <summary>
        /// Used by the two Save methods, not for exceptions: it separates a new entry from the
        /// older text of a saved Log.
        /// </summary>
        private const string exceptionsHr = "\n=======================================================\n";
        /// <summary>
        /// Goes between the entries of an AggregateException's inner exceptions within one error
        /// message.
        /// </summary>
        private const string innerExceptionsHr = "\n.......................................................\n";
        /// <summary>
        /// Set by SetLogger; while it is null, GetMicrosoftLogger falls back to LoggerFactory.
        /// </summary>
        private static ILogger _logger;

        public static ILoggerFactory LoggerFactory { get; set; }

        public static void SetLogger(ILogger logger)
        {
            _logger = logger;
        }

        public static ILogger GetMicrosoftLogger()
        {
            // A logger from LoggerFactory is created on each call and is not stored in _logger;
            // with neither source set, callers still get a usable NullLogger.
            return _logger ?? LoggerFactory?.CreateLogger("Garveno") ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
        }

        public static void LogInfoLion(this ILogger logger, params string[] messages)
        {
            // Messages are joined by a comma with no space, e.g. ("a", "b") gives the prefix
            // followed by "a,b".
            logger?.LogInformation(GetPrefixInfoNow() + string.Join(",", messages));
        }

        public static void LogInfoLion(this ILogger logger, TranslationProject writeableJob, string message)
        {
            // The same prefixed text goes to the project's Log and to the logger, and it is saved
            // before it is logged.
            var writeMessage = GetPrefixInfoNow() + message;
            SaveJobLog(writeableJob, writeMessage);
            logger?.LogInformation(writeMessage);
        }

        public static void LogInfoLion(this ILogger logger, TranslationProjectAsset writeableAsset, string message)
        {
            var writeMessage = GetPrefixInfoNow() + message;
            SaveAssetLog(writeableAsset, writeMessage);
            logger?.LogInformation(writeMessage);
        }

        public static void LogErrorLion(this ILogger logger, params string[] messages)
        {
            // The error prefix plus the comma-joined messages, trimmed, with no exception details.
            logger?.LogError(GetMessageException(messages));
        }

        public static void LogErrorLion(this ILogger logger, TranslationProject writeableJob, params string[] messages)
        {
            var writeMessage = GetMessageException(messages);
            SaveJobLog(writeableJob, writeMessage);
            logger?.LogError(writeMessage);
        }

        public static void LogErrorLion(this ILogger logger, Exception exception, params string[] messages)
        {
            // The exception object also goes to the logger, beside text that already holds its
            // messages and stack traces.
            logger?.LogError(exception, GetMessageException(exception, messages));
        }

        public static void LogErrorLion(this ILogger logger, TranslationProject writeableJob, Exception exception, params string[] messages)
        {
            var writeMessage = GetMessageException(exception, messages);
            SaveJobLog(writeableJob, writeMessage);
            logger?.LogError(exception, writeMessage);
        }

        public static void LogErrorLion(this ILogger logger, TranslationProjectAsset writeableAsset, Exception exception, params string[] messages)
        {
            var writeMessage = GetMessageException(exception, messages);
            SaveAssetLog(writeableAsset, writeMessage);
            logger?.LogError(exception, writeMessage);
        }

        private static void SaveJobLog(TranslationProject job, string message)
        {
            if (job == null)
            {
                return;
            }

            // A read-only project is cloned with CreateWritableClone before its Log changes, and
            // the clone, not the caller's object, is the one saved.
            var writeableJob = job.IsReadOnly ? job.CreateWritableClone() as TranslationProject : job;
            // Newest first: a Log of "old" and a message of "new" give "new", then the dashed
            // separator, then "old".
            writeableJob.Log = message + exceptionsHr + writeableJob.Log;
            // Saved with ForceNewVersion and ForceCurrentVersion and AccessLevel.NoAccess as the
            // access level required of the current user.
            ServiceLocator.Current.GetInstance<IContentRepository>().Save(writeableJob, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        private static void SaveAssetLog(TranslationProjectAsset asset, string message)
        {
            if (asset == null)
            {
                return;
            }

            // Same steps as SaveJobLog, applied to an asset.
            var writeableAsset = asset.IsReadOnly ? asset.CreateWritableClone() as TranslationProjectAsset : asset;
            writeableAsset.Log = message + exceptionsHr + writeableAsset.Log;
            ServiceLocator.Current.GetInstance<IContentRepository>().Save(writeableAsset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        private static string GetPrefixErrorNow()
        {
            // The UTC time is formatted with the current culture's default date and time pattern.
            return $"[Garveno Error][{DateTime.Now.ToUniversalTime()}] ";
        }

        private static string GetPrefixInfoNow()
        {
            return $"[Garveno Information][{DateTime.Now.ToUniversalTime()}] ";
        }

        private static string GetMessageException(Exception exception, params string[] messages)
        {
            // Starts from the prefixed, comma-joined messages; a line break is added only when at
            // least one message was given.
            var message = GetMessageException(messages);
            if (messages != null && messages.Length != 0) message += "\n";
            // An AggregateException is split into its inner exceptions. Any other exception, or
            // null, becomes a one-item list, and a null entry prints as empty parentheses and
            // blank traces.
            var exceptions = exception is AggregateException aggregateException ? aggregateException.InnerExceptions : Array.AsReadOnly(new[] { exception });
            // For each entry: its message in parentheses, then on tab-indented lines the inner
            // exception's stack trace and the entry's own stack trace; entries are joined by the
            // dotted separator.
            message += string.Join(innerExceptionsHr, System.Linq.Enumerable.Select(exceptions, e => $"({e?.Message})\n\t\tInner: {e?.InnerException?.StackTrace}\n\t\tFinal: {e?.StackTrace}"));
            // Trim removes the trailing space left after "Final:" when the last stack trace is
            // null.
            return message.Trim();
        }

        private static string GetMessageException(params string[] messages)
        {
            // With no messages, the result is just the prefix, because Trim drops its trailing
            // space.
            return (GetPrefixErrorNow() + string.Join(",", messages)).Trim();
        }
    }
}
