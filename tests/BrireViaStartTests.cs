using BrireVia.Localization.TelerikLocalization;
using Xunit;

namespace BrireVia.Tests
{
    public class BrireViaStartTests
    {
        [Fact]
        public void Telerik_controls_get_their_texts_from_the_program_resources()
        {
            var manager = new TelerikLocalizationManager();
            Assert.Equal("Filtruoti", manager.GetStringOverride("GridViewFilter"));
            // A key the resources lack leaves the control's own text.
            Assert.Null(manager.GetStringOverride("GridViewNoSuchText"));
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
            Assert.Equal(2, Global.CustomTabsCount());

            Global.RemoveProjectFromList("tab1");
            Assert.False(Global.IsProjectInList(5));
            Assert.Null(Global.GetProjectsControlId(5));
            Global.ClearViewsList();
            Assert.Equal(0, Global.CustomTabsCount());
        }
    }
}
