namespace FenbeRio.Common.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class GarvenoLog3 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.GarvenoLogs", "AssetId", c => c.String());
            DropColumn("dbo.GarvenoLogs", "Asset");
        }
        
        public override void Down()
        {
            AddColumn("dbo.GarvenoLogs", "Asset", c => c.String());
            DropColumn("dbo.GarvenoLogs", "AssetId");
        }
    }
}
