/*
 * Brings the translation management database schema up to date at startup, after EPiServer's web
 * initialization module. It registers an initializer that migrates TranslationManagementContext to
 * the latest version. It then applies any pending migrations at once through DbMigrator, so the
 * update does not wait for the context's first use.
 */
using System.Data.Entity;
using System.Linq;
using EPiServer.Framework;
using EPiServer.Framework.Cache;
using EPiServer.Framework.Initialization;
using EPiServer.Web;
using FenbeRio.Common.Domain;
using FenbeRio.Common.Migrations;

namespace Garveno.Translate
{
    [InitializableModule]
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class DbLogInitialization : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            Database.SetInitializer(new DataDbInitializer());

            var migrator = new System.Data.Entity.Migrations.DbMigrator(new Configuration());
            if (migrator.GetPendingMigrations().Any())
            {
                migrator.Update();
            }
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }


    internal sealed class DataDbInitializer :
        MigrateDatabaseToLatestVersion<TranslationManagementContext, FenbeRio.Common.Migrations.Configuration>
    {
    }
}
