/*
 * Exposes a REST store that runs translation job actions (send, import, publish, cancel) through
 * ILionJobService and reports failures in a ResultModel instead of throwing. Any exception is
 * caught, turned into Error and ErrorMessage on the result, and logged. If the job id resolves to
 * a TranslationProject, the log entry carries a writable clone of that project. The clone's error
 * fields are set only while its status is below PARTIALLY_COMPLETED. StringExtension.AddTop builds
 * the multi-line error text.
 */
using System;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Common.Exceptions;
using EPiServer;
using System.Threading.Tasks;

namespace Garveno.Translate
{
    [RestStore("lionjobstore11")]
    public class LionJobStore : RestControllerBase
    {
        private readonly Log4NetLogger _logger;
        private readonly ILionJobService _lionJobService;
        private readonly ILionHandleErrorService _lionHandleErrorService;
        private readonly IContentRepository _contentRepository;

        public LionJobStore(ILionJobService lionJobService, ILionHandleErrorService lionHandleErrorService, IContentRepository contentRepository)
        {
            _logger = new Log4NetLogger("Garveno");
            _lionHandleErrorService = lionHandleErrorService;
            _lionJobService = lionJobService;
            _contentRepository = contentRepository;
        }

        /// <summary>
        /// The id route argument is not read. The job is identified by jobDto.Id and, for import
        /// and publish, jobDto.Language.
        /// </summary>
        public async Task<RestResult> Post(string id, LionJobRequestDto jobDto)
        {

            var result = new ResultModel();
            try
            {
                // A null DTO or a missing action throws inside the try block. It is therefore
                // reported through the catch like any other failure.
                if (jobDto == null || string.IsNullOrEmpty(jobDto.Action))
                {
                    throw new WrongDtoException(jobDto);
                }

                // Actions are matched exactly and case-sensitively. An unknown action runs nothing
                // and returns a result with no error set.
                if (jobDto.Action == "send")
                {
                    await _lionJobService.SendJobAsync(jobDto.Id).ConfigureAwait(false);
                }
                else
                {
                    if (jobDto.Action == "import")
                    {
                        await _lionJobService.ImportJobAsync(jobDto.Id, jobDto.Language).ConfigureAwait(false);
                    }
                    else
                    {
                        if (jobDto.Action == "publish")
                        {
                            await _lionJobService.PublishJobAsync(jobDto.Id, jobDto.Language).ConfigureAwait(false);
                        }
                        else
                        {
                            if (jobDto.Action == "cancel")
                            {
                                await _lionJobService.CancelJobAsync(jobDto.Id).ConfigureAwait(false);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result.Error = true;

                // This type is tested before the general AggregateException case, so its own
                // branch is chosen first.
                if (e is BeforeSendAggregateException bsae)
                {
                    foreach (Exception exception in bsae.InnerExceptions)
                    {
                        // AddTop prepends each message, so they come out newest first. With inner
                        // messages "A" then "B" and an empty start, the text becomes "A\n" and
                        // then "B\nA\n".
                        result.ErrorMessage = result.ErrorMessage.AddTop(exception.Message);
                    }
                }
                else
                {
                    if (e is AggregateException ae)
                    {
                        foreach (Exception exception in ae.InnerExceptions)
                        {
                            result.ErrorMessage = result.ErrorMessage.AddTop(exception.Message);
                        }
                    }
                    else
                    {
                        // The catch variable cannot be null here, so this branch always takes the
                        // message of a single non-aggregate exception.
                        if (e != null)
                        {
                            result.ErrorMessage = e.Message;
                        }
                    }
                }

                // jobDto.Id is treated as a content id. If it is not a TranslationProject, only
                // the message and the exception are logged.
                if (jobDto != null && _contentRepository.TryGet<TranslationProject>(new ContentReference(jobDto.Id), out var project))
                {
                    // The stored project is read-only, so a writable clone is needed to set Error
                    // and ErrorMessage. The clone is passed to the logger, not saved.
                    var copyProject = project.CreateWritableClone() as TranslationProject;

                    // Projects already at PARTIALLY_COMPLETED or later keep their error fields
                    // unchanged on the clone, though the failure is still logged with it.
                    if (copyProject.Status < TranslationStatus.PARTIALLY_COMPLETED)
                    {
                        copyProject.Error = true;
                        copyProject.ErrorMessage = result.ErrorMessage;
                    }

                    _logger.LogErrorLion(copyProject, e);
                }
                else
                {
                    _logger.LogErrorLion(result.ErrorMessage, e);
                }
            }

            return Rest(result);
        }

        public RestResult Put(string entity)
        {
            return null;
        }
        public RestResult Delete(EPiServer.Core.ContentReference id)
        {
            return null;
        }
    }

    public static class StringExtension
    {
        /// <summary>
        /// A null or empty str is treated as empty, so the result always ends with a newline.
        /// "x".AddTop("y") gives "y\nx", and ((string)null).AddTop("y") gives "y\n".
        /// </summary>
        public static string AddTop(this string str, string addStr)
        {
            if (string.IsNullOrEmpty(str))
            {
                str = string.Empty;
            }
            return addStr + "\n" + str;
        }
    }
}
