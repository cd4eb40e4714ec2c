/*
 * Holds only a project ID string.
 */
namespace GarnoNex.Model
{
	public class CancelProjectModel
	{
		public string ID { get; set; }
	}
}
