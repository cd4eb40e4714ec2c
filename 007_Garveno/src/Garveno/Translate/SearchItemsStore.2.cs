/*
 * Registers a REST store named translationsearchitemsstore that declares no actions of its own, so
 * it adds nothing to RestControllerBase.
 */
using System.Web.Mvc;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Workspace.Models.ViewModels;
using FenbeRio.EPiServer.Helpers;
using FenbeRio.EPiServer.Models.Search;
using EPiServer.Web;
using Newtonsoft.Json;
using FenbeRio.Workspace.Helpers;

namespace Garveno.Translate
{
    [RestStore("translationsearchitemsstore")]
    public class SearchItemsStore : RestControllerBase
    {
    }
}
