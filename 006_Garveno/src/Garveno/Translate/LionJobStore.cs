/*
 * REST endpoint that runs translation job commands, with the body's Action selecting a job-service
 * call. Send, import, publish and cancel return an empty result on success. Clone and create pass
 * the current user's name and return the service's own ResultModel. Any exception becomes an error
 * result instead of an HTTP failure, and the job content, if found, is used for logging and error
 * marking.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.Shell.Services.Rest;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Garveno.Translate
{
	[RestStore("lionjobstore"), CamelFilter]
	public class LionJobStore : RestControllerBase
	{
		private readonly ILogger _logger;
		private readonly ILionJobService _lionJobService;
		private readonly IContentRepository _contentRepository;
		public LionJobStore(ILogger<LionJobStore> logger, ILionJobService lionJobService, IContentRepository contentRepository)
		{
			_logger = logger;
			_lionJobService = lionJobService;
			_contentRepository = contentRepository;
		}

		#region Rest Methods

		[HttpPost]
		public async Task<RestResult> Post(string id, [FromBody] LionJobRequestDto jobDto)
		{
			ResultModel result = new ResultModel();
			try
			{
				// WrongDtoException's dto constructor throws its own, more specific exception, so
				// the catch below reports messages such as "Something wrong with
				// payload/dto(Action is missing)".
				if (jobDto == null || string.IsNullOrEmpty(jobDto.Action))
				{
					throw new WrongDtoException(jobDto);
				}


				if (jobDto.Action == "send")
				{
					await _lionJobService.SendJobAsync(jobDto.Id);
				}
				else if (jobDto.Action == "import")
				{
					await _lionJobService.ImportJobAsync(jobDto.Id, jobDto.Language);
				}
				else if (jobDto.Action == "publish")
				{
					await _lionJobService.PublishJobAsync(jobDto.Id, jobDto.Language);
				}
				else if (jobDto.Action == "cancel")
				{
					await _lionJobService.CancelJobAsync(jobDto.Id);
				}
				else if (jobDto.Action == "clone")
				{
					// Returns immediately so the service's result replaces the empty one.
					result = _lionJobService.CloneJob(jobDto.Id, jobDto.JobName, PrincipalInfo.CurrentPrincipal.Identity.Name);
					return Rest(result);
				}
				else if (jobDto.Action == "create")
				{
					result = _lionJobService.CreateJob(jobDto.JobName, PrincipalInfo.CurrentPrincipal.Identity.Name);
					return Rest(result);
				}
			}
			catch (Exception ex)
			{
				result.Error = true;

				//handle exception when content has exception before processing
				if (ex is BeforeSendAggregateException beforeSendAggregateException)
				{
					foreach (var innerException in beforeSendAggregateException.InnerExceptions)
					{
						result.ErrorMessage = result.ErrorMessage.AddTop(innerException.Message);
					}
				}
				else
				{
					if (ex is AggregateException aggregateException)
					{
						foreach (var innerException in aggregateException.InnerExceptions)
						{
							result.ErrorMessage = result.ErrorMessage.AddTop(innerException.Message);
						}
					}
					else if (ex != null)
					{
						var error = ex as Exception;
						result.ErrorMessage = error.Message;
					}
				}

				TranslationProject contenJob = null;
				// A null dto has no id to look up, so such errors are logged without job context.
				if (jobDto != null)
				{
					_contentRepository.TryGet<TranslationProject>(new ContentReference(jobDto.Id), out contenJob);
				}

				//need update job because exception job could be sent, only update status error in job if job is not being processed
				if (contenJob != null)
				{
					var existingContentClone = contenJob.CreateWritableClone() as TranslationProject;
					// Jobs already at or past Processing keep their state; only earlier ones get
					// the error flag and message on the clone.
					if (existingContentClone.Status < (int)TranslationJobStatus.Processing)
					{
						existingContentClone.Error = true;
						existingContentClone.ErrorMessage = result.ErrorMessage;
					}
					_logger.LogErrorLion(existingContentClone, ex);
				}
				else
				{
					_logger.LogErrorLion(ex);
				}
			}

			//need rest method
			return Rest(result);
		}
		#endregion Rest Methods
	}
}
