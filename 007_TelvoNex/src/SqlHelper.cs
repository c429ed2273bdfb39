/*
 * Returns a connection string builder for a named connection, default PublisherEntities, by
 * delegating to ConnectionStringManager.
 */
using System.Data.SqlClient;
using SOLVALIN.ConnectionString;

namespace TelvoNex
{
    public static class SqlHelper
    {
        public static SqlConnectionStringBuilder GetConnectionBuilder(bool useConfig = false, string connName = "PublisherEntities")
        {
            return ConnectionStringManager.GetSqlConnectionStringBuilder(useConfig, connName);
        }
    }
}
