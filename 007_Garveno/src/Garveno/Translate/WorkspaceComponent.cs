/*
 * Empty class whose Component attribute adds a "FenbeRio" component to the CMS assets pane,
 * loading the workspace/bulkpublisher widget. A SortOrder of int.MaxValue places it after other
 * components.
 */
namespace Garveno.Translate
{
    using Constants;
    using EPiServer.Framework.Localization;
    using EPiServer.Shell.ViewComposition;

    [Component(
    Categories = "cms",
    Title = "FenbeRio",
    Description = "Manage Garveno translation projects",
    PlugInAreas = "/episerver/cms/assets",
    WidgetType = "workspace/bulkpublisher",
    SortOrder = (int.MaxValue))]
    public class WorkspaceComponent 
    {
    }
}
