/*
 * Builds each Entity Framework context under the test app configuration and checks the SQL that
 * its LINQ queries translate to, for login, navigation and local work queries.
 */
using System.Linq;
using NSVCDAL;
using SYVORA;
using TELNOTIA;
using Xunit;

namespace BrireVia.Tests
{
    // Each context loads its embedded model and turns a query of the program into SQL; ToString
    // needs no database server.
    [Collection("App config")]
    public class DataModelTests
    {
        [Fact]
        public void SmartDbContext_MapsLoginAndNavigationQueries()
        {
            // The collection attribute runs these tests serially in one collection named for the
            // app config, and each test applies TestAppConfig.Use before it creates a context.
            TestAppConfig.Use();
            var db = new SmartDbContext(true);
            string name = "jonas", pass = "x";
            // The captured locals become SQL parameters, so the password appears as @p__linq__1
            // and not as a literal.
            string login = db.Users.Where(t => t.User_Name == name && t.User_Pass == pass && t.IsDeleted == false).ToString();
            Assert.Contains("FROM [dbo].[User] AS [Extent1]", login);
            Assert.Contains("[Extent1].[User_Pass] = @p__linq__1", login);

            string groupType = db.PriemoneParts.Where(t => t.ID == 5).Select(t => t.Priemone.PriemoneGroup.type_id).ToString();
            // Navigating from a part through its Priemone to the group must produce a join on
            // grupe_ID, the mapped column name.
            Assert.Contains("ON [Extent1].[grupe_ID] = [Extent2].[id]", groupType);

            string rights = db.Users.Where(u => u.ID == 1).SelectMany(u => u.AccessRights).ToString();
            Assert.Contains("[dbo].[UserAccessRights]", rights);
        }

        [Fact]
        public void VcDbContext_MapsClientLoginQuery()
        {
            TestAppConfig.Use();
            var db = new VcDbContext(true);
            string name = "jonas", pass = "x";
            string login = db.ClientUsers.Where(p => p.User.Username == name && p.User.Password == pass).ToString();
            Assert.Contains("FROM  [dbo].[ClientUser] AS [Extent1]", login);
            Assert.Contains("ON [Extent1].[UserId] = [Extent2].[Id]", login);
        }

        [Fact]
        public void SmartLdbContext_MapsLocalWorkQuery()
        {
            TestAppConfig.Use();
            var ldb = new SmartLdbContext();
            string works = ldb.Works.Where(t => t.PartID == 7).OrderByDescending(t => t.ID).ToString();
            Assert.Contains("FROM [dbo].[Work] AS [Extent1]", works);
            // A constant in the lambda is inlined into the SQL, unlike the captured variables of
            // the login queries.
            Assert.Contains("WHERE 7 = [Extent1].[PartID]", works);
        }
    }
}
