/*
 * Result of ReadProject: progress, status and the matching HandleResults for one project ID.
 */
using System.Collections.Generic;
namespace GarnoNex.Model
{
	public class ReadProjectModel : ProjectModel
	{
		public ReadProjectModel()
		{
			// Both lists start empty, so ReadProject can add to them without null checks.
			HandleResults = new List<HandleResult>();
			Pages = new List<ReadProjectPropertyModel>();
		}

		public List<ReadProjectPropertyModel> Pages { get; set; }
		public string Language { get; set; }
		public int PercentDone { get; set; }
		public string Status { get; set; }
		public bool Updated { get; set; }
		public List<HandleResult> HandleResults { get; set; }
	}
}
