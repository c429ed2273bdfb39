/*
 * Builds PublisherEntities from the connection string that ConnectionStringManager returns for
 * useConfig.
 */
using SOLVALIN.ConnectionString;

namespace SYVORA
{
    public class SmartDbContext : PublisherEntities
    {
        public SmartDbContext(bool useConfig = false) : base(ConnectionStringManager.GetEfConnectionString(useConfig)) { }
    }
}
