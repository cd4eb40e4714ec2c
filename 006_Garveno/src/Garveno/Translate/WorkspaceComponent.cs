/*
 * Registers a CMS edit-UI component shown in the assets area with the "workspace/bulkpublisher"
 * widget, sorted last by int.MaxValue; the class itself has no members, so the attribute does all
 * the work.
 */
using EPiServer.ServiceLocation;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ViewComposition;

namespace Garveno.Translate
{
    [Component(
        Categories = "cms",
        Description = "Manage Garveno translation projects",
        WidgetType = "workspace/bulkpublisher",
        Title = "FenbeRio",
        SortOrder = int.MaxValue,
        PlugInAreas = "/episerver/cms/assets")]
    public class WorkspaceComponent
    {
    }
}
