/*
 * Brings the log database behind TranslationManagementContext to its latest migration at startup.
 * Initialize sets an initializer that migrates when the context is first used. It then also
 * applies any pending migrations at once, through a DbMigrator built on the same Configuration.
 */
using EPiServer;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Packaging;
using EPiServer.Security;
using FenbeRio.Common.Domain;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;

namespace Garveno.Translate
{
    [ModuleDependency(typeof(global::EPiServer.Web.InitializationModule))]
    [InitializableModule]
    public class DbLogInitialization : IInitializableModule
    {
        

        public void Initialize(InitializationEngine context)
        {
            Database.SetInitializer<TranslationManagementContext>(new DataDbInitializer());

            var dbMigrator = new DbMigrator(new FenbeRio.Common.Migrations.Configuration());
            var pendingMigrations = dbMigrator.GetPendingMigrations();
            if (pendingMigrations.Any())
                dbMigrator.Update();
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }

    /// <summary>
    /// Adds nothing to MigrateDatabaseToLatestVersion; it only fixes the context and configuration
    /// types.
    /// </summary>
    internal sealed class DataDbInitializer : MigrateDatabaseToLatestVersion<TranslationManagementContext, FenbeRio.Common.Migrations.Configuration>
    {        
    }
}
