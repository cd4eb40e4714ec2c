/*
 * Implements IMyLogger by sending each message to an EPiServer ILogger, named at construction, and
 * to SerilogSingleton.Instance. Overloads that take a TranslationProject or
 * TranslationProjectAsset also prepend the text to that item's Log property and save it through
 * the content repository. Error and information text is stamped with a bracketed tag and the
 * current UTC time, from either the expression-bodied prefix properties or the equivalent
 * GetPrefix...Now methods. The Lion overloads build error text with GetMessageException, which
 * also folds exception messages and stack traces into the stored log. Failures while saving a log
 * entry are caught and reported to ILogger only, so a failed save does not throw out of a logging
 * call.
 */
using GarnoNex;
using IMyLogger = FenbeRio.EPiServer.Workspace.Helpers.IMyLogger;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using FenbeRio.EPiServer.Workspace.Helpers;
using System;

namespace Garveno.Translate
{
    public class Log4NetLogger : IMyLogger
    {
        /// <summary>
        /// Expression-bodied, so each read builds a fresh timestamp rather than one fixed when the
        /// class loaded.
        /// </summary>
        private static string _prefixError => $"[Garveno Error][{DateTime.Now.ToUniversalTime()}] ";
        private static string _prefixInfo => $"[Garveno Information][{DateTime.Now.ToUniversalTime()}] ";
        private readonly ILogger _logger;
        private const string exceptionsHr = "\n=======================================================\n";
        private const string innerExceptionsHr = "\n.......................................................\n";

        /// <summary>
        /// Static Injected wrapper shared by all instances; the repository is resolved through
        /// Service when a log entry is saved.
        /// </summary>
        private static Injected<IContentRepository> _contentRepository;

        public void LogError(string message)
        {
            message = _prefixError + message;
            _logger.Error(message);

            //Log to SURI
            SerilogSingleton.Instance.LogError(message);
        }
        public void LogError(TranslationProject writeableJob, string message)
        {
            string writeMessage = _prefixError + message;
            SaveJobLog(writeableJob, writeMessage);    
            _logger.Error(message);
            //Log to SURI
            SerilogSingleton.Instance.LogError(message);

        }
        public void LogError(TranslationProjectAsset writeableAsset, string message)
        {
            string writeMessage = _prefixError + message;
            SaveAssetLog(writeableAsset, writeMessage);
            _logger.Error(writeMessage);
            //Log to SURI
            SerilogSingleton.Instance.LogError(message);


        }
        public void LogError(string message , Exception exception)
        {
            message = _prefixError + message;
            _logger.Error(message, exception);
            //Log to SURI
            SerilogSingleton.Instance.LogError(message, exception);
        }
        public void LogError(TranslationProject writeableJob, Exception exception, params string[] messages)
        {
            // The item log stores only the prefixed messages joined with commas; the exception
            // text and stack trace are appended afterwards for the ILogger and Serilog outputs
            // only. With messages 'a' and 'b', the item log gets the prefix followed by 'a,b'.
            string message = _prefixError + string.Join(",", messages);
            SaveJobLog(writeableJob, message);

            message = message + $" ({exception.Message})\n\t\t{exception.StackTrace}";
            _logger.Error(message, exception);
            //Log to SURI
            SerilogSingleton.Instance.LogError(message, exception);
        }
        public void LogError(TranslationProjectAsset writeableAsset, Exception exception, params string[] messages)
        {
            // Same split as the project overload: the asset log receives the short text and the
            // two log outputs get the exception details.
            string message = _prefixError + string.Join(",", messages);
            SaveAssetLog(writeableAsset, message);

            message = message + $" ({exception.Message})\n\t\t{exception.StackTrace}";
            _logger.Error(message, exception);
            //Log to SURI
            SerilogSingleton.Instance.LogError(message, exception);
        }
        

