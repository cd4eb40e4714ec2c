/*
 * Tree node used to show content types and their properties with selection flags.
 * InitPropertiesModel turns a ContentType's property definitions into child nodes of type
 * "propertytype". Each child is marked selected or not-copy depending on whether its ID appears in
 * the first or the second id list. The parent then records whether every child is selected.
 */
using EPiServer.DataAbstraction;
using System.Collections.Generic;
using System.Linq;

namespace Garveno.Translate
{
    public class LionTypeNodeModel
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Location { get; set; }

        public string Type { get; set; }

        public bool IsContainSelected { get; set; }

        public bool IsSelectAllChildrenNode { get; set; }

        public List<LionTypeNodeModel> Nodes { get; set; }

        public bool IsSelected { get; set; }
        public bool IsSelectedNotCopy { get; set; }
        public string ContentType { get; set; }

        /// <summary>
        /// Both lists must be non-null, because Contains is called on each of them for every
        /// property definition.
        /// </summary>
        public void InitPropertiesModel(ContentType contentType, IList<int> ids, IList<int> idss)
        {
            // An existing Nodes list is kept, so calling this twice appends a second set of
            // children instead of replacing the first.
            if (this.Nodes == null)
            {
                this.Nodes = new List<LionTypeNodeModel>();
            }

            foreach (var property in contentType.PropertyDefinitions)
            {
                this.Nodes.Add(new LionTypeNodeModel
                {
                    ID = property.ID,
                    Name = property.EditCaption,
                    Location = contentType.Name,
                    Type = "propertytype",
                    IsSelected = ids.Contains(property.ID),
                    IsSelectedNotCopy = idss.Contains(property.ID)                         
                });
            }

            // The Any guard matters because All returns true on an empty list. With no properties
            // the flag stays false, and with two children that are both selected it becomes true.
            IsSelectAllChildrenNode = Nodes.Any() && Nodes.All(n => n.IsSelected);
        }
    }
}
