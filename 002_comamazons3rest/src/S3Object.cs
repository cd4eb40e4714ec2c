/*
 * Holds the key, size and last-modified time of one stored object, as the listing methods of
 * S3RESTService produce them. The two-argument constructor leaves Size at 0.
 */
namespace com.amazon.s3rest
{
    /// <summary>
    /// Object domain model for S3
    /// </summary>
    public class S3Object
    {
        public S3Object()
        {
        }
        public S3Object(string name, System.DateTime lastModified)
        {
            this.Name = name;
            this.LastModified = lastModified;
        }
        public S3Object(string name, int size, System.DateTime lastModified)
        {
            this.Name = name;
            this.Size = size;
            this.LastModified = lastModified;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Kept as int, so callers receive the listing's size after it has been cast to int.
        /// </summary>
        public int Size
        {
            get { return size; }
            set { size = value; }
        }
        public System.DateTime LastModified
        {
            get { return lastModified; }
            set { lastModified = value; }
        }
        private string name;
        private int size;
        private System.DateTime lastModified;

    }
}
