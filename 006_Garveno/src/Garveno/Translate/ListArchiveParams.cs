/*
 * Request model carrying either a single id with an archive flag, or a list of archive entries,
 * with isMulti alongside.
 */
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class ListArchiveParams
    {
        public string id { get; set; }
        public bool archive { get; set; }
        public List<ArchiveParam> archives { get; set; }

        /// <summary>
        /// Builds a new ArchiveParam from id and archive on every read, so changing the returned
        /// object does not change this instance.
        /// </summary>
        public ArchiveParam Job
        {
            get
            {
                return new ArchiveParam
                {
                    id = this.id,
                    archive = this.archive
                };
            }
        }

        public bool isMulti { get; set; }
    }
}
