/*
 * Result filter that makes JsonResult output use camel-case property names, then lets the result
 * execute. It picks Json.NET or System.Text.Json settings to match whichever IJsonHelper the app
 * registered.
 */
using EPiServer.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Garveno.Translate
{
	public class CamelFilter : Attribute, IAsyncResultFilter
	{
		private readonly ILogger<CamelFilter> _logger;
		public CamelFilter() { }
		async Task IAsyncResultFilter.OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
		{
			var theJsonHelper = context.HttpContext.RequestServices.GetService<IJsonHelper>();

			if (context.Result is JsonResult)
			{
				// JsonResult.SerializerSettings must be the settings type of the active
				// serializer, so the helper's type name decides which one to build.
				if (theJsonHelper.GetType().ToString().Contains("NewtonsoftJson"))
				{
					((JsonResult)context.Result).SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
					{
						ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
					};
				}
				else
				{
					((JsonResult)context.Result).SerializerSettings = new JsonSerializerOptions
					{
						PropertyNamingPolicy = JsonNamingPolicy.CamelCase
					};
				}
			}
			await next();
		}
	}
}
