/*
 * Checks process-wide state kept by Global: the assembly version, the tab registry keyed by
 * project or document id, and the RefreshAll event. The registry and the event are static, so the
 * tab and event tests call ClearViewsList first and no tab or handler from an earlier test can
 * leak in.
 */
using System;
using Xunit;

namespace BrireVia.Tests
{
    public class BrireViaStartTests
    {
        [Fact]
        public void The_program_carries_a_version_for_the_update_check()
        {
            // Sign-in forces an update when the newest version-control version is newer than this.
            Assert.Equal(new Version(1, 0, 0, 0), typeof(Global).Assembly.GetName().Version);
        }

        [Fact]
        public void An_open_project_or_document_keeps_its_one_tab()
        {
            Global.ClearViewsList();
            Global.AddProjectToList("tab1", 5);
            Global.AddProjectToList("tab2", 5);
            Global.AddDocToList("doc1", 5);
            Assert.Equal("tab1", Global.GetProjectsControlId(5));
            Assert.Equal("doc1", Global.GetDocControlId(5));
            // The count is two, not three: a second project added under id 5 neither replaces nor
            // joins the first, as the tab1 lookup shows, and the document adds one tab.
            Assert.Equal(2, Global.CustomTabsCount());

            Global.RemoveProjectFromList("tab1");
            Assert.False(Global.IsProjectInList(5));
            Assert.Null(Global.GetProjectsControlId(5));
            Global.ClearViewsList();
            Assert.Equal(0, Global.CustomTabsCount());
        }

        [Fact]
        public void Views_dropped_at_logout_no_longer_answer_global_events()
        {
            int calls = 0;
            Global.RefreshAllEvent += () => calls++;
            Global.ClearViewsList();
            Global.RefreshAll();
            Assert.Equal(0, calls);
        }
    }
}
