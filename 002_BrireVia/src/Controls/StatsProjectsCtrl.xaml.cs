using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;

using BrireVia.Classes;
using TelvoNex;
using TelvoNex.Helpers.Base;
using TelvoNex.Helpers.Utils;


namespace BrireVia.Controls
{
    /// <summary>
    /// Interaction logic for StatsProjectsCtrl.xaml
    /// </summary>
    public partial class StatsProjectsCtrl
    {
        /// <summary>
        /// One context per control instance, kept for the control's lifetime and never disposed
        /// here.
        /// </summary>
        private readonly SYVORA.SmartDbContext _db = new SYVORA.SmartDbContext(false);

        //stats lists etc
        #region data

        public static readonly DependencyProperty ProjectStatListProperty = DependencyProperty.Register("ProjectStatList", typeof(List<ProjectStat>), typeof(StatsProjectsCtrl), new PropertyMetadata(new List<ProjectStat>()));

        /// <summary>
        /// Backs the grid's ItemsSource; assigning a new list updates the grid, while changing the
        /// existing list in place does not notify it.
        /// </summary>
        public List<ProjectStat> ProjectStatList
        {
            get => (List<ProjectStat>) GetValue(ProjectStatListProperty);
            set => SetValue(ProjectStatListProperty, value);
        }

        #endregion
        /// <summary>
        /// Guards against Loaded firing again when the control is re-added to the visual tree, such
        /// as on tab switches.
        /// </summary>
        private bool _initControlCalled;

        public StatsProjectsCtrl()
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Creating stats control");
            InitializeComponent();


            //setup charts params (headers) //
            try
            {
                Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Setting labels");
                chartsCtrl.SetBarsChartLabel("Projektų progresas");
                chartsCtrl.SetPieChartsLabels("Planuojama projektų apimtis", "Pasiekta projektų apimtis");
                Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Setting source binding");
                var sourceBinding = new Binding
                {
                    Source = this,
                    Path = new PropertyPath("ProjectStatList"),
                    Mode = BindingMode.TwoWay,
                };

                projectsStatisticsGrid.SetBinding(RadGridView.ItemsSourceProperty, sourceBinding);
                // Subscribed only if labels and binding were set up without error; otherwise stats
                // load only on the global refresh.
                Loaded += StatsProjectsCtrl_Loaded;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Error initializing charts params", ex);
            }


            Log.WriteLog(LogLevel.Debug, "BrireVia.Controls.StatsProjectsCtrl.StatsProjectsCtrl()", "Updating states");
            // Subscribed to a static event and never removed, so the event keeps this control
            // alive and refreshing after it leaves the screen.
            Global.RefreshStatisticsEvent += Global_RefreshStatisticsEvent;
        }

        
        private void StatsProjectsCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initControlCalled) return;
            _initControlCalled = true;
            UpdateStats();
        }


        
        /// <summary>
        /// May be raised before Loaded; the first Loaded still runs its own update.
        /// </summary>
        private void Global_RefreshStatisticsEvent()
        {
            UpdateStats();
        }
    }
}
