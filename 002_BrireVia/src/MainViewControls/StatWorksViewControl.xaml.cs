/*
 * Wraps a works statistics control as a view with no ribbon tab and nothing to save. The
 * parameterised constructor loads the XAML, then stores the passed control in StatsWorksControl.
 * ControlId is plain storage for whatever identifier the caller assigns.
 */
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BrireVia.Forms;
using SOLVALIN;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using TelvoNex.HelpProvider;

namespace BrireVia.MainViewControls
{
   /// <summary>
   /// Interaction logic for StatWorksViewControl.xaml
   /// </summary>
   public partial class StatWorksViewControl : NsUserControlBase, IViewControl
   {
    #region Constructors

    public StatWorksViewControl()
    {
      InitializeComponent();
    }

    /// <param name="statsWorksCtrl"></param>
    public StatWorksViewControl(BrireVia.Controls.StatsWorksCtrl  statsWorksCtrl)
    {
      InitializeComponent ();

      // Assigned after InitializeComponent, so this instance is the one kept.
      StatsWorksControl = statsWorksCtrl;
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
        // No ribbon tab belongs to this view.
        return null;
      }
    }

    public bool NeedToSave
    {
      get
      {
        // Constant false keeps the empty DoSave from mattering.
        return false;
      }
    }

    public void DoSave()
    {
    }

    #endregion IViewControl

    #region Private variables 

    private string _cntrolId;
    #endregion Private variables

  }

}
