/*
 * Holds the JSON body that ArchiveProjectStore reads. ListArchiveParams carries one job's id and
 * archive flag, or with IsMulti set, a list of ArchiveParam entries.
 */
using EPiServer.Shell.Services.Rest;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class ArchiveParam
    {
        public string id { get; set; }
        public bool archive { get; set; }
    }

    public class ListArchiveParams
    {
        public string id { get; set; }
        public bool archive { get; set; }
        public List<ArchiveParam> Archives { get; set; }
        /// <summary>
        /// Built fresh from id and archive on each read; having no setter, it is not filled from
        /// the JSON.
        /// </summary>
        public ArchiveParam Job
        {
            get { return new ArchiveParam { id = this.id, archive = this.archive }; }
        }
        public bool IsMulti { get; set; }
    }
}
