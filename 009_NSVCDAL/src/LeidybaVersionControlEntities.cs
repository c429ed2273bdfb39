using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

namespace NSVCDAL {
    public class LeidybaVersionControlEntities : DbContext {
        /// <summary>
        /// Takes an Entity Framework connection string whose metadata names the embedded
        /// PublisherVersionControlModel.
        /// </summary>
        public LeidybaVersionControlEntities(string connectionString)
            : base(connectionString) {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder) {
            // The model comes from the existing database schema, so reaching this means the
            // context was used without the mapping from the connection string.
            throw new UnintentionalCodeFirstException();
        }

        public DbSet<ClientPreview> ClientPreviews { get; set; }
        public DbSet<ClientServer> ClientServers { get; set; }
        public DbSet<ClientUser> ClientUsers { get; set; }
        public DbSet<ProgramVersion> ProgramVersions { get; set; }
        public DbSet<ProgramVersionsSize> ProgramVersionsSizes { get; set; }
        public DbSet<UserLogin> UserLogins { get; set; }
        public DbSet<UserVersionRequest> UserVersionRequests { get; set; }
        public DbSet<User> Users { get; set; }

        /// <summary>
        /// Reads size bytes of the stored program file starting at the 1-based offset.
        /// </summary>
        public virtual ObjectResult<BrireViaPublisher_GetMediaChunk_Result> BrireViaPublisher_GetMediaChunk(int id, int offset, int size) {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<BrireViaPublisher_GetMediaChunk_Result>("BrireViaPublisher_GetMediaChunk",
                new ObjectParameter("ID", id), new ObjectParameter("Offset", offset), new ObjectParameter("Size", size));
        }

        /// <summary>
        /// Finishes an upload once every chunk has been appended.
        /// </summary>
        public virtual int BrireViaPublisher_AfterUploadMedia(int id) {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("BrireViaPublisher_AfterUploadMedia", new ObjectParameter("ID", id));
        }
    }
}
