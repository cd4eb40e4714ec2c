/*
 * At application startup, reads two SQL scripts embedded in this assembly and runs them one after
 * the other against the database named by the "EPiServerDB" connection string. Any exception
 * raised while running either script is caught and ignored, so startup goes on either way. Errors
 * from reading a resource or opening the connection are not caught.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FenbeRio.Initialization
{
    [InitializableModule]
    public class RemoveOldTypeInitializer : IConfigurableModule
    {
        private readonly string sqlResourceFile = "removeoldtype.sql";
        public void Initialize(InitializationEngine context)
        {
            // The script is loaded before the connection opens, so a missing or ambiguous resource
            // stops initialization before any database work.
            var sql = ReadResource(sqlResourceFile);
            var config = ServiceLocator.Current.GetInstance<IConfiguration>();
            using (var dbconnection = new SqlConnection(config.GetConnectionString("EPiServerDB")))
            {
                dbconnection.Open();

                try
                {
                    using (var cmd = new SqlCommand(sql, dbconnection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception) { }
                // Runs on the same open connection whether or not the first script succeeded.
                var sqlFN = ReadResource("lionsplitstring.sql");

                try
                {
                    using (var cmd = new SqlCommand(sqlFN, dbconnection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception) { }

                dbconnection.Close();
            }
        }

        private static string ReadResource(string name)
        {
            // Determine path
            var assembly = Assembly.GetExecutingAssembly();
            // Resource names carry namespace and folder prefixes, so matching is by suffix; Single
            // throws if no name or several names end with it.
            string resourcePath = assembly.GetManifestResourceNames().Single(s => s.EndsWith(name));

            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Nothing is undone on shutdown; whatever the scripts changed stays in the database.
        /// </summary>
        public void Uninitialize(InitializationEngine context)
        {

        }

        public void ConfigureContainer(ServiceConfigurationContext context)
        { }
    }
}
