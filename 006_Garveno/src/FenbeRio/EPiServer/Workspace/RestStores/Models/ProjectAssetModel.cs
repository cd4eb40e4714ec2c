using Garveno.Translate;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    /// <summary>
    /// One asset row of a translation project; Status holds the asset state as the Garveno
    /// AssetEnum.
    /// </summary>
    public class ProjectAssetModel
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Link { get; set; }
        public string SignOff { get; set; }
        public AssetEnum Status { get; set; }
        public string AssetID { get; set; }
        public string ProjectId { get; set; }

        public string AssetUrl { get; set; }

    }
}
