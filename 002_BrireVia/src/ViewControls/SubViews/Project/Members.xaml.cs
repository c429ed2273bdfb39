/*
 * Lists the non-deleted members of a project in a grid and turns the member selection into the
 * enabled flags of the ribbon's member Edit and Delete buttons. Refresh remembers the selected
 * member's id, stores the project it was given, rebinds the grid, restores the selection and then
 * updates the flags. The grid's selection handler only updates the flags.
 */
using System.Linq;
using SYVORA;
using TelvoNex;
using HelpProvider = TelvoNex.HelpProvider;
using Telerik.Windows.Controls;

namespace BrireVia.ViewControls.SubViews.Project 
{
	/// <summary>
	/// Interaction logic for Members.xaml
	/// </summary>
	public partial class Members
	{
		/// <summary>
		/// Holds the project from the most recent Refresh; the grid is bound to its
		/// j_project_users.
		/// </summary>
		private SYVORA.Project _project; //project object
		private readonly RibbonButtonsStates _ribbonBtnsState; //Button states

		/// <summary>
		///     Members Constructor
		/// </summary>
		/// <param name="project">The Project!</param>
		/// <param name="ribbonBtnsState">Ribbon button states</param>
		public Members(ref SYVORA.Project project, RibbonButtonsStates ribbonBtnsState)
		{
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Members(...)", "Creating Members");

			InitializeComponent();

			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Members(...)",
						 "Assigning buttons state object");
			// Must be set before Refresh, which ends in RefreshStates and writes to this object.
			// Refresh has no try/catch, so the constructor would throw if this order were
			// reversed.
			_ribbonBtnsState = ribbonBtnsState;

			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Members(...)",
						 "Refreshing data");
			Refresh(project);

			//HELP PROVIDER
			HelpProvider.Help.SetKeyword(this, "projektodalyviai");
		}

		/// <summary>
		///     Return the selected member
		/// </summary>
		public j_project_users SelectedMember
		{
			// Returns null when no j_project_users row is selected. When a row is selected, the
			// log line reads member.User.Full_name.
			get
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.SelectedMember",
							 "Selected member requested");
				var member = membersGrid.SelectedItem as j_project_users;

				if (null != member)
					Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.SelectedMember",
								 string.Format("Selected member is {0}", member.User.Full_name));
				else
					Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.SelectedMember",
								 "Selected member is null");
				return member;
			}
		}

		/// <summary>
		///     Refresh the project
		/// </summary>
		/// <param name="project">Project</param>
		public void Refresh(SYVORA.Project project)
		{
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Refresh(...)", "Refreshing data");
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Refresh(...)",
						 string.Format("Project id is {0}", project.ID));

			// The selected member's id is saved before the grid is rebound, so the same member can
			// be found again in the project's member list.
			int? id = null;
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Refresh(...)",
						 "Saving user selection");
			var selectedMember = membersGrid.SelectedItem as j_project_users;
			if (null != selectedMember)
				id = selectedMember.id;

			//Get selected project
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Refresh(...)",
						 "Saving projects object");
			_project = project;

			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Refresh(...)",
						 "Refreshing grid data");
			//Update Datasource
			membersGrid.ItemsSource = null;
			// Deferred filter over the project's members that hides those marked IsDeleted.
			membersGrid.ItemsSource = _project.j_project_users.Where(t => t.IsDeleted == false);

			//Restore selection
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Refresh(...)",
						 "Restoring selection");
			// Restores the selection by id and skips deleted members. For example, if member 7 was
			// selected and has since been marked deleted, FirstOrDefault returns null, nothing is
			// selected, and RefreshStates disables Edit and Delete.
			if (id != null)
				membersGrid.SelectedItem = _project.j_project_users.FirstOrDefault(t => t.id == id && !t.IsDeleted);

			//Refresh buttons
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.Refresh(...)",
						 "Refreshing states");
			// Runs after the selection is restored, so the flags match the grid's final state.
			RefreshStates();
		}

		/// <summary>
		///     Refreshes the states when the selected member changes
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event's arguments.</param>
		private void membersGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
		{
			RefreshStates();
		}

		/// <summary>
		///     Refresh the states
		/// </summary>
		private void RefreshStates()
		{
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.RefreshStates()",
						 "Refreshing buttons states");
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.RefreshStates()",
						 "Getting selected member");
			var member = membersGrid.SelectedItem as j_project_users;
			// Edit and Delete are always switched together: both are on while a member is selected
			// and both are off otherwise.
			if (null != member)
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.RefreshStates()",
							 string.Format("{0} is selected", member.User.Full_name));
				_ribbonBtnsState.Project_MembersEditBtn_IsEnabled = true;
				_ribbonBtnsState.Project_MembersDeleteBtn_IsEnabled = true;
			}
			else
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.Members.RefreshStates()",
							 "Member is not selected");
				_ribbonBtnsState.Project_MembersEditBtn_IsEnabled = false;
				_ribbonBtnsState.Project_MembersDeleteBtn_IsEnabled = false;
			}
		}
	}
}
