/*
 * Shows a project's learning implementations in one grid, the non-deleted parts of the selected
 * implementation in a second grid, and the workflow history of the selected part in a third.
 * Refresh rebinds the implementation grid and carries the previous implementation and part
 * selections across by ID. Choosing an implementation refills the parts grid, and choosing a part
 * loads that part's history rows from the database. After each change, the two selections are
 * turned into enabled flags on the RibbonButtonsStates object supplied by the caller. The view
 * also listens to ProjectRefreshLearningImpsEvent, which rebuilds the parts grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYVORA;
using TelvoNex;
using HelpProvider = TelvoNex.HelpProvider;
using SOLVALIN.Workflow;
using Telerik.Windows.Controls;


namespace BrireVia.ViewControls.SubViews.Project
{
	/// <summary>
	/// Interaction logic for LearningParts.xaml
	/// </summary>
	public partial class LearningParts
	{
		/// <summary>
		/// Supplied by the caller. RefreshStates writes the ribbon's enabled flags into it, so it
		/// must be set before any refresh runs.
		/// </summary>
		private readonly RibbonButtonsStates _ribbonBtnsState; //Button states

		/// <summary>
		///     Learning parts Constructor
		/// </summary>
		/// <param name="priemones">The implementations</param>
		/// <param name="ribbonBtnsState">Ribbon button states</param>
		public LearningParts(List<Priemone> priemones, RibbonButtonsStates ribbonBtnsState)
		{
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.LearningParts(...)",
						 "Creating learning parts view");

			InitializeComponent();

			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.LearningParts(...)",
						 "Assigning buttons state object");
			// Assigned before Refresh because Refresh ends in RefreshStates, which writes to this
			// object. In the other order, Refresh would throw inside its try block, log the error,
			// and leave the button flags unset.
			_ribbonBtnsState = ribbonBtnsState;

			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.LearningParts(...)",
						 "Refreshing data");
			Refresh(priemones);

			// Subscribed after the first Refresh, so the initial load does not go through these
			// handlers.
			Global.RefreshPartsEvent += Global_RefreshPartsEvent;
			Global.ProjectRefreshLearningImpsEvent += Global_ProjectRefreshLearningImpsEvent;
			
			//HELP PROVIDER
			HelpProvider.Help.SetKeyword(this, "mokymodalys");
		}

		/// <summary>
		/// Lets other code rebuild the parts grid and the button flags for whichever implementation
		/// is currently selected.
		/// </summary>
		void Global_ProjectRefreshLearningImpsEvent()
		{
			RefreshLearningImps();
		}

		void Global_RefreshPartsEvent()
		{

		}


		/// <summary>
		///     Refresh the implementations
		/// </summary>
		/// <param name="priemones">Implementations</param>
		public void Refresh(List<Priemone> priemones)
		{
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
						 "Refreshing implementations");
			// Both selections are read before the grid is rebound and are kept as IDs, so they can
			// be found again in the new list. Any exception is logged and swallowed, which leaves
			// the grids in whatever state they had reached.
			try
			{
				//Get old selection id
				int? id = null;
				int? cid = null;
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
							 "Saving implementation selection");
				var selectedPriemone = priemonesGridList.SelectedItem as Priemone;
				if (null != selectedPriemone)
				{
					Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
								 string.Format("Selected implementation ID is {0}", selectedPriemone.id));
					id = selectedPriemone.id;
				}

				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
							 "Saving part selection");
				var selectedPart = priemonesPartsGridList.SelectedItem as PriemonePart;
				if (null != selectedPart)
				{
					Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
								 string.Format("Selected part ID is {0}", selectedPart.ID));
					cid = selectedPart.ID;
				}

				//Update datasource
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
							 "Updating data");
				priemonesGridList.DataContext = null;
				// The new context is a deferred Where over priemones, so items marked IsDeleted
				// are filtered out when the grid enumerates it.
				priemonesGridList.DataContext = priemones.Where(t => !t.IsDeleted);

				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
							 "Restoring implementation selection");
				// The lookup is by id in the full priemones list. If no item matches, SelectedItem
				// becomes null and no implementation stays selected.
				if (id != null)
					priemonesGridList.SelectedItem = priemones.FirstOrDefault(t => t.id == id);

				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
							 "Restoring part selection");
				// The part is searched only inside the implementation that is selected after the
				// previous step, so that step has to run first. For example, if implementation 5
				// and part 12 were selected, implementation 5 is reselected and part 12 is looked
				// up in its PriemoneParts. If implementation 5 is not found, the part selection is
				// set to null.
				if (cid != null)
					priemonesPartsGridList.SelectedItem = priemonesGridList.SelectedItem != null
						? (priemonesGridList.SelectedItem as Priemone).PriemoneParts.FirstOrDefault(t => t.ID == cid)
						: null;

				//Refresh buttons
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
							 "Refreshing states");
				// Runs last so that the ribbon flags reflect the restored selections.
				RefreshStates();
			}
			catch (Exception ex)
			{
				Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.SubViews.Project.LearningParts.Refresh(...)",
							 "Error refreshing", ex);
			}
		}

		/// <summary>
		///     Return the selected learning implementation
		/// </summary>
		public Priemone SelectedLearningImp
		{
			// Returns null when nothing is selected or when the selected row is not a Priemone, so
			// callers must check the result.
			get
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.SelectedLearningImp",
							 "Selected implementation requested");
				var priemone = priemonesGridList.SelectedItem as Priemone;

				if (null != priemone)
				{
					Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.SelectedLearningImp",
								 string.Format("{0} is selected", priemone.Title));
				}
				else
				{
					Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.SelectedLearningImp",
								 "Implementation is not selected");
				}
				return priemone;
			}
		}

		/// <summary>
		///     Return the selected PriemonePart
		/// </summary>
		public PriemonePart SelectedPriemonePart
		{
			// Returns null when no PriemonePart row is selected in the parts grid.
			get
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.SelectedPriemonePart",
							 "Selected part is requested");
				var priemonePart = priemonesPartsGridList.SelectedItem as PriemonePart;

				if (null != priemonePart)
				{
					Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.SelectedPriemonePart",
								 string.Format("Selected part is {0}", priemonePart.part_title));
				}
				else
				{
					Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.SelectedPriemonePart",
								 "There are no selected parts");
				}
				return priemonePart;
			}
		}

		/// <summary>
		///     Refresh button states
		/// </summary>
		private void RefreshStates()
		{
			// The two selections are handled independently. A selected implementation enables
			// editing it, deleting it and adding a part. A selected part enables editing it,
			// deleting it and its statistics. A missing selection turns its three flags off.
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
						 "Refreshing states");

			#region Priemone

			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
						 "Getting implementation");
			var priemone = priemonesGridList.SelectedItem as Priemone;
			if (null != priemone)
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
							 string.Format("Selected implementation is {0}", priemone.Title));
				_ribbonBtnsState.Project_LearningPartsEditLPBtn_IsEnabled = true;
				_ribbonBtnsState.Project_LearningPartsDeleteLPBtn_IsEnabled = true;
				_ribbonBtnsState.Project_LearningPartsAddPartBtn_IsEnabled = true;
			}
			else
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
							 "There are no selected implementations");
				_ribbonBtnsState.Project_LearningPartsEditLPBtn_IsEnabled = false;
				_ribbonBtnsState.Project_LearningPartsDeleteLPBtn_IsEnabled = false;
				_ribbonBtnsState.Project_LearningPartsAddPartBtn_IsEnabled = false;
			}
			#endregion

			#region Parts

			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
						 "Getting selected part");
			var priemonePart = priemonesPartsGridList.SelectedItem as PriemonePart;
			if (null != priemonePart)
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
							 string.Format("Selected part is {0}", priemonePart.part_title));
				_ribbonBtnsState.Project_LearningPartsEditPartBtn_IsEnabled = true;
				_ribbonBtnsState.Project_LearningPartsDeletePartBtn_IsEnabled = true;
				_ribbonBtnsState.Project_LearningPartsStatisticBtn_IsEnabled = true;
			}
			else
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
							 "There are no selected parts");
				_ribbonBtnsState.Project_LearningPartsEditPartBtn_IsEnabled = false;
				_ribbonBtnsState.Project_LearningPartsDeletePartBtn_IsEnabled = false;
				_ribbonBtnsState.Project_LearningPartsStatisticBtn_IsEnabled = false;
			}
			#endregion
		}

		/// <summary>
		///     Changes the selected implementation change
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event's arguments.</param>
		private void priemonesGridList_SelectionChanged(object sender, SelectionChangeEventArgs e)
		{
			RefreshLearningImps();
		}

		/// <summary>
		/// Clears the workflow history first, because it belonged to the previously shown part. It
		/// then updates the flags and refills the parts grid from the selected implementation.
		/// </summary>
		private void RefreshLearningImps()
		{
			workflowHistoryGridList.ItemsSource = null;

			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
						 "Refreshing data");
			RefreshStates();
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
						 "Getting selected implementation");
			var priemone = priemonesGridList.SelectedItem as Priemone;
			if (null != priemone)
			{
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
							 string.Format("Selected implementation is {0}", priemone.Title));
				//Don't show deleted, sort by nr.
				var data = priemone.PriemoneParts.Where(t => !t.IsDeleted).OrderBy(t => t.nr).ToList();
				// ToList takes a snapshot of the filtered, nr-ordered parts, so later changes to
				// PriemoneParts do not appear until the next rebuild.
				priemonesPartsGridList.ItemsSource = data;
			}
			else
			{
				// With no implementation selected, the parts grid is emptied, which also leaves no
				// part selected.
				priemonesPartsGridList.ItemsSource = null;
				Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
							 "There are no selected implementations");
			}


		}
		/// <summary>
		///     Change the selected part
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event's arguments.</param>
		private void priemonesPartsGridList_SelectionChanged(object sender, SelectionChangeEventArgs e)
		{
			Log.WriteLog(LogLevel.Debug, "BrireVia.ViewControls.SubViews.Project.LearningParts.RefreshStates()",
						 "Parts selection changed, refreshing");
			// Flags are refreshed before the history query, so the button states follow the new
			// selection even if loading the history fails.
			RefreshStates();
			// AddedItems is a non-generic list, and OfType<object> turns it into a sequence so
			// that Any can test for a newly selected row. A change that only removes items leaves
			// the history grid unchanged.
			if (e.AddedItems.OfType<object>().Any())
			{
				// Only the first added item is used, and an item that is not a PriemonePart is
				// ignored.
				var item = e.AddedItems[0] as PriemonePart;
				if (item != null)
				{
					// History rows are read from the database on every selection, filtered by the
					// part's ID, and copied field by field into WorkflowHistoryItem objects for
					// the grid.
					var context = new SmartDbContext(false);
					List<WorkflowHistoryItem> whItemList = new List<WorkflowHistoryItem>();
					var whItems = context.ListWorkflowHistories.Where(t => t.PartID == item.ID).ToList();
					foreach (var row in whItems)
					{
						WorkflowHistoryItem whItem = new WorkflowHistoryItem()
						{
							DateAndTime = row.ActionDateTime,
							UserFullName = row.Full_name,
							FromRole = row.TitleFrom,
							ToRole = row.TitleTo,
							ApprovedOrReturned = row.ApproveString,
							Comment = row.Comments
						};
						whItemList.Add(whItem);
					}
					// Reset to null before assigning the new list so that the grid rebinds.
					workflowHistoryGridList.ItemsSource = null;
					workflowHistoryGridList.ItemsSource = whItemList;
				}
			}
		}
	}
}
