/*
 * REST store that returns the property-type tree for a content type through the storage service.
 * GET takes the id as its argument and POST takes it from the body's Id; both wrap the nodes in a
 * ResultModel.
 */
using EPiServer.Shell.Services.Rest;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Garveno.Translate
{
	[RestStore("lioncontenttypestore"), CamelFilter]
	public class LionContentTypeStore : RestControllerBase
	{
		readonly ILionStorageService _lionStorageService;
		public LionContentTypeStore(ILionStorageService lionStorageService)
		{
			_lionStorageService = lionStorageService;

		}
		#region Rest Methods

		[HttpGet]
		public RestResult Get(int id)
		{
			ResultModel result = new ResultModel();
			result.Result = _lionStorageService.GetTreePropertyTypeNodes(id);
			return Rest(result);
		}

		[HttpPost]
		public async Task<RestResult> Post([FromBody] LionJobRequestDto jobDto)
		{
			ResultModel result = new ResultModel();
			result.Result = _lionStorageService.GetTreePropertyTypeNodes(jobDto.Id);
			return Rest(result);
		}
		#endregion Rest Methods
	}
}
