namespace FenbeRio.Common.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class GarvenoLog3 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(GarvenoLog3));
        
        string IMigrationMetadata.Id
        {
            get { return "202103180236313_GarvenoLog3"; }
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
