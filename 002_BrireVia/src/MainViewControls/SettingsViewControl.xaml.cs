/*
 * Hosts the settings page: a list picks which sub view fills pageContent, and the choice also sets
 * which ribbon groups are enabled. The sub views are built once in the constructor and reused,
 * keyed by the same strings the list items carry in their Tag. One RibbonButtonsStates instance is
 * shared with the Users sub view, so flags written here land on the same object that view was
 * given.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BrireVia.ViewControls.SubViews.Settings;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using Telerik.Windows.Controls;
using TelvoNex.HelpProvider;

namespace BrireVia.MainViewControls
{
    /// <summary>
    /// Interaction logic for SettingsViewControl.xaml
    /// </summary>
    public partial class SettingsViewControl : NsUserControlBase, IViewControl
    {
        #region Privates

        private string _ControlId;
        /// <summary>
        /// Readonly so that the reference handed to Users in LoadSubViews stays the one this
        /// control updates.
        /// </summary>
        private readonly RibbonButtonsStates _ribbonBtnsState = new RibbonButtonsStates();
        /// <summary>
        /// Maps list item Tag strings to cached sub views. A selected Tag with no entry leaves the
        /// page empty.
        /// </summary>
        private readonly Dictionary<string, NsUserControlBase> _subControls = new Dictionary<string, NsUserControlBase>();

        #endregion

        #region Constructor

        public SettingsViewControl()
        {
            this.InitializeComponent();            
            LoadSubViews();
            // Starts with all four flags off before any list item has been chosen.
            ResetRibbonStates();
        }

        #endregion 

        #region Reset ribbon settings

        private void ResetRibbonStates()
        {
            this._ribbonBtnsState.Settings_GroupssGroup_IsEnabled = false;
            this._ribbonBtnsState.Settings_UsersGroup_IsEnabled = false;
            this._ribbonBtnsState.Settings_GroupsAddDeleteBtn_IsEnabled = false;
            this._ribbonBtnsState.Settings_UsersAddDeleteBtn_IsEnabled = false;
        }

        #endregion

        #region Load sub views

        /// <summary>
        /// Load all SubViews that will be used within the Settings ViewControl
        /// </summary>
        private void LoadSubViews() {
            Users usersView = new Users(this._ribbonBtnsState);
            // Keys must equal the Tag of the matching list item. Dictionary.Add throws if a key
            // repeats.
            this._subControls.Add("UsersSettingsUsers", usersView);

            AccessRights accessRightsView = new AccessRights();
            this._subControls.Add("UsersSettingsAccessRights", accessRightsView);
        }

        #endregion

        #region IControlBase memebers

        public string ControlId {
            get { return this._ControlId; }
            set { this._ControlId = value; }
        }

        public RadRibbonTab TabControl {
            get { return null; }
        }

        public bool NeedToSave {
            get { return false; }
        }

        public void DoSave() {
            throw new NotImplementedException();
        }

        #endregion 

        #region Event-handlers

        private void StackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            StackPanel panel = sender as StackPanel;
            if (null != panel) {
                if (panel.IsVisible) {
                    string panelType = panel.Tag as string;


                    // Only the Users panel acts here; SystemSettings needs nothing done when it
                    // becomes visible.
                    switch (panelType) {
                        case "Users":
                            ListBoxItem itm = this.UserSettingsList.SelectedItem as ListBoxItem;
                            // When nothing is selected, the first list item is selected. The list
                            // must hold at least one item, because Items[0] throws on an empty
                            // list.
                            if (null == itm) this.UserSettingsList.SelectedItem = this.UserSettingsList.Items[0];
                            break;
                        case "SystemSettings":
                            break;
                        }
                    }
                }
            }

        private void UserSettingsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem seletedItem = this.UserSettingsList.SelectedItem as ListBoxItem;
            if (null != seletedItem) {
                string selectedName = seletedItem.Tag as string;
                if (null != selectedName) {
                    if (this._subControls.ContainsKey(selectedName)) {
                        // Clearing all four flags first means only the group enabled below stays
                        // on. Both add/delete buttons stay disabled whichever view is chosen.
                        this.ResetRibbonStates();

                        switch (selectedName) {
                            case "UsersSettingsUsers":
                                Global.SettingsUsersBtnGroupState(true);
                                _ribbonBtnsState.Settings_UsersGroup_IsEnabled = true;
                                break;
                            case "UsersSettingsAccessRights":
                                Global.SettingsUsersBtnGroupState(false);
                                // Unlike the users view, this view enables the groups flag.
                                _ribbonBtnsState.Settings_GroupssGroup_IsEnabled = true;
                                break;
                            }                            
                        // The same cached instance is shown on every selection, so a sub view
                        // keeps its state between selections.
                        this.pageContent.Content = this._subControls[selectedName];
                        }
                    else this.pageContent.Content = null;
                    }
                }            
            }

        #endregion
        }
}
