/*
 * REST store that answers POST requests for content nodes related to a job. The body's Action
 * picks either one node's related content or that of the node plus all its descendants; both calls
 * take ContentId, Id and Option.
 */
using EPiServer.Shell.Services.Rest;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Garveno.Translate
{
	[RestStore("lioncontentstore"), CamelFilter]
	public class LionContentStore : RestControllerBase
	{
		readonly ILionStorageService _lionStorageService;
		public LionContentStore(ILionStorageService lionStorageService)
		{
			_lionStorageService = lionStorageService;

		}
		#region Rest Methods

		[HttpPost]
		public async Task<RestResult> Post([FromBody] LionJobRequestDto jobDto)
		{
			ResultModel result = new ResultModel();

			if (jobDto.Action == "fromonenode")
			{
				result.Result = _lionStorageService.GetRelatedContentNodes(jobDto.ContentId, jobDto.Id, jobDto.Option);
			}
			else if (jobDto.Action == "fromallnode")
			{
				//get content recusive
				result.Result = _lionStorageService.GetDescendentAndRelatedContentNodes(jobDto.ContentId, jobDto.Id, jobDto.Option);
			}			

			// An unrecognised Action returns an empty ResultModel with no error.
			return Rest(result);
		}
		#endregion Rest Methods
	}
}
