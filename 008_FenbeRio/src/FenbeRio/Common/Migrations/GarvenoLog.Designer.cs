namespace FenbeRio.Common.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class GarvenoLog : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(GarvenoLog));
        
        string IMigrationMetadata.Id
        {
            get { return "202103150442506_GarvenoLog"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
