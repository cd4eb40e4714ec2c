/*
 * One list entry holding a project ID picked from ProjectsSelectionFactory, where -1 stands for
 * the "none" choice.
 */
using System.ComponentModel.DataAnnotations;
using FenbeRio.EPiServer.Workspace.EPiServerExtensions;

namespace Garveno.Translate
{
    public class ProjectsSelectionProperty
    {
        [SelectOneEx(SelectionFactoryType = typeof(ProjectsSelectionFactory))]
        [Display(Name="Project")]
        public int ProjectId { get; set; }
    }
}
