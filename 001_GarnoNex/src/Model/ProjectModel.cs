/*
 * Project name, description and external ID shared by the send and read models.
 */
namespace GarnoNex.Model
{
	public class ProjectModel
	{
		public string ProjectName { get; set; }
		public string ProjectDescription { get; set; }
		public string EPiServerTranslationProjectID { get; set; }
	}
}
