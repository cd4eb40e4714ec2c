/*
 * Registers a REST store under the key "translationsearchitemsstore" with camel-case filtering;
 * the class declares only an empty public constructor and no actions of its own.
 */
using EPiServer.Shell.Services.Rest;
using EPiServer;
using EPiServer.Core;
using FenbeRio.Workspace.Helpers;
using EPiServer.Editor;
using EPiServer.SpecializedProperties;
using Garveno.Translate.Extensions;
using EPiServer.ServiceLocation;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.AspNetCore.Http;

namespace Garveno.Translate
{
    [RestStore("translationsearchitemsstore")]
    [CamelFilter]
    public class SearchItemsStore : RestControllerBase
    {
        public SearchItemsStore()
        {

        }
    }
}
