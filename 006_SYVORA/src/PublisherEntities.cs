/*
 * An Entity Framework database-first context over the publisher database. Each DbSet maps a table
 * or view from the embedded model that the connection string names. GetPartStatistic runs a stored
 * procedure through the underlying ObjectContext. Instances need a full Entity Framework
 * connection string, which SmartDbContext supplies.
 */
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

namespace SYVORA
{
    public class PublisherEntities : DbContext
    {
        /// <summary>
        /// Takes an Entity Framework connection string whose metadata names the embedded
        /// PublisherModel.
        /// </summary>
        public PublisherEntities(string connectionString)
            : base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building the model from the classes. The
            // mapping must come from the model metadata named in the connection string, so a plain
            // database connection string fails when the model is first used.
            throw new UnintentionalCodeFirstException();
        }

        public DbSet<AccessRight> AccessRights { get; set; }
        public DbSet<Comment> Comments { get; set; }
        public DbSet<DocFile> DocFiles { get; set; }
        public DbSet<DocMedia> DocMedias { get; set; }
        public DbSet<KL_Apimtys> KL_Apimtys { get; set; }
        public DbSet<KL_Languages> KL_Languages { get; set; }
        public DbSet<KL_NumeravimoTipai> KL_NumeravimoTipai { get; set; }
        public DbSet<ListCommentsForPM> ListCommentsForPMs { get; set; }
        public DbSet<ListWorkflowHistory> ListWorkflowHistories { get; set; }
        public DbSet<ListWorksView> ListWorksViews { get; set; }
        public DbSet<MediaFilesSize> MediaFilesSizes { get; set; }
        public DbSet<OwnerRole> OwnerRoles { get; set; }
        public DbSet<PagesSumsByImp> PagesSumsByImps { get; set; }
        public DbSet<PartsMedia> PartsMedias { get; set; }
        public DbSet<PriemonePart> PriemoneParts { get; set; }
        public DbSet<Priemone> Priemones { get; set; }
        public DbSet<Project> Projects { get; set; }
        public DbSet<Redaction> Redactions { get; set; }
        public DbSet<Smart_ProjectsStatNew> Smart_ProjectsStatNew { get; set; }
        public DbSet<Smart_WorksStatNew> Smart_WorksStatNew { get; set; }
        public DbSet<TestQuestion> TestQuestions { get; set; }
        public DbSet<TopicTree> TopicTrees { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<WorkflowHistory> WorkflowHistories { get; set; }
        public DbSet<j_project_users> j_project_users { get; set; }

        /// <summary>
        /// Runs the GetPartStatistic stored procedure: one row per saved redaction of the part.
        /// </summary>
        public virtual ObjectResult<GetPartStatistic_Result> GetPartStatistic(int partId)
        {
            // The parameter name must match the procedure's parameter. The returned ObjectResult
            // can be enumerated only once and must be read while the context is still open.
            var partIdParameter = new ObjectParameter("PartId", partId);
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetPartStatistic_Result>("GetPartStatistic", partIdParameter);
        }
    }
}
