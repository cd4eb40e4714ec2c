/*
 * Tree node for a content-type and property picker, carrying selection flags for each node.
 */
using EPiServer.DataAbstraction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garveno.Translate
{
	public class LionTypeNodeModel
	{
		public int ID { get; set; }

		public string Name { get; set; }

		public string Location { get; set; }

		public string PropertyType { get; set; }

		public string Type { get; set; }

		public bool IsContainSelected { get; set; }

		public bool IsSelectAllChildrenNode { get; set; }

		public List<LionTypeNodeModel> Nodes { get; set; }

		public bool IsSelected { get; set; }
		
		public bool IsSelectedNotCopy { get; set; }

		public string ContentType { get; set; }

		/// <summary>
		/// Appends one child per property definition of contentType to Nodes, keeping any existing
		/// children. A property is selected when its ID is in ids and marked not-copy when its ID
		/// is in idss. A property captioned Title whose type is named String becomes "Title
		/// (String)".
		/// </summary>
		public void InitPropertiesModel(ContentType contentType, IList<int> ids, IList<int> idss)
		{
			if(Nodes == null)
			{
				Nodes = new List<LionTypeNodeModel>();
			}

			foreach (var property in contentType.PropertyDefinitions)
			{
				Nodes.Add(new LionTypeNodeModel()
				{
					ID = property.ID,
					Name = property.EditCaption + " (" + property.Type.Name + ")",
					Location = contentType.Name,
					Type = "propertytype",
					IsSelected = ids.Contains(property.ID),
					IsSelectedNotCopy = idss.Contains(property.ID)
				});
			}

			// False when there are no children, even though All alone would be true for an empty
			// list.
			IsSelectAllChildrenNode = (Nodes.Any() && Nodes.All(n => n.IsSelected));
		}
	}
}
