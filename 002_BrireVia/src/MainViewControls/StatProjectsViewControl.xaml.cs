/*
 * Wraps a projects statistics control as a view that needs no ribbon tab and never has unsaved
 * data. The second constructor loads the XAML first and then stores the passed control in
 * StatsProjectsControl.
 */
using System.Windows;
using System.Windows.Controls;
using TelvoNex;
using System.Windows.Threading;
using TelvoNex.Helpers.Base;

namespace BrireVia.MainViewControls
{
   /// <summary>
   /// Interaction logic for StatProjectsViewControl.xaml
   /// </summary>
   public partial class StatProjectsViewControl : NsUserControlBase, IViewControl
   {
    #region Constructors

    public StatProjectsViewControl()
    {
      InitializeComponent();
    }

    /// <param name="statsProjectsCtrl"></param>
    public StatProjectsViewControl(BrireVia.Controls.StatsProjectsCtrl  statsProjectsCtrl)
    {
      InitializeComponent ();

      // Set only after InitializeComponent, so the XAML load cannot overwrite the passed instance.
      StatsProjectsControl = statsProjectsCtrl;
    }

    #endregion Constructors

    #region IViewControl
    public string ControlId
    {
      get
      {
        return _controlId;
      }

      set
      {
        _controlId = value;
      }
    }
    #endregion IViewControl

    #region IViewControl

    /// <summary>
    /// Null means this view contributes no ribbon tab.
    /// </summary>
    public Telerik.Windows.Controls.RadRibbonTab TabControl
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// Always false, so DoSave, which does nothing, is never needed here.
    /// </summary>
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


    #region Properties
    private string _controlId;
    #endregion
  }
}
