/*
 * Base class shared by ReadProjectModel and SendProjectModel: project name, description and
 * EPiServer translation project ID.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ProjectModel
    {
        public string ProjectName { get; set; }
        public string ProjectDescription { get; set; }
        public string EPiServerTranslationProjectID { get; set; }
    }
}
