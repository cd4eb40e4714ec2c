/*
 * Entity Framework context on the EPiServerDB connection that serves as the IServiceDatabase,
 * migrating the schema to the latest version and returning entity sets by type.
 */
using System;
using System.Data.Entity;
using System.Threading.Tasks;
using EPiServer.ServiceLocation;
using FenbeRio.Common.Domain;
using FenbeRio.Common.Migrations;

namespace FenbeRio.Common.Domain
{
	[ServiceConfiguration(ServiceType = typeof(IServiceDatabase))]
	public class TranslationManagementContext : DbContext, IServiceDatabase
	{
		public TranslationManagementContext()
			: base("EPiServerDB")
		{
			Database.SetInitializer(new MigrateDatabaseToLatestVersion<TranslationManagementContext, Configuration>());
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			if (modelBuilder == null) return;
			// Maps every DateTime property to datetime2, which holds a wider date range than SQL
			// Server's datetime.
			modelBuilder.Properties<DateTime>().Configure(property =>
			{
				property.HasColumnType("datetime2");
			});
		}

		public DbSet<GarvenoLog> GarvenoLog { get; set; }

		public DbSet<T> GetDbSet<T>() where T : class, IServiceEntity
		{
			return Set<T>();
		}

		/// <summary>
		/// The save runs synchronously before the task is made, so a failure throws directly
		/// instead of faulting the task; the task's result is the count of entries written.
		/// </summary>
		public virtual Task SaveChanges()
		{
			return Task.FromResult(base.SaveChanges());
		}
	}
}
