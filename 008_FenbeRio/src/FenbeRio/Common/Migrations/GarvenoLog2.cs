namespace FenbeRio.Common.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-20911")]
    public sealed partial class GarvenoLog2 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.GarvenoLogs", "ProjectName", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.GarvenoLogs", "ProjectName");
        }
    }
}
