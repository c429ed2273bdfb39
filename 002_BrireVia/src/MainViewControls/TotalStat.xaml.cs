/*
 * Shows works and projects statistics together in one grid and links them. The two-argument
 * constructor replaces the grid's XAML children with the passed controls and subscribes to the
 * works control's date-interval event. Each later interval change then reaches the handler, which
 * logs it and calls UpdateStats on the projects control with the same from and till. Both
 * constructors register the "statistika" help keyword, and the view has no ribbon tab or save
 * state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;
using BrireVia.Controls;
using SOLVALIN;
using TelvoNex;
using TelvoNex.Helpers.Base;
using TelvoNex.HelpProvider;
using SYVORA;

namespace BrireVia.MainViewControls
{
   /// <summary>
   /// Interaction logic for TotalStat.xaml
   /// </summary>
   public partial class TotalStat : NsUserControlBase, IViewControl
   {
    #region Constructors

    public TotalStat()
    {
      InitializeComponent();
        // The parameterless constructor only registers the help keyword and keeps whatever the
        // XAML builds.
        Help.SetKeyword(this, "statistika");
    }

    /// <param name="statsWorksCtrl"></param>
    /// <param name="statsProjectsCtrl"></param>
    public TotalStat(BrireVia.Controls.StatsWorksCtrl  statsWorksCtrl,
                     BrireVia.Controls.StatsProjectsCtrl  statsProjectsCtrl)
    {
      
      InitializeComponent ();

      // The passed controls take the places of those created in XAML, and the date range
      // picked in the shown works control refreshes the shown project figures.
      var grid = (Grid)Content;
      // Clearing first leaves the passed controls as the only children. The cast throws if Content
      // is not a Grid.
      grid.Children.Clear();
      StatsWorksControl    = statsWorksCtrl ;
      StatsProjectsControl = statsProjectsCtrl;
      // The projects control goes to row 1, below the works control, which keeps its own row
      // setting, by default row 0.
      Grid.SetRow(statsProjectsCtrl, 1);
      grid.Children.Add(statsWorksCtrl);
      grid.Children.Add(statsProjectsCtrl);
      statsWorksCtrl.DateIntervalSelectionChangedEvent += StatsWorksCtrl_DateIntervalSelectionChangedEvent;
       Help.SetKeyword(this, "statistika");
    }

    #endregion Constructors

    #region IViewControl

      public string ControlId
      {
          get
          {
              return _cntrolId;
          }

          set
          {
              _cntrolId = value;
          }
      }

      public Telerik.Windows.Controls.RadRibbonTab TabControl
      {
          get
          {
              return null;
          }
      }
      public bool NeedToSave
      {
          get
          {
              return false;
          }
      }

    public void DoSave()
    {

    }

    #endregion IViewControl

    #region Event Handlers

    /// <param name="from"></param>
    /// <param name="till"></param>
    private void StatsWorksCtrl_DateIntervalSelectionChangedEvent(DateTime from, DateTime till)
    {
      Log.WriteLog(LogLevel.Debug, "BrireVia.MainViewControls.TotalStat.StatsWorksCtrl_DateIntervalSelectionChangedEvent(...)",
                   "Date interval selection changed, updating data");
      // The range is passed through unchanged, so the projects figures cover exactly the interval
      // picked in the works control.
      StatsProjectsControl.UpdateStats(from, till);
    }

    #endregion Event Handlers


    #region Private variables

    private string _cntrolId;
    #endregion  
    
  }
}
