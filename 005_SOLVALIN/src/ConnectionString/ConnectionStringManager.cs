/*
 * Produces SQL Server and Entity Framework connection strings for the publisher database from one
 * of two sources. With useConfig set, a named configuration entry is split on semicolons, and its
 * server, catalog, credentials and timeout are rebuilt into a new string. Otherwise the static
 * Server, Port, Database, User, Password and IntegratedSecurity values are used, so callers must
 * set them first. GetEfConnectionString wraps either result with the model metadata and the
 * provider. All state is static and shared by every caller in the process.
 */
using System;
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Linq;

namespace SOLVALIN.ConnectionString
{
    /// <summary>
    ///  ConnectionStringManager static class
    /// </summary>
    public static class ConnectionStringManager
    {
        #region data members

        /// <summary>
        /// Process-wide values that only the non-config branch reads; they stay null (false for the
        /// flag) until a caller assigns them through the properties.
        /// </summary>
        private static string _server;
        private static string _port;
        private static string _database;
        private static bool _integratedSecurity;
        private static string _user;
        private static string _password;
        #endregion

        #region properties

        public static string Server
        {
            get
            {
                return _server;
            }

            set
            {
                _server = value;
            }
        }

        /// <summary>
        /// Held as text and joined to Server with a comma, so Server db01 and Port 1433 give the
        /// data source db01,1433.
        /// </summary>
        public static string Port
        {
            get
            {
                return _port;
            }

            set
            {
                _port = value;
            }
        }

        public static string Database
        {
            get
            {
                return _database;
            }

            set
            {
                _database = value;
            }
        }

        public static bool IntegratedSecurity
        {
            get
            {
                return _integratedSecurity;
            }

            set
            {
                _integratedSecurity = value;
            }
        }

        public static string User
        {
            get
            {
                return _user;
            }

            set
            {
                _user = value;
            }
        }

        public static string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Get sql connection string builder
        /// </summary>
        /// <param name="useConfig">include connection string from configration (for Entity Framework)</param>
        /// <returns>Sql connection string builder</returns>
        public static SqlConnectionStringBuilder GetSqlConnectionStringBuilder(bool useConfig = false, string connName = "PublisherEntities")
        {
            // The config branch throws when connName has no entry, and First throws
            // InvalidOperationException when a required segment is missing. Matching is
            // case-sensitive and by prefix, so keys must be lowercase with no space after the
            // semicolon.
            if (useConfig)
            {
                ConnectionStringSettings dbConnection = ConfigurationManager.ConnectionStrings[connName];
                if (dbConnection == null)
                    throw new Exception("No connection string found");
                string userId = string.Empty, password = string.Empty, timeOut = string.Empty;
                string[] array = dbConnection.ConnectionString.Split(';');
                // Index 2 is taken because the segment is expected to hold two equals signs. In an
                // Entity Framework string, provider connection string="data source=db01 splits
                // into three parts ending in db01; a plain data source=db01 segment has no third
                // part and throws.
                string dataSource = array.First(t => t.Contains("data source")).Split('=')[2],
                       dataBase = array.First(t => t.StartsWith("initial catalog")).Split('=')[1];

                var cTimeOut = array.FirstOrDefault(t => t.StartsWith("Connection Timeout"));

                // Sets the public static IntegratedSecurity property, which persists for later
                // non-config calls.
                string integrated = array.FirstOrDefault(t => t.StartsWith("integrated security"));
                // Any value other than false or no enables it, so True and SSPI both give true. A
                // missing entry gives false and sends the code on to read user id and password.
                bool useIntegrated = !string.IsNullOrEmpty(integrated) && !new[] { "false", "no" }.Contains(integrated.Split('=')[1].Trim().ToLowerInvariant());
                if (useIntegrated)
                {
                    IntegratedSecurity = true;
                }
                else
                {
                    userId = array.First(t => t.StartsWith("user id")).Split('=')[1];
                    password = array.First(t => t.StartsWith("password")).Split('=')[1];
                }

                if (cTimeOut != null)
                {
                    timeOut = cTimeOut.Split('=')[1];
                }
                else
                {
                    // 30 seconds is used when the entry has no Connection Timeout segment.
                    timeOut = "30";
                }

                // useIntegrated is written as True or False, both accepted by
                // SqlConnectionStringBuilder; unlike the other branch, MultipleActiveResultSets is
                // left at its default.
                string connString =
                    $"server={dataSource};integrated security={useIntegrated};database={dataBase};user id={userId};password={password};Connect Timeout={timeOut}";

                return new SqlConnectionStringBuilder(connString);
            }
            else
                return new SqlConnectionStringBuilder
                {
                    DataSource = $"{Server},{Port}",
                    InitialCatalog = Database,
                    IntegratedSecurity = IntegratedSecurity,
                    UserID = User,
                    Password = Password,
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
            // When useConfig is set, this always reads the PublisherEntities entry, since it
            // passes that name explicitly.
            string efString = new EntityConnectionStringBuilder
            {
                Metadata = "res://*/PublisherModel.csdl|" + "res://*/PublisherModel.ssdl|" + "res://*/PublisherModel.msl",
                Provider = "System.Data.SqlClient",
                ProviderConnectionString = GetSqlConnectionStringBuilder(useConfig, "PublisherEntities").ConnectionString
            }.ConnectionString;

            return efString;
        } 
        #endregion
    }
}