        public void LogInfo(string message)
        {
            message = _prefixInfo + message;
            _logger.Log(Level.Information, message);
       
            //Log to SURI
            SerilogSingleton.Instance.LogInfo(message);

        }
        public void LogInfo(TranslationProject writeableJob, string message)
        {
            string writeMessage = _prefixInfo + message ;
            SaveJobLog(writeableJob, writeMessage);
            _logger.Log(Level.Information, writeMessage);
            //Log to SURI
            SerilogSingleton.Instance.LogInfo(writeMessage);
        }
        public void LogInfo(TranslationProjectAsset writeableAsset, string message)
        {
            string writeMessage = _prefixInfo + message;
            SaveAssetLog(writeableAsset, writeMessage);
            _logger.Log(Level.Information, writeMessage);
            //Log to SURI
            SerilogSingleton.Instance.LogInfo(writeMessage);
        }


        public void LogDebug(string message)
        {
            // Debug text gets no prefix and is never written to a project or asset log.
            _logger.Log(Level.Debug, message);
            //Log to SURI
            SerilogSingleton.Instance.LogDebug(message);
        }
        /// <summary>
        /// Each construction obtains a named logger from LogManager and also emits an information
        /// message through SerilogSingleton.
        /// </summary>
        public Log4NetLogger(string loggerName)
        {
            _logger = LogManager.Instance.GetLogger(loggerName);
            //Log to SURI
            SerilogSingleton.Instance.LogInfo($@"Welcome to gelf4net with GrayLog");

        }

        private static string GetPrefixErrorNow()
        {
            return $"[Garveno Error][{DateTime.Now.ToUniversalTime()}] ";
        }
        private static string GetPrefixInfoNow()
        {
            return $"[Garveno Information][{DateTime.Now.ToUniversalTime()}] ";
        }

        public void LogErrorLion(string message)
        {
            // Resolves to the params-only GetMessageException overload, which prefixes, joins with
            // commas and trims, adding no exception detail.
            message = GetMessageException(message);
            _logger.Error(message);
         
            //Log to SURI
            SerilogSingleton.Instance.LogError(message);

        }
        public void LogErrorLion(TranslationProject writeableJob, params string[] messages)
        {
            string writeMessage = GetMessageException(messages);
            SaveJobLog(writeableJob, writeMessage);
            _logger.Error(writeMessage);

            //Log to SURI
            SerilogSingleton.Instance.LogError(writeMessage);

        }     

        public void LogErrorLion(string message, Exception exception)
        {
            message = GetMessageException(message);
            _logger.Error(message, exception);

            //Log to SURI
            SerilogSingleton.Instance.LogError(message, exception);
        }

        public void LogErrorLion(TranslationProject writeableJob, Exception exception, params string[] messages)
        {
            // Unlike LogError with a project, the full exception text built here is also what gets
            // saved into the project's Log.
            string writeMessage = GetMessageException(exception, messages);
            SaveJobLog(writeableJob, writeMessage);
            _logger.Error(writeMessage, exception);

            //Log to SURI
            SerilogSingleton.Instance.LogError(writeMessage, exception);
        }
        public void LogErrorLion(TranslationProjectAsset writeableAsset, Exception exception, params string[] messages)
        {

            string writeMessage = GetMessageException(exception, messages);
            SaveAssetLog(writeableAsset, writeMessage);
            _logger.Error(writeMessage, exception);

            //Log to SURI
            SerilogSingleton.Instance.LogError(writeMessage, exception);
        }


