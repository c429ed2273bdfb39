/*
 * Returns the builder VcSqlFsHelper uses, delegating to VcConnectionStringManager with false.
 */
using System.Data.SqlClient;
using SOLVALIN.ConnectionString;

namespace TelvoNex
{
    public static class VcSqlHelper
    {
        public static SqlConnectionStringBuilder GetConnectionBuilder()
        {
            return VcConnectionStringManager.GetSqlConnectionStringBuilder(false);
        }
    }
}
