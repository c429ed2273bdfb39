/*
 * Produces SQL Server and Entity Framework connection strings for the version-control database.
 * With useConfig set, the LeidybaVersionControlEntities configuration entry is split and rebuilt
 * much as ConnectionStringManager does. Otherwise fixed database, user and password values are
 * used, with a host chosen at call time between an internal and an external address. The class
 * holds no settable state, so its result depends only on configuration and on the machine's
 * network interfaces.
 */
using System;
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Linq;
using System.Net;

namespace SOLVALIN.ConnectionString
{
    public static class VcConnectionStringManager
    {
        #region datamembers

        private const string _internalIp = "192.168.20.103";
        private const string _externalIp = "203.0.113.10";

        /// <summary>
        /// Never assigned in this class, so the non-config branch always uses SQL login with the
        /// fixed user and password.
        /// </summary>
        private static bool _integratedSecurity = false;

        #endregion
        #region properties
        /// <summary>
        /// Evaluated on every read, so each non-config call enumerates the network interfaces
        /// again. The internal host is picked when this machine shares a subnet with it, and the
        /// port text is appended to give host,1433.
        /// </summary>
        private static string _server {
            get
            {
                return IsInternal() == true
                       ? _internalIp + _port
                       : _externalIp + _port;
            }
        }

        private static string _port { get { return ",1433"; } }
        private static string _database { get { return "LeidybaVersionControl"; } }
        private static string _user { get { return "NetVersionControl"; } }
        private static string _password { get { return "<DB_PASSWORD>"; } }
        #endregion
        /// <summary>
        /// True when the internal server address falls within the subnet of any active local IPv4
        /// interface, as decided by IpHelper.IsLanIp.
        /// </summary>
        private static bool IsInternal()
        {
            bool isInternal = IpHelper.IsLanIp(IPAddress.Parse(_internalIp));
            return isInternal;
        }

        #region methods
        /// <summary>
        /// Get sql connection string builder
        /// </summary>
        /// <param name="useConfig">include connection string from configration (for Entity Framework)</param>
        /// <returns>Sql connection string builder</returns>
        public static SqlConnectionStringBuilder GetSqlConnectionStringBuilder(bool useConfig = false)
        {
            if (useConfig)
            {
                ConnectionStringSettings dbConnection = ConfigurationManager.ConnectionStrings["LeidybaVersionControlEntities"];
                if (dbConnection == null)
                    throw new Exception("No connection string found");
                string userId = string.Empty,
                       password = string.Empty;
                bool integratedSecurity = false;
                string[] array = dbConnection.ConnectionString.Split(';');
                // As in ConnectionStringManager, index 2 expects the data source segment to hold
                // two equals signs.
                string dataSource = array.First(t => t.Contains("data source")).Split('=')[2],
                        dataBase = array.First(t => t.StartsWith("initial catalog")).Split('=')[1];

                // Integrated security applies only when its entry is enabled; otherwise the
                // credentials are read from the configured string.
                string integrated = array.FirstOrDefault(t => t.StartsWith("integrated security"));
                // Only true, sspi or yes after the last equals sign enable it, in any letter case.
                // Any other value, including an unrecognised one, leads to reading user id and
                // password, which must then be present.
                if (!string.IsNullOrEmpty(integrated) && new[] { "true", "sspi", "yes" }.Contains(integrated.Split('=').Last().Trim().ToLowerInvariant()))
                {
                    integratedSecurity = true;
                }
                else
                {
                    userId = array.First(t => t.StartsWith("user id")).Split('=')[1];
                    password = array.First(t => t.StartsWith("password")).Split('=')[1];
                }

                // Placeholder 4 carries the flag, written as True or False; no timeout or
                // MultipleActiveResultSets is set here, so the builder defaults apply.
                string connString = string.Format("server={0};integrated security={4};database={1};user id={2};password={3}", dataSource, dataBase, userId, password, integratedSecurity);
                return new SqlConnectionStringBuilder(connString);
            }
            else
                return new SqlConnectionStringBuilder
                {
                    DataSource = _server,
                    InitialCatalog = _database,
                    IntegratedSecurity = _integratedSecurity,
                    UserID = _user,
                    Password = _password,
                    MultipleActiveResultSets = true
                };
        }

        /// <summary>
        /// Get Entity Framework connection string
        /// </summary>
        /// <param name="useConfig">include connection string from configration (for Entity Framework)</param>
        /// <returns>EntityFramework context connection string </returns>
        public static string GetEfConnectionString(bool useConfig = false)
        {
            // Wraps the SQL string with the version-control model's metadata resources and the
            // SqlClient provider.
            string efString = new EntityConnectionStringBuilder
            {
                Metadata = "res://*/PublisherVersionControlModel.csdl|" + "res://*/PublisherVersionControlModel.ssdl|" + "res://*/PublisherVersionControlModel.msl",
                Provider = "System.Data.SqlClient",
                ProviderConnectionString = GetSqlConnectionStringBuilder(useConfig).ConnectionString
            }.ConnectionString;

            return efString;
        }

        #endregion

    }
}
