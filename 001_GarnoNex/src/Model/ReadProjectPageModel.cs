/*
 * Page ID with a list of property name/value pairs, which starts empty.
 */
using System.Collections.Generic;

namespace GarnoNex.Model
{
	public class ReadProjectPageModel
	{
		public ReadProjectPageModel()
		{
			Properties = new List<ReadProjectPropertyModel>();
		}

		public string EPiServerPageID { get; set; }
		public List<ReadProjectPropertyModel> Properties { get; set; }
	}
}
