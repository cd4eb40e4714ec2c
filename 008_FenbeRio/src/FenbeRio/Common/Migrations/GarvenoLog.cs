namespace FenbeRio.Common.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-20911")]
    public sealed partial class GarvenoLog : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.GarvenoLogs",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Action = c.String(),
                        Message = c.String(),
                        LogLevel = c.String(),
                        CallId = c.String(),
                        Timestamp = c.DateTime(nullable: false),
                        DateCreated = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.GarvenoLogs");
        }
    }
}
