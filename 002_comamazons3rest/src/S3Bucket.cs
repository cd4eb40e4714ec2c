/*
 * Holds a bucket's name and creation date. The values are set directly or read from an XML Bucket
 * element, whose Name and CreationDate children are extracted through SupportUtil helpers.
 */
using System.Xml;

namespace com.amazon.s3rest
{
    /// <summary>
    /// Bucket domain class object for Storage.
    /// </summary>
    public class S3Bucket
    {
        public string Name
        {
            get{ return name;}
            set{ name = value;}
        }
        public System.DateTime CreationDate
        {
            get{ return creationDate;}
            set{ creationDate = value;}
        }

        public S3Bucket()
        {
        }
        public S3Bucket(string name, System.DateTime creationDate)
        {
            this.name = name;
            this.creationDate = creationDate;
        }

		/// <summary>
		/// Child element names are matched case-sensitively. Other children are ignored. A missing
		/// child leaves name null or creationDate at DateTime.MinValue, and a repeated child
		/// overwrites the earlier value.
		/// </summary>
		public S3Bucket(XmlNode node)
		{
			// Reference Calling Format sample XmL
			//    <Bucket>
			//       <Name>quotes</Name>
			//          <CreationDate>2006-02-03T16:45:09.000Z</CreationDate>
			//    </Bucket> , 

			foreach (XmlNode property in node.ChildNodes)
			{
				if (property.Name.Equals("Name"))
					this.name= SupportUtil.getXmlChildText(property);
				else
					if (property.Name.Equals("CreationDate"))
				{
					string date = SupportUtil.getXmlChildText(property);
					this.creationDate = SupportUtil.parseDate(date);
				}

			}
		}


        private string name;
        private System.DateTime creationDate;
    }
}
