/*
 * Holds an archive request. It carries either one job as a top-level id and archive flag, or, when
 * IsMulti is set, a list of archive entries.
 */
using System.Collections.Generic;
using System.Web;

namespace Garveno.Translate
{
    public class ListArchiveParams
    {
        public string id { get; set; }
        public bool archive { get; set; }
        public List<ArchiveParam> Archives { get; set; }

        /// <summary>
        /// A new ArchiveParam is built from the top-level id and archive on every read.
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

        public bool IsMulti { get; set; }
    }
}
