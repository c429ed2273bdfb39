/*
 * Entity Framework context exposing five entity sets, connecting through the SMARTLDB connection
 * string in the application configuration.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace TELNOTIA
{
    public class SMARTLDB : DbContext
    {
        public SMARTLDB()
            : base("name=SMARTLDB")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building the model from the classes, so
            // the model must come from the mapping metadata that the connection string names.
            throw new UnintentionalCodeFirstException();
        }

        public DbSet<TestQAnswer> TestQAnswers { get; set; }
        public DbSet<TestQuestion> TestQuestions { get; set; }
        public DbSet<WorkComment> WorkComments { get; set; }
        public DbSet<Work> Works { get; set; }
        public DbSet<WorkUser> WorkUsers { get; set; }
    }
}
