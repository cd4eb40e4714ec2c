using System;
using System.Globalization;
using System.Xml;

namespace com.amazon.s3rest
{
    /// <summary>
    /// Helpers for reading the S3 listing XML that S3Bucket is built from.
    /// </summary>
    public static class SupportUtil
    {
        public static string getXmlChildText(XmlNode node)
        {
            return node.InnerText;
        }

        public static DateTime parseDate(string date)
        {
            return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }
    }
}