        public void LogInfoLion(string message)
        {
            // GetPrefixInfoNow produces the same text as _prefixInfo, so these output lines match
            // LogInfo's.
            message = GetPrefixInfoNow() + message;
            _logger.Log(Level.Information, message);

            //Log to SURI
            SerilogSingleton.Instance.LogInfo(message);

        }
        public void LogInfoLion(TranslationProject writeableJob, string message)
        {
            string writeMessage = GetPrefixInfoNow() + message;
            SaveJobLog(writeableJob, writeMessage);
            _logger.Log(Level.Information, writeMessage);
            //Log to SURI
            SerilogSingleton.Instance.LogInfo(writeMessage);

        }
        public void LogInfoLion(TranslationProjectAsset writeableAsset, string message)
        {
            string writeMessage = GetPrefixInfoNow() + message;
            SaveAssetLog(writeableAsset, writeMessage);
            _logger.Log(Level.Information, writeMessage);
            //Log to SURI
            SerilogSingleton.Instance.LogInfo(writeMessage);

        }
        
        private void SaveJobLog(TranslationProject job, string message)
        {
            try
            {
                if (job == null)
                {
                    return;
                }

                TranslationProject writeableJob;

                // Content fetched from the repository is read-only; a writable clone is edited
                // instead, so the caller's instance keeps its old Log value.
                if (job.IsReadOnly)
                {
                    writeableJob = job.CreateWritableClone() as TranslationProject;
                }
                else
                {
                    writeableJob = job;
                }

                // The newest entry goes first, separated from older text by the '=' rule line; for
                // example, an existing Log 'B' and message 'A' become 'A', the rule, then 'B'.
                writeableJob.Log = message + exceptionsHr + writeableJob.Log;
                // Saved with the ForceNewVersion and ForceCurrentVersion flags and no access
                // check; any exception from the clone, cast or save lands in the catch below.
                _contentRepository.Service.Save(writeableJob, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
            catch
            {
                // The original message is not retried or rethrown; only this fixed text reaches
                // ILogger, and Serilog receives nothing about the failure.
                _logger.Error("SaveJobLog failed!!!");
            }
        }
        
        private void SaveAssetLog(TranslationProjectAsset asset, string message)
        {
            try
            {
                if (asset == null)
                {
                    return;
                }

                TranslationProjectAsset writeableAsset;

                if (asset.IsReadOnly)
                {
                    writeableAsset = asset.CreateWritableClone() as TranslationProjectAsset;
                }
                else
                {
                    writeableAsset = asset;
                }

                // Asset logs follow the same newest-first layout as project logs.
                writeableAsset.Log = message + exceptionsHr + writeableAsset.Log;
                _contentRepository.Service.Save(writeableAsset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
            catch
            {
                _logger.Error("SaveAssetLog failed!!!");
            }
        }
        
        private static string GetMessageException(Exception exception, params string[] messages)
        {
            string message = GetPrefixErrorNow() + string.Join(",", messages);

            // The newline separates the joined messages from the exception block only when at
            // least one message was given.
            if (messages != null && messages.Length != 0) message += "\n";
            
            if (exception is AggregateException aggregateException)
            {
                // Each inner exception contributes its message, its own inner exception's stack
                // trace and its stack trace, with the dotted rule between entries; three inner
                // exceptions produce two rules.
                for (int i = 0; i < aggregateException.InnerExceptions.Count; i++)
                {
                    var innerException = aggregateException.InnerExceptions[i];
                    message += $"({innerException.Message})\n\t\tInner: {innerException.InnerException?.StackTrace}\n\t\tFinal: {innerException.StackTrace}";
                    if (i != aggregateException.InnerExceptions.Count - 1)
                    {
                        message += innerExceptionsHr;
                    }
                }
            }
            else
            {
                // A non-aggregate exception contributes one block; a missing InnerException leaves
                // the Inner part empty through the null-conditional.
                message += $"({exception.Message})\n\t\tInner: {exception.InnerException?.StackTrace}\n\t\tFinal: {exception.StackTrace}";
            }

            // Trim drops trailing whitespace, such as the space after 'Final:' when the stack
            // trace is null.
            return message.Trim();
        }
        private static string GetMessageException(params string[] messages)
        {
            return (GetPrefixErrorNow() + string.Join(",", messages)).Trim();
        }
    }
}
