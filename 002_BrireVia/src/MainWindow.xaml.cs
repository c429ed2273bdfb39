/*
 * Code-behind for the main ribbon window that runs after login. It sets the culture, theme and
 * help file, shows or hides ribbon tabs by the user's roles and offline mode, and subscribes to
 * static Global events through which other views switch buttons on or off and open or close views.
 * Each opened view is kept in Global under a string id. Its ribbon tab carries that id in Tag, and
 * pageContent shows one view at a time. Most ribbon clicks only forward to Global, which raises
 * events back into this window. Closing or logging out asks about unsaved work, deletes the temp
 * folder and detaches the unhandled-exception handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using BrireVia.Controls;
using BrireVia.Localization.AppLocalization;
using BrireVia.MainViewControls;
using BrireVia.ViewControls;
using BrireVia.WpfExtensions;
using SYVORA;
using TelvoNex;
using HelpProvider = TelvoNex.HelpProvider;
using TelvoNex.Helpers.Base;
using TelvoNex.SystemInfo;
using Telerik.Windows.Controls;

namespace BrireVia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : NsWindowBase
    {
        #region Constructor

        /// <summary>
        /// Setup is one try block whose catch only logs. If any step throws, every later step is
        /// skipped: later event subscriptions, role-based visibility, offline restrictions, the
        /// start view and the help file. The window still opens in that partly set-up state.
        /// </summary>
        public MainWindow()
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.MainWindow()", "Starting application");
            try
            {
                Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Windows8Theme();
                // Culture and the Telerik localization manager are set before InitializeComponent,
                // so the controls built from XAML are created after the culture is in place.
                SetCulture();
                Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.MainWindow()", "Initializing components");
                InitializeComponent();
                // Runs after InitializeComponent because it writes to labels that only exist once
                // the XAML is loaded.
                SetVisualData();
                // Event registration
                Global_RefreshMainCaptionEvent();
                // The handler was called directly just above, so the title is filled in once
                // before any Global event is raised.
                Global.RefreshMainCaptionEvent += Global_RefreshMainCaptionEvent;
                Global.ChangeMyWorksBtnGroupStateEvent += Global_ChangeMyWorksBtnGroupStateEvent;
                Global.ChangeMyWorksBtnStateEvent += Global_ChangeMyWorksBtnStateEvent;
                Global.SettingsUsersBtnGroupStateEvent += Global_SettingsUsersBtnGroupStateEvent;
                Global.SettingsUsersEditBtnStateEvent += Global_SettingsUsersEditBtnStateEvent;
                Global.SettingsUsersDeleteBtnStateEvent += Global_SettingsUsersDeleteBtnStateEvent;
                Global.SelectTabEvent += Global_SelectTabEvent;
                // Subscribes to the process-wide unhandled-exception event. Window_Closing removes
                // this subscription again.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.MainWindow()", "Initializing main view controls");
                // main view controls
                Global.InitMainViewControls();
                Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.MainWindow()", "Registering global events handlers");
                // These two handlers swap views in pageContent and add or remove ribbon tabs. They
                // are attached after Global.InitMainViewControls has run.
                Global.ShowCustomViewControlEvent += Global_ShowCustomViewControlEvent;
                Global.CloseViewControlEvent += Global_CloseViewControlEvent;
                // dictionaries
                Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.MainWindow()", "Getting dictionaries");

                // My Works stays visible for authors, project managers and offline use. For
                // example, a user who is only an editor and is online loses the tab.
                if (!Global.IsUserAuthor && !Global.IsUserPm && !Global.IsOffline)
                    MTMyWorks.Visibility = System.Windows.Visibility.Collapsed;

                // Projects and PM comments are shown only to project managers.
                if (!Global.IsUserPm)
                {
                    MTProjects.Visibility = System.Windows.Visibility.Collapsed;
                    PMComments.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Admins keep Settings but lose the user tab. Every other user loses Settings and
                // keeps the user tab.
                if (!Global.IsUserAdmin)
                    MTSettings.Visibility = System.Windows.Visibility.Collapsed;
                else
                    MTUser.Visibility = System.Windows.Visibility.Collapsed;

                Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.MainWindow()", "Apllication started");
                // Background tasks
                Global.AddBackgroundTaskItemEvent += Global_AddBackgroundTaskItemEvent;

                // Starts the periodic loop without awaiting it. The constructor continues as soon
                // as the loop reaches its first delay.
                CreateBackgroundTasks();

                // Offline mode overrides the role rules above. It hides the user and PM comment
                // tabs and disables all five workflow button groups.
                if (Global.IsOffline)
                {
                    MTUser.Visibility = System.Windows.Visibility.Collapsed;
                    Works_Btns_PM_Group.IsEnabled = false;
                    Works_Btns_AU_Group.IsEnabled = false;
                    Works_Btns_SE_Group.IsEnabled = false;
                    Works_Btns_ED_Group.IsEnabled = false;
                    Works_Btns_LE_Group.IsEnabled = false;
                    PMComments.Visibility = System.Windows.Visibility.Collapsed;
                }

                Global.RenameMyWorkButtonEvent += Global_RenameMyWorkButtonEvent;

                // The statistics tab is selected and the "Stat" view is shown through Global.
                MTStat.IsSelected = true;
                Global.ShowCustomControl("Stat");
                // With a null sender this call only logs that the button is null. The start view
                // therefore comes from the ShowCustomControl call just above.
                ShowStatView_ButtonClick(null, new RoutedEventArgs());

                // help provider
                HelpProvider.Help.SetFilename(this, "NSHelp.chm");
            }
            catch (Exception e)
            {
                // The failure is only logged, and the constructor returns normally with whatever
                // setup finished before the throw.
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.MainWindow()", "Failed to start application corretly", e);
            }
        }

        /// <summary>
        /// Both the formatting culture and the UI culture of the current thread are set to "lt-lt".
        /// The UI culture is the one resource lookups such as AppResource use on this thread.
        /// </summary>
        private void SetCulture()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("lt-lt");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("lt-lt");
            Telerik.Windows.Controls.LocalizationManager.Manager =
                new BrireVia.Localization.TelerikLocalization.TelerikLocalizationManager();
        }

        #endregion

        #region Background tasks

        /// <summary>
        /// CancellationToken.None means the loop has no stop condition, so it runs for the rest of
        /// the process. The first pass comes 20 seconds after the constructor, then one pass every
        /// 20 seconds.
        /// </summary>
        private void CreateBackgroundTasks()
        {
            DoPeriodicCleanupAsync(TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(20), CancellationToken.None);
        }

        /// <summary>
        /// Called from the UI thread, so after each await the code resumes on the dispatcher. Any
        /// dueTime or interval of zero or less skips its delay. An interval of zero would make the
        /// loop repeat without ever yielding.
        /// </summary>
        private async Task DoPeriodicCleanupAsync(TimeSpan dueTime, TimeSpan interval, CancellationToken token)
        {
            // Initial wait time before we begin the periodic loop.
            if (dueTime > TimeSpan.Zero)
                await Task.Delay(dueTime, token);

            // Repeat this loop until cancelled.
            while (!token.IsCancellationRequested)
            {
                // Forces a full collection, then blocks until the finalizers queued by that
                // collection have run, before the next delay.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                // wait until we should fire next time
                if (interval > TimeSpan.Zero)
                    await Task.Delay(interval, token);
            }
        }

        #endregion

        #region Global events handling

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized fires once the native window handle exists, which is when this
            // base-class setup runs.
            this.WindowInitialized();
        }

        #endregion

        #region Visual functions

        /// <summary>
        /// Fills the status bar. The user label ends with ", " so the server label next to it reads
        /// as "name, server". Brushes come from App.GlobalStyles.
        /// </summary>
        private void SetVisualData()
        {
            UserInfoConnectedLabel.Foreground = App.GlobalStyles.DefaultLabelTextColorBrush;
            UserInfoLabel.Foreground = App.GlobalStyles.DefaultLabelTextColorBrush;
            UserInfoLabel.Content = NsUserInfo.UserFullName + ", ";

            ServerInfoLabel.Foreground = App.GlobalStyles.DefaultLabelTextColorBrush;
            ServerInfoLabel.Content = NsUserInfo.VcClient;

            bottomHaveQuestions.Foreground = App.GlobalStyles.DefaultLabelTextColorBrush;
            bottomHaveQuestions.Content = AppResource.LoginHaveQuestions + " " + AppResource.LoginLeaveMessage + " " +
                                          AppResource.LoginOrEmail;
        }

        #endregion

        #region Events handlers

        private void MinimizeWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void RestoreWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowMaximizeMinimizeHandler();
        }

        /// <summary>
        /// Toggles between Maximized and Normal only. A minimized window is left unchanged.
        /// </summary>
        private void WindowMaximizeMinimizeHandler()
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void CloseWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SettingsBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            // The help file was set to NSHelp.chm at the end of the constructor. If the
            // constructor failed before that point, no file name was set.
            HelpProvider.Help.Execute(sender, e);
        }
        private void Global_RefreshMainCaptionEvent()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            Version version = assembly.GetName().Version;

            string username = NsUserInfo.UserFullName;
            if (string.IsNullOrWhiteSpace(username)) username = "offline";

            Title = "Mitevex Smart Publisher, v" + version + " (" + username + ")";
        }

        private void Global_RenameMyWorkButtonEvent(MyWorksBtns button, string caption)
        {
            // Only the Edit button can be renamed. Captions for any other button value are
            // ignored.
            if (button == MyWorksBtns.Edit)
            {
                EditBtn.Content = caption;
            }
        }

        private void Global_SettingsUsersDeleteBtnStateEvent(bool state)
        {
            Settings_DelUser.IsEnabled = state;
        }

        private void Global_SettingsUsersEditBtnStateEvent(bool state)
        {
            Settings_EditUser.IsEnabled = state;
        }

        private void Global_SettingsUsersBtnGroupStateEvent(bool state)
        {
            settingsUsersBtnsGroup.IsEnabled = state;
        }

        private void Global_ChangeMyWorksBtnStateEvent(MyWorksBtns btn, bool state)
        {
            // Each workflow enum value maps to the ribbon button of the same name. Any other value
            // falls to default and changes nothing.
            switch (btn)
            {
                //ProjectManager
                case MyWorksBtns.PM_toAuthor:
                    PM_toAuthor.IsEnabled = state;
                    break;
                case MyWorksBtns.PM_toPublish:
                    PM_toPublish.IsEnabled = state;
                    break;
                case MyWorksBtns.PM_toSE:
                    PM_toSE.IsEnabled = state;
                    break;
                //Author
                case MyWorksBtns.AU_toApprove:
                    AU_toApprove.IsEnabled = state;
                    break;
                //SubjectExpert
                case MyWorksBtns.SE_toReturn:
                    SE_toReturn.IsEnabled = state;
                    break;
                case MyWorksBtns.SE_toApprove:
                    SE_toApprove.IsEnabled = state;
                    break;
                //Editor
                case MyWorksBtns.ED_toReturn:
                    ED_toReturn.IsEnabled = state;
                    break;
                case MyWorksBtns.ED_toApprove:
                    ED_toApprove.IsEnabled = state;
                    break;
                //LanguageExpert
                case MyWorksBtns.LE_toReturn:
                    LE_toReturn.IsEnabled = state;
                    break;
                case MyWorksBtns.LE_toApprove:
                    LE_toApprove.IsEnabled = state;
                    break;
                default:
                    break;
            }
        }

        private void Global_ChangeMyWorksBtnGroupStateEvent(MyWorksBtnsGroups group, bool state)
        {
            var vis = (state == true) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // Only IsEnabled changes, so a disabled group stays on screen but does not respond.
            switch (group)
            {
                case MyWorksBtnsGroups.ProjectManager:
                    Works_Btns_PM_Group.IsEnabled = state;
                    break;
                case MyWorksBtnsGroups.Author:
                    Works_Btns_AU_Group.IsEnabled = state;
                    break;
                case MyWorksBtnsGroups.SubjectExpert:
                    Works_Btns_SE_Group.IsEnabled = state;
                    break;
                case MyWorksBtnsGroups.Editor:
                    Works_Btns_ED_Group.IsEnabled = state;
                    break;
                case MyWorksBtnsGroups.LanguageExpert:
                    Works_Btns_LE_Group.IsEnabled = state;
                    break;
                default:
                    break;
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject is not always an Exception. Anything else is ignored and shows
                // no message.
                var ex = e.ExceptionObject as Exception;
                if (ex != null) System.Windows.MessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                // Covers failures of the message box itself, which are logged rather than allowed
                // to throw again from this handler.
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.CurrentDomain_UnhandledException()", "Fail on fail handling.", ex);
            }
        }

        /// <summary>
        /// Closes one view. It clears the page, removes the view from Global, moves the ribbon
        /// selection to a sensible neighbouring tab, and only then removes that view's tabs.
        /// Unknown ids only log a warning.
        /// </summary>
        private void Global_CloseViewControlEvent(string controlId)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Global_CloseViewControlEvent(...)", $"Removing control with ID: {controlId}");
            try
            {
                IViewControl ctrl = Global.GetCustomViewControl(controlId);
                if (ctrl != null)
                {
                    // The control type is captured before the view is removed, because choosing
                    // the fallback tab below depends on it.
                    Type controlType = ctrl.GetType();
                    Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Global_CloseViewControlEvent(...)",
                        "Setting content to null and removing control");
                    // pageContent is cleared before the view is dropped from Global, so the window
                    // no longer holds it as content.
                    pageContent.Content = null;
                    Global.RemoveCustomViewControl(controlId);

                    #region Removing tabs

                    Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Global_CloseViewControlEvent(...)", "Collecting tabs to remove");

                    // Matching tabs are collected first and removed last. This keeps
                    // appRibbon.Items indices stable while pos is in use and keeps the closing tab
                    // present while a neighbour is chosen.
                    List<RadRibbonTab> RemoveTabsList =
                        new List<RadRibbonTab>();
                    int pos = 0;
                    for (int i = 0; i < appRibbon.Items.Count; i++)
                    {
                        var item = appRibbon.Items[i] as RadRibbonTab;

                        if (item != null)
                        {
                            // Tabs are matched by the control id stored in Tag by
                            // Global_ShowCustomViewControlEvent. pos ends at the index of the last
                            // match and stays 0 if nothing matches.
                            if (item.Tag.ToString() == controlId)
                            {
                                RemoveTabsList.Add(item);
                                pos = i;
                            }
                        }
                    }

                    // selecting tab finding tab under current working tab
                    if (Global.CustomTabsCount() == 0)
                    {
                        // With no custom tabs left, selection returns to a fixed tab based on the
                        // closed view's type. Project views go back to "Projects", and the work
                        // view types go back to "MyWorks". Other types select nothing.
                        foreach (var item in appRibbon.Items)
                        {
                            var rt = (RadRibbonTab) item;

                            if (controlType == typeof (ProjectViewControl))
                            {
                                if ((rt.Tag as string) == "Projects") rt.IsSelected = true;
                            }
                            if (controlType == typeof (WorkViewControl) ||
                                     controlType == typeof (WorkTest) ||
                                     controlType == typeof (WorkMediasControl) ||
                                     controlType == typeof (WorkPresentationControl) ||
                                     controlType == typeof (WorkMultiVideo) ||
                                     controlType == typeof(WorkMiscFiles))
                            {
                                if ((rt.Tag as string) == "MyWorks") rt.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // Prefers the tab left of the closing one if that tab is a custom
                            // view, otherwise the tab on the right. For example, with items [Stat,
                            // MyWorks, Projects, A, B], closing A (pos 3) finds Projects on the
                            // left and selects B. Closing B (pos 4) selects A.
                            var rtb = appRibbon.Items[pos - 1] as RadRibbonTab;
                            if ((string) rtb.Tag != "Stat" &&
                                (string) rtb.Tag != "MyWorks" &&
                                (string) rtb.Tag != "Projects" &&
                                (string) rtb.Tag != "PMComments" &&
                                (string) rtb.Tag != "Settings" &&
                                (string) rtb.Tag != "Help")
                            {
                                rtb.IsSelected = true;
                            }
                            else
                            {
                                var rt = appRibbon.Items[pos + 1] as RadRibbonTab;
                                rt.IsSelected = true;
                            }
                        }
                        catch
                        {
                            // Reached when pos-1 or pos+1 falls outside Items, or a cast fails. It
                            // retries the type-based choice of a fixed tab.
                            try
                            {
                                foreach (var item in appRibbon.Items)
                                {
                                    var rt = (RadRibbonTab) item;

                                    if (controlType == typeof (ProjectViewControl))
                                    {
                                        if ((rt.Tag as string) == "Projects") rt.IsSelected = true;
                                    }
                                    if (controlType == typeof (WorkViewControl) ||
                                             controlType == typeof (WorkTest) ||
                                             controlType == typeof (WorkMediasControl) ||
                                             controlType == typeof (WorkPresentationControl) ||
                                             controlType == typeof (WorkMultiVideo) ||
                                             controlType == typeof(WorkMiscFiles))
                                    {
                                        if ((rt.Tag as string) == "MyWorks") rt.IsSelected = true;
                                    }
                                }
                            }
                            catch
                            {
                                // Final fallback if the type-based pass also throws: the last
                                // ribbon item is selected.
                                var rt = appRibbon.Items[appRibbon.Items.Count - 1] as RadRibbonTab;
                                rt.IsSelected = true;
                            }
                        }
                    }

                    Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Global_CloseViewControlEvent(...)", "Removing tabs");

                    // removing tabs
                    foreach (var tab in RemoveTabsList)
                    {
                        RadRibbonTab rt = tab;
                        appRibbon.Items.Remove(rt);
                    }
                    #endregion
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.MainWindow.Global_CloseViewControlEvent(...)",
                        "Control not found");
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.Global_CloseViewControlEvent(...)", "Error removing view", e);
            }
            // Written even after an error, because it sits outside the try.
            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Global_CloseViewControlEvent(...)", "Removing view comleted");
        }

        /// <summary>
        /// Makes the view with this id the page content and gives it its ribbon tab. An unknown id
        /// sets the content to null, clearing the page, and then logs a warning.
        /// </summary>
        private void Global_ShowCustomViewControlEvent(string controlId)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Global_ShowCustomViewControlEvent(...)", $"Openning view with ID {controlId}");
            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Global_ShowCustomViewControlEvent(...)", "Getting control");
                // Openning work
                IViewControl ctrl = Global.GetCustomViewControl(controlId);
                // setting new content
                Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Global_ShowCustomViewControlEvent(...)",
                    "Setting content to control");
                pageContent.Content = ctrl;
                if (ctrl != null)
                {
                    // creating Tab
                    if (ctrl.TabControl != null)
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Global_ShowCustomViewControlEvent(...)", "Adding tabs for control");
                        RadRibbonTab ct = ctrl.TabControl;
                        // Tag is set to the control id on every show.
                        // Global_CloseViewControlEvent, Global_SelectTabEvent and
                        // appRibbon_SelectionChanged use it to link the tab back to its view.
                        ct.Tag = controlId;

                        // A tab with no Parent is not yet in the ribbon, so it is added and
                        // selected. A view shown again keeps its existing tab, which is not
                        // reselected here.
                        if (ct.Parent == null)
                        {
                            appRibbon.Items.Add(ct);
                            ct.IsSelected = true;
                        }
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.MainWindow.Global_ShowCustomViewControlEvent(...)", "Control not found");
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.Global_ShowCustomViewControlEvent(...)", "Error openning custom view", e);
            }

        }

        /// <summary>
        /// Every ribbon item must be a RadRibbonTab, because the hard cast throws otherwise and
        /// nothing here catches it. If several tabs share the id, each is selected in turn and the
        /// last one ends up selected.
        /// </summary>
        private void Global_SelectTabEvent(string controlId)
        {
            foreach (var item in appRibbon.Items)
            {
                var rt = (RadRibbonTab)item;

                if ((rt.Tag as string) == controlId) rt.IsSelected = true;
            }
        }

        /// <summary>
        /// Maps the selected tab back to its view by passing the tab's Tag, a view id, to
        /// Global.ShowCustomControl. Tabs without a Tag only log.
        /// </summary>
        private void appRibbon_SelectionChanged(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.appRibbon_SelectionChanged(...)",
                "Ribbon selection changed");
            try
            {
                var ribView = sender as RadRibbonView;
                if (ribView != null)
                {
                    var ribTab = ribView.SelectedItem as RadRibbonTab;
                    if (ribTab != null)
                    {
                        if (ribTab.Tag != null)
                        {
                            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.appRibbon_SelectionChanged(...)",
                                $"Tab's tag is {ribTab.Tag}");
                            // The hard cast requires Tag to be a string. Any other type throws and
                            // is logged by the catch below.
                            Global.ShowCustomControl((string) ribTab.Tag);
                        }
                        else
                        {
                            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.appRibbon_SelectionChanged(...)",
                                "Tab's tag is null");
                        }
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.appRibbon_SelectionChanged(...)",
                            "Ribbon tab is null");
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.appRibbon_SelectionChanged(...)",
                        "Ribbon view is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.appRibbon_SelectionChanged(...)",
                    "Error occured selectin ribbon tab", ex);
            }
        }

        #region Ribbon events

        /// <summary>
        /// Event to edit selected work
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Edit_Work_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Edit_Work_Click(...)", "Edit work clicked");
            // Opening the selected work is left entirely to Global.
            Global.OpenWork();
        }

        #region Project ribbon events

        /// <summary>
        /// Event to create new project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void New_Project_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.New_Project_Click(...)", "New project clicked");

            try
            {
                // The new view is registered and shown, but not recorded with AddProjectToList, so
                // Edit_Project_Click cannot find it as an open project.
                ProjectViewControl pr = new ProjectViewControl(0, false);
                string controlId = Global.AddCustomViewControl(pr);
                Global.ShowCustomControl(controlId);
                Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.New_Project_Click(...)", "Creating new project done");
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.New_Project_Click(...)", "Error creating new project", ex);
            }
          
        }

        /// <summary>
        /// Event to edit project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Edit_Project_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.Edit_Project_Click(...)", "edit project clicked");
            try
            {
                // The owning view is found by walking up from the clicked button to its group and
                // then its tab, and reading the tab's Tag. This relies on the button sitting
                // directly in a RadRibbonGroup inside a tab tagged with a ProjectsViewControl's
                // id. Any other layout throws an InvalidCastException, which is caught and logged.
                string ControlId =
                    ((RadRibbonTab) ((RadRibbonGroup) ((RadRibbonButton) sender).Parent).Parent).Tag as string;
                ProjectsViewControl projectControl =
                    (ProjectsViewControl)
                        Global.GetCustomViewControl(ControlId);

                // If no project is selected and this returns null, the project.id access below
                // throws and is logged by the catch.
                ListProject project = projectControl.GetSelectedProject();

                // A project that is already open gets its tab selected instead of a second view.
                // If no control id is found for it, nothing happens.
                if (Global.IsProjectInList(project.id))
                {

                    string viewId = Global.GetProjectsControlId(project.id);
                    if (viewId != null)
                    {
                        Global.SelectTab(viewId);
                    }
                }
                else
                {
                    ProjectViewControl pr = new ProjectViewControl(project.id, false);
                    string controlId = Global.AddCustomViewControl(pr);

                    // Records the project-to-view mapping so the next edit of the same project
                    // reuses this view.
                    Global.AddProjectToList(controlId, project.id);

                    Global.ShowCustomControl(controlId);
                }
            }
             
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.Edit_Project_Click(...)",
                    "Error oprnning project for edit", ex);
            }
        }

        #endregion


        #region Statistics ribbon events

        /// <summary>
        /// Event to show stats
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowStatView_ButtonClick(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.ShowStatView_ButtonClick(...)", "Showing stats");
            try
            {

                Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.ShowStatView_ButtonClick(...)", "Getting ribbon button");

                // The view to show is named by the clicked button's Tag. A missing or blank Tag
                // only logs.
                RadRibbonButton rbtn = sender as RadRibbonButton;
                if (rbtn != null)
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.ShowStatView_ButtonClick(...)", "Getting tag");
                    string viewId = rbtn.Tag as string;
                    if (!string.IsNullOrWhiteSpace(viewId))
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.ShowStatView_ButtonClick(...)", string.Format("Calling global event to show view with id {0}", viewId));
                        Global.ShowCustomControl(viewId);
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.ShowStatView_ButtonClick(...)", "Tag is null or empty");
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.MainWindow.ShowStatView_ButtonClick(...)", "Button is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.ShowStatView_ButtonClick(...)",
                    "Error openning stat view", ex);
            }
        }
        #endregion



        #region My works ribbon events
        private void Renew_Work_Click(object sender, RoutedEventArgs e)
        {
            // The list refresh is left entirely to Global.
            Global.RefreshWorksList();
        }
        #endregion
        #region Settings ribbon events

        private void Settings_NewUser_Click(object sender, RoutedEventArgs e)
        {
            Global.SettingsAddNewUser();
        }

        private void Settings_EditUser_Click(object sender, RoutedEventArgs e)
        {
            Global.SettingsEditUser();
        }

        private void Settings_DelUser_Click(object sender, RoutedEventArgs e)
        {
            Global.SettingsDeleteUser();
        }

        #endregion

        #region Workflow event handlers

        private void PM_toAuthor_Click(object sender, RoutedEventArgs e)
        {
            // Each workflow handler passes its own enum value to Global. These values are the same
            // ones Global_ChangeMyWorksBtnStateEvent uses to enable the buttons.
            Global.WorkflowButtonClicked(MyWorksBtns.PM_toAuthor);
        }

        private void PM_toSE_Click(object sender, RoutedEventArgs e)
        {
            Global.WorkflowButtonClicked(MyWorksBtns.PM_toSE);
        }

        private void PM_toPublish_Click(object sender, RoutedEventArgs e)
        {
            Global.WorkflowButtonClicked(MyWorksBtns.PM_toPublish);
        }

        private void AU_toApprove_Click(object sender, RoutedEventArgs e)
        {
            Global.WorkflowButtonClicked(MyWorksBtns.AU_toApprove);
        }

        private void SE_toReturn_Click(object sender, RoutedEventArgs e)
        {
            Global.WorkflowButtonClicked(MyWorksBtns.SE_toReturn);
        }

        private void SE_toApprove_Click(object sender, RoutedEventArgs e)
        {
            Global.WorkflowButtonClicked(MyWorksBtns.SE_toApprove);
        }

        private void ED_toReturn_Click(object sender, RoutedEventArgs e)
        {
            Global.WorkflowButtonClicked(MyWorksBtns.ED_toReturn);
        }

        private void ED_toApprove_Click(object sender, RoutedEventArgs e)
        {
            Global.WorkflowButtonClicked(MyWorksBtns.ED_toApprove);
        }

        private void LE_toReturn_Click(object sender, RoutedEventArgs e)
        {
            Global.WorkflowButtonClicked(MyWorksBtns.LE_toReturn);
        }

        private void LE_toApprove_Click(object sender, RoutedEventArgs e)
        {
            Global.WorkflowButtonClicked(MyWorksBtns.LE_toApprove);
        }

        #endregion
        #endregion
        #endregion


        #region Background tasks

        /// <summary>
        /// The item is added and selected in the status combo before StartTask runs, so it is
        /// visible as soon as the task starts.
        /// </summary>
        private void Global_AddBackgroundTaskItemEvent(TaskItem taskItem)
        {
            statusCombo.Items.Add(taskItem);
            statusCombo.SelectedItem = taskItem;
            taskItem.StartTask();
        }

        #endregion

        #region WINDOW EVENT HANDLERS

        /// <summary>
        /// Also runs when DoLogOut calls Close. Errors after the prompt are only logged and do not
        /// cancel the close, because e.Cancel is set only for the Cancel answer.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {

            try
            {
                // The unsaved-work prompt runs before the temp folder is deleted. Choosing Cancel
                // keeps the window open and the temp files in place.
                if (Global.ContainsUnsavedWork())
                {
                    MessageBoxResult res =
                        System.Windows.MessageBox.Show("Yra neišsaugotų projektų arba darbų. Išsaugoti?", "Atsijungimas",
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk);
                    // Yes saves everything before the view list is cleared. No clears the views
                    // without saving.
                    if (res == MessageBoxResult.Yes)
                    {
                        Global.SaveAll();
                        Global.ClearViewsList();
                    }
                    else if (res == MessageBoxResult.No)
                    {
                        Global.ClearViewsList();
                    }
                    else
                    {
                        // Setting Cancel keeps the window open. The return also skips removing the
                        // unhandled-exception handler, which stays attached.
                        e.Cancel = true;
                        return;
                    }
                }

                // A missing folder makes GetFiles throw. The catch logs it, and closing continues
                // without clearing the last media paths.
                string path = Global.GetTmpFolder();
                DirectoryInfo dInfo = new DirectoryInfo(path);
                //remove readonly attribute to files that might be read-only
                foreach (FileInfo file in dInfo.GetFiles("*", SearchOption.AllDirectories))
                {
                    // Read-only files are cleared first because a recursive Directory.Delete fails
                    // on read-only files.
                    file.Attributes &= ~FileAttributes.ReadOnly;
                }

                //delete folder and contents
                Directory.Delete(path, true);
                // Resets the three remembered media paths, which pointed into the deleted folder.
                Global.LastMediaPath = Global.LastPreviewMediaPath = Global.LastPresMediaPath = string.Empty;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.Window_Closing()", "Fail on window close.", ex);
            }
            // A closed window no longer answers unhandled exceptions; the next window adds its own.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        }

        #endregion

        private void OpenDocForPMCommentBtn_Click(object sender, RoutedEventArgs e)
        {
            Global.OpenDocForPMComment();

        }

        private void RefreshPMCommentBtn_Click(object sender, RoutedEventArgs e)
        {
            Global.RefreshPMComment();

        }

        private void PMHelp_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHelp(HelpType.PM);
        }

        private void AUHelp_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHelp(HelpType.AU);
        }

        private void XPHelp_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHelp(HelpType.XP);
        }

        private void IGHelp_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHelp(HelpType.IG);
        }

        private void Copy_Project_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ControlId =
                    ((RadRibbonTab)((RadRibbonGroup)((RadRibbonButton)sender).Parent).Parent).Tag as string;
                ProjectsViewControl projectControl =
                    (ProjectsViewControl)
                        Global.GetCustomViewControl(ControlId);

                ListProject project = projectControl.GetSelectedProject();

               
                    // Passes true as the second argument. The open-project list is neither checked
                    // nor updated, so each click opens a separate new view.
                    ProjectViewControl pr = new ProjectViewControl(project.id, true);
                    string controlId = Global.AddCustomViewControl(pr);

                    Global.ShowCustomControl(controlId);
                
            }

            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.MainWindow.Edit_Project_Click(...)",
                    "Error oprnning project for edit", ex);
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Global.RefreshProjects();
        }

        private void RefreshStatButton_Click(object sender, RoutedEventArgs e)
        {
            Global.RefreshStatistics();
        }

        private void logOutBtn_Click(object sender, RoutedEventArgs e)
        {
            DoLogOut();
        }

        /// <summary>
        /// Uses the same three-way prompt as Window_Closing. Each Close call then runs
        /// Window_Closing, which checks unsaved work again and deletes the temp folder. Cancel
        /// returns without logging out.
        /// </summary>
        private void DoLogOut()
        {
            if (Global.ContainsUnsavedWork())
            {
                MessageBoxResult res =
                    System.Windows.MessageBox.Show("Yra neišsaugotų darbų. Išsaugoti?", "Atsijungimas",
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk);
                if (res == MessageBoxResult.Yes)
                {
                    Global.SaveAll();
                    Global.ClearViewsList();
                    // The Login window is created before this window closes and is shown after
                    // Close returns.
                    Login l = new Login();
                   ClearUserInfo();
                    Close();
                    l.Show();
                }
                else if (res == MessageBoxResult.No)
                {
                    Global.ClearViewsList();
                    Login l = new Login();
                    Close();
                    l.Show();
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Without unsaved work, the login window is shown before this window is closed.
                Global.ClearViewsList();
                Login l = new Login();
                l.Show();
                Close();
            }
        }

        /// <summary>
        /// Resets the static user data to zeros, empty strings and null access rights, so the next
        /// login starts from empty values.
        /// </summary>
        private void ClearUserInfo()
        {
            NsUserInfo.Id = 0;
            NsUserInfo.VcClientId = 0;
            NsUserInfo.VcUserId = 0;
            NsUserInfo.AccessRights = null;
            NsUserInfo.UserFullName = "";
            NsUserInfo.UserName = "";
            NsUserInfo.VcClient = "";
            NsUserInfo.VcClientCode = "";
        }
    }
}
