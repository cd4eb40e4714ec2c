/*
 * REST store for workspace settings. GET returns the property-type tree for an id. POST with
 * Action "restrictproperties" hands the whole body to the storage service to save property
 * restrictions.
 */
using EPiServer.Shell.Services.Rest;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Garveno.Translate
{
	[RestStore("lionworkspacesettingstore"), CamelFilter]
	public class LionWorkspaceSettingStore : RestControllerBase
	{
		readonly ILionStorageService _lionStorageService;
		public LionWorkspaceSettingStore(ILionStorageService lionStorageService)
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

			if(jobDto.Action == "restrictproperties")
			{
				//save page type properties restriction
				_lionStorageService.SaveRestrictProperties(jobDto);
			}

			// Always returns an empty ResultModel; other Action values do nothing.
			return Rest(result);
		}
		#endregion Rest Methods
	}
}
