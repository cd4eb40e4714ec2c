using System.Data.Entity.Migrations;
using FenbeRio.Common.Domain;

namespace FenbeRio.Common.Migrations
{
    /// <summary>
    /// The migrations of the log database: GarvenoLog to GarvenoLog3, applied in order.
    /// </summary>
    public sealed class Configuration : DbMigrationsConfiguration<TranslationManagementContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            MigrationsNamespace = "FenbeRio.Common.Migrations";
        }
    }
}
