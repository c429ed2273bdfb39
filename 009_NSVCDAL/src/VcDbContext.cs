/*
 * Database context built from the connection string VcConnectionStringManager returns for
 * useConfig.
 */
using SOLVALIN.ConnectionString;

namespace NSVCDAL {
    public class VcDbContext : LeidybaVersionControlEntities {
        public VcDbContext(bool useConfig = false) : base(VcConnectionStringManager.GetEfConnectionString(useConfig)) { }
    }
}
