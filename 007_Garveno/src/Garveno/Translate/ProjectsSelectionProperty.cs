/*
 * One list entry holding a project ID, chosen from the ProjectsSelectionFactory dropdown, where -1
 * means none.
 */
using System.ComponentModel.DataAnnotations;
using FenbeRio.EPiServer.Workspace.EPiServerExtensions;


namespace Garveno.Translate
{
    public class ProjectsSelectionProperty
    {
        [Display(Name = "Project")]
        [SelectOneEx(SelectionFactoryType = typeof(ProjectsSelectionFactory))]
        public int ProjectId { get; set; }
    }
}
