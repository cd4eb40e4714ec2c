namespace FenbeRio.Common.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class GarvenoLog2 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(GarvenoLog2));
        
        string IMigrationMetadata.Id
        {
            get { return "202103150847390_GarvenoLog2"; }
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
