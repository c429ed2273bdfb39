/*
 * Exercises the publisher's connection string managers, the LAN address check, the rules that
 * decide whether a test question is valid, and the text shown for a document comment. Both
 * connection string managers are configured through static properties, so their state is shared by
 * every test that touches them. Any test that reads the application's configuration calls
 * TestAppConfig.Use first; otherwise the managers would read from a configuration system that no
 * longer sees the test assembly's config file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using SOLVALIN.ConnectionString;
using SOLVALIN.WorkTest;
using SOLVALIN.xDocControl;
using Xunit;

namespace BrireVia.Tests
{
    /// <summary>
    /// Under Mono, once System.Web is loaded (the base library's service scope loads it), Entity
    /// Framework's res://* lookup starts System.Web's HttpRuntime, which swaps in a configuration
    /// system that no longer reads the test assembly's config file. Tests that read the
    /// configuration put the client system back first.
    /// </summary>
    internal static class TestAppConfig
    {
        /// <summary>
        /// Looks up the private static field of ConfigurationManager whose type is
        /// IInternalConfigSystem. If that field does not already hold a ClientConfigurationSystem,
        /// it stores a new one, created through the non-public constructor. Repeated calls
        /// therefore leave an existing client system in place, and a null field value also leads to
        /// a new one.
        /// </summary>
        public static void Use()
        {
            // First throws InvalidOperationException when no field of that type exists, so a
            // runtime without it fails here rather than later inside an assertion.
            var field = typeof(ConfigurationManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .First(f => f.FieldType.Name == "IInternalConfigSystem");
            var client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            if (field.GetValue(null)?.GetType() != client)
                field.SetValue(null, Activator.CreateInstance(client, true));
        }
    }

    /// <summary>
    /// xUnit runs the test classes of one named collection one after another, so tests that swap
    /// the configuration system and set the static settings do not overlap with each other.
    /// </summary>
    [Collection("App config")]
    public class SolvalinTests
    {
        [Fact]
        public void ConnectionStringManager_BuildsFromStaticSettings()
        {
            // These values are static and outlive this test, so every one of them is set before
            // the builder is read.
            ConnectionStringManager.Server = "srv";
            ConnectionStringManager.Port = "1433";
            ConnectionStringManager.Database = "Publisher";
            ConnectionStringManager.User = "u";
            ConnectionStringManager.Password = "p";

            var b = ConnectionStringManager.GetSqlConnectionStringBuilder();
            // Server and port are joined with a comma, which is SQL Server's host,port form: "srv"
            // and "1433" give "srv,1433".
            Assert.Equal("srv,1433", b.DataSource);
            Assert.Equal("Publisher", b.InitialCatalog);
            Assert.Equal("u", b.UserID);
            Assert.True(b.MultipleActiveResultSets);
            Assert.StartsWith("metadata=res://*/PublisherModel.csdl|res://*/PublisherModel.ssdl|res://*/PublisherModel.msl;provider=System.Data.SqlClient;",
                ConnectionStringManager.GetEfConnectionString());
        }

        [Fact]
        public void ConnectionStringManager_ReadsConfiguredString()
        {
            // The configuration system has to be restored before the configured string is read.
            TestAppConfig.Use();
            var b = ConnectionStringManager.GetSqlConnectionStringBuilder(true);
            Assert.Equal("dbhost,1433", b.DataSource);
            Assert.Equal("Publisher", b.InitialCatalog);
            Assert.Equal("editor", b.UserID);
            Assert.Equal("pw1", b.Password);
            Assert.Equal(15, b.ConnectTimeout);
            // The configured string turns integrated security off, so the SQL login is used.
            Assert.False(b.IntegratedSecurity);

            // A connection string name that is absent from the configuration raises a plain
            // Exception, not an empty builder.
            Assert.Equal("No connection string found",
                Assert.Throws<Exception>(() => ConnectionStringManager.GetSqlConnectionStringBuilder(true, "Missing")).Message);
        }

        [Fact]
        public void VcConnectionStringManager_BuildsFromStaticSettingsAndConfig()
        {
            // The office server is chosen only when this machine sits on its subnet.
            bool internalNet = IpHelper.IsLanIp(IPAddress.Parse("192.168.20.103"));
            var b = VcConnectionStringManager.GetSqlConnectionStringBuilder();
            // The expected data source depends on the machine that runs the test, so it is
            // computed from the same LAN check the manager uses.
            Assert.Equal(internalNet ? "192.168.20.103,1433" : "203.0.113.10,1433", b.DataSource);
            Assert.Equal("LeidybaVersionControl", b.InitialCatalog);
            Assert.Equal("NetVersionControl", b.UserID);

            // The configured-string half of the test needs the client configuration system, just
            // as the static half does not.
            TestAppConfig.Use();
            var configured = VcConnectionStringManager.GetSqlConnectionStringBuilder(true);
            Assert.Equal("vchost,1433", configured.DataSource);
            Assert.Equal("vc", configured.UserID);
            Assert.Equal("pw2", configured.Password);
            Assert.StartsWith("metadata=res://*/PublisherVersionControlModel.csdl|", VcConnectionStringManager.GetEfConnectionString(true));
        }

        [Fact]
        public void IpHelper_TellsLanAddressesFromOthers()
        {
            // Takes the first IPv4 unicast address that has a mask on an interface that is up.
            // First throws if the machine has no such address.
            var local = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .First(a => a.IPv4Mask != null && a.Address.AddressFamily == AddressFamily.InterNetwork);
            byte[] addr = local.Address.GetAddressBytes();
            byte[] mask = local.IPv4Mask.GetAddressBytes();
            // Another host of the same subnet: the lowest host bit flipped, when the mask leaves one.
            if (mask[3] != 255) addr[3] ^= 1;
            Assert.True(IpHelper.IsLanIp(new IPAddress(addr)));

            // 203.0.113.0/24 is reserved for documentation and is on no real network.
            Assert.False(IpHelper.IsLanIp(IPAddress.Parse("203.0.113.77")));
        }

        /// <summary>
        /// Builds question number 3 with one answer per given text, and each answer is linked back
        /// to the question.
        /// </summary>
        private static CLRTestQuestion Question(CLRTestQuestionTypeEnum type, params string[] answers)
        {
            var q = new CLRTestQuestion { Question = "2 + 2?", Number = 3, QuestionTypeID = type };
            foreach (var text in answers)
                q.Answers.Add(new CLRTestAnswer(q) { Text = text });
            return q;
        }

        [Fact]
        public void TestQuestion_RulesPerType()
        {
            var empty = new CLRTestQuestion { Number = 12 };
            Assert.False(empty.IsValid);
            // Numbers in messages are padded to two digits, which is why the helper's question 3
            // appears as "Nr. 03".
            Assert.Equal("Klausimas: Nr. 12. Teste negali būti tuščių klausimų.", empty.ErrorMessage);
            // Media and a new type change what the rules read, so both raise IsValid.
            var raised = new List<string>();
            empty.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            empty.ImageID = 7;
            empty.QuestionTypeID = CLRTestQuestionTypeEnum.SingleAnswer;
            // Each of the two edits raises IsValid exactly once, so the count is 2.
            Assert.Equal(2, raised.Count(n => n == "IsValid"));

            var single = Question(CLRTestQuestionTypeEnum.SingleAnswer, "3", "4");
            Assert.False(single.IsValid);
            Assert.Equal("Klausimas: Nr. 03. Būtina pažymėti vieną teisingą atsakymą.", single.ErrorMessage);
            single.Answers[1].IsCorrectRadio = true;
            Assert.True(single.IsValid);

            // An ordered question fails with no answers, fails when any answer text is empty, and
            // passes with two filled answers.
            Assert.False(Question(CLRTestQuestionTypeEnum.OrderedAnswer).IsValid);
            Assert.False(Question(CLRTestQuestionTypeEnum.OrderedAnswer, "a", "").IsValid);
            Assert.True(Question(CLRTestQuestionTypeEnum.OrderedAnswer, "a", "b").IsValid);

            var multi = Question(CLRTestQuestionTypeEnum.MultipleAnswers, "a", "b", "c");
            multi.Answers[0].IsCorrectCheck = true;
            // A multiple-answer question needs more than one checked answer: one is not enough,
            // two are.
            Assert.False(multi.IsValid);
            multi.Answers[2].IsCorrectCheck = true;
            Assert.True(multi.IsValid);
            // A new type clears the correctness flags of every answer.
            multi.QuestionTypeID = CLRTestQuestionTypeEnum.MultipleAnswers;
            // Setting the type clears the flags even when the new type equals the old one.
            Assert.False(multi.Answers.Any(a => a.IsCorrectCheck));

            Assert.True(Question(CLRTestQuestionTypeEnum.FreeTextAnswer, "4").IsValid);
            var free = Question(CLRTestQuestionTypeEnum.FreeTextAnswer, "4", "four");
            Assert.False(free.IsValid);
            Assert.Equal("Klausimas Nr. 03 gali turėti tik vieną atsakymą.", free.ErrorMessage);
        }

        [Fact]
        public void TestAnswer_StateFollowsEdits()
        {
            var q = new CLRTestQuestion();
            var a = new CLRTestAnswer(q);
            // A new answer has no recorded state, so GetState throws until SetState has been
            // called.
            Assert.Throws<KeyNotFoundException>(() => a.GetState());

            a.SetState(CLRTAState.Unchanged);
            Assert.Equal(CLRTAState.Unchanged, a.GetState());
            var raised = new List<string>();
            q.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            // Mono's WindowsBase runs no PropertyChangedCallback, so the edit goes through a plain
            // property here rather than Text.
            a.ImageID = 5;
            // Any edit to an answer in the Unchanged state moves it to Edited.
            Assert.Equal(CLRTAState.Edited, a.GetState());
            // An answer's media can make the question valid, so the question re-raises IsValid.
            Assert.Contains("IsValid", raised);
            Assert.True(a.IsVisible);
            a.SetState(CLRTAState.Deleted);
            // Only the Deleted state hides an answer.
            Assert.False(a.IsVisible);
        }

        [Fact]
        public void Comment_ShowsTextAuthorAndDate()
        {
            var c = new xDocComment { Text = "Check", AuthorName = "Editor" };
            // Without a date the text is "Text : Author". A date adds its minutes but not its
            // seconds, so 03:04:05 is shown as "2024-01-02 03:04".
            Assert.Equal("Check : Editor", c.Comment);
            c.Date = new DateTime(2024, 1, 2, 3, 4, 5);
            Assert.Equal("Check : Editor 2024-01-02 03:04", c.Comment);
        }
    }
}
