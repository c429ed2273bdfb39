/*
 * Holds the client's application-wide state and acts as a static event hub, so windows and view
 * controls can ask each other to refresh, show, close or save without holding references to one
 * another. Login runs on a new STA thread. A first database is searched for the client account and
 * its allowed server, and the chosen server settings are stored in ConnectionStringManager. A
 * version check and a login record follow, then the user and rights are read from the second
 * database and published through AuthResultEvent. The rights written to NsUserInfo decide which
 * main views InitMainViewControls builds, and ClearViewsList resets the shared view list, both tab
 * maps and every event subscription.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using SYVORA;
using BrireVia.MainViewControls;
using TelvoNex.Helpers.Base;
using TelvoNex.SystemInfo;
using System.IO;
using TelvoNex;
using System.Reflection;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using SOLVALIN.ConnectionString;
using NSVCDAL;
using User = SYVORA.User;
using System.Diagnostics;
using BrireVia.Forms;
using Environment = System.Environment;
using BrireVia.Controls;
using SOLVALIN.WorkTest;

namespace BrireVia
{
    /// <summary>
    /// Every member is static, so all state lives for the whole process until ClearViewsList
    /// replaces it.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Path of the remembered-user-names file, in the executing assembly's folder;
        /// SaveLastUserName keeps it ordered with the most recent login first.
        /// </summary>
        public static string UsernamesFilePath = string.Format("{0}\\lu.dat", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
        /// <summary>
        /// Read by InitMainViewControls, where true is enough on its own to add the MyWorks view
        /// even without author or PM rights.
        /// </summary>
        public static bool IsOffline = false;

        #region Variables

        /// <summary>
        /// Backing field for IsMediaDownloadUploadWorking; nothing in this class reads or writes it
        /// except that property.
        /// </summary>
        private static bool _isMediaDownloadUploadWorking = false;

        /// <summary>
        /// All main and custom view controls, found by ControlId: fixed ids come from
        /// InitMainViewControls and GUID strings from AddCustomViewControl, and ContainsUnsavedWork
        /// scans the whole list.
        /// </summary>
        private static List<IViewControl> _viewControls = new List<IViewControl>(); 

        /// <summary>
        /// These three start empty and are only stored and returned by their properties further
        /// down.
        /// </summary>
        private static string _lastMediaPath = string.Empty;
        private static string _lastPreviewMediaPath = string.Empty;
        private static string _lastPresMediaPath = string.Empty;

        /// <summary>
        /// Set to true by LogUserLogin when CheckForNewVersion has shown the new-version form;
        /// nothing in this class sets it back to false.
        /// </summary>
        public static bool NewVersionDownloadRequired = false;
        #endregion

        public static class UserProfile
        {
            /// <summary>
            /// Reads NsUserInfo.Id each time, so it reflects the last login that AuthorizeThread
            /// completed.
            /// </summary>
            public static int user_id
            {
                get { return NsUserInfo.Id; }
            }
        }

        #region Events

        /// <summary>
        /// Each public method further down raises one of these events and does nothing when nobody
        /// subscribes; the methods with a try block log a handler's exception, while the rest let
        /// it reach the caller.
        /// </summary>
        public static event ShowCustomViewControlHandler ShowCustomViewControlEvent;
        public static event CloseViewControlHandler CloseViewControlEvent;

        public static event RefreshProjectsHandler RefreshProjectsEvent;
        public static event RefreshStatsHandler RefreshStatisticsEvent;
        public static event RefreshPartsHandler RefreshPartsEvent;
        public static event RefreshAllHandler RefreshAllEvent;
        public static event RefreshProjectBindingsHandler RefreshProjectBindingsEvent;
        public static event AuthResultHandler AuthResultEvent;
        public static event RefreshUsersSettingsHandler RefreshUsersSettingsEvent;
        public static event RefreshWorksListHandler RefreshWorksListEvent;
        public static event ChangeMyWorksBtnGroupStateHandler ChangeMyWorksBtnGroupStateEvent;
        public static event ChangeMyWorksBtnStateHandler ChangeMyWorksBtnStateEvent;
        public static event RefreshUsersRolesHandler RefreshUsersRolesEvent;
        public static event SettingsAddNewUserHandler SettingsAddNewUserEvent;
        public static event SettingsEditUserHandler SettingsEditUserEvent;
        public static event SettingsDeleteUserHandler SettingsDeleteUserEvent;
        public static event SettingsUsersBtnGroupStateHandler SettingsUsersBtnGroupStateEvent;
        public static event SettingsUsersAddBtnStateHandler SettingsUsersAddBtnStateEvent;
        public static event SettingsUsersEditBtnStateHandler SettingsUsersEditBtnStateEvent;
        public static event SettingsUsersDeleteBtnStateHandler SettingsUsersDeleteBtnStateEvent;
        public static event WorkflowButtonClickedHandler WorkflowButtonClickedEvent;
        public static event OpenWorkHandler OpenWorkEvent;
        public static event AddBackgroundTaskItemHandler AddBackgroundTaskItemEvent;
        public static event SelectTabHandler SelectTabEvent;
        public static event ProjectRefreshLearningImpsHandler ProjectRefreshLearningImpsEvent;
        public static event OpenDocForPMCommentHandler OpenDocForPMCommentEvent;
        public static event RefreshPMCommentsHandler RefreshPMCommentEvent;
        public static event ShowHelpHandler ShowHelpEvent;
        public static event RenameMyWorkButtonHandler RenameMyWorkButtonEvent;
        public static event RefreshMainCaptionHandler RefreshMainCaptionEvent;
        public static event SaveAllUnsavedHandler SaveAllUnsavedEvent;

        #endregion

        #region Methods

        /// <summary>
        /// Like the other one-line raisers below, this runs the handlers synchronously on the
        /// caller's thread, in subscription order.
        /// </summary>
        public static void RefreshMainCaption()
        {
            if (RefreshMainCaptionEvent != null)
                RefreshMainCaptionEvent();
        }

        public static void RenameMyWorkButton(MyWorksBtns button, string caption)
        {
            if (RenameMyWorkButtonEvent != null)
                RenameMyWorkButtonEvent(button, caption);
        }

        public static void ShowHelp(HelpType type)
        {
            if (ShowHelpEvent != null)
                ShowHelpEvent(type);
        }

        public static void ProjectRefreshLearningImps()
        {
            if (ProjectRefreshLearningImpsEvent != null)
            {
                ProjectRefreshLearningImpsEvent();
            }
        }

        public static void OpenDocForPMComment()
        {
            if (OpenDocForPMCommentEvent != null)
                OpenDocForPMCommentEvent();
        }

        public static void RefreshPMComment()
        {
            if (RefreshPMCommentEvent != null)
                RefreshPMCommentEvent();
        }

        /// <summary>
        /// Plain stored flag with no side effects; whoever starts or ends media transfers has to
        /// set it.
        /// </summary>
        public static bool IsMediaDownloadUploadWorking
        {
            get
            {
                return _isMediaDownloadUploadWorking;
            }

            set
            {
                _isMediaDownloadUploadWorking = value;
            }
        }

        /// <summary>
        /// Directory of the executing assembly; the preview paths and the tmp folder below are all
        /// built under it with a backslash separator.
        /// </summary>
        public static string GetMainFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Only builds the path; it does not check whether the HTML file exists.
        /// </summary>
        public static string GetDocumentPreviewHtmlPath()
        {
            string mainFolder = GetMainFolder();
            return string.Format("{0}\\{1}", mainFolder, @"DocumentPreview\DocumentPreview.html");
        }

        public static string GetMultiVideoPreviewHtmlPath()
        {
            string mainFolder = GetMainFolder();
            return string.Format("{0}\\{1}", mainFolder, @"DocumentPreview\MultiVideoPreview.html");
        }

        /// <summary>
        /// Creates "&lt;main folder&gt;\tmp" on first use, so callers can write into the returned
        /// path straight away.
        /// </summary>
        public static string GetTmpFolder()
        {
            string mainFolder = GetMainFolder();
            string tmpFolder = string.Format("{0}\\{1}", mainFolder, @"tmp");

            if (!Directory.Exists(tmpFolder))
                Directory.CreateDirectory(tmpFolder);

            return tmpFolder;
        }

        /// <summary>
        /// Each call makes a new GUID-named folder, for example "&lt;main
        /// folder&gt;\tmp\&lt;guid&gt;", so two callers never share one; this class never deletes
        /// these folders.
        /// </summary>
        public static string GetSubTmpFolder()
        {
            string tmpFolder = GetTmpFolder();
            string subTmpFolder = string.Format("{0}\\{1}", tmpFolder, Guid.NewGuid());

            if (!Directory.Exists(subTmpFolder))
                Directory.CreateDirectory(subTmpFolder);

            return subTmpFolder;
        }

        public static string LastMediaPath
        {
            get { return _lastMediaPath; }
            set { _lastMediaPath = value; }
        }

        public static string LastPreviewMediaPath
        {
            get { return _lastPreviewMediaPath; }
            set { _lastPreviewMediaPath = value; }
        }

        public static string LastPresMediaPath
        {
            get { return _lastPresMediaPath; }
            set { _lastPresMediaPath = value; }
        }
        
        /// <summary>
        /// issamina visus main tabu view control'ius
        /// </summary>
        public static void InitMainViewControls()
        {
            // Must run after a login has filled NsUserInfo.AccessRights, because IsUserAuthor,
            // IsUserPm and IsUserAdmin read it to choose which views to add.
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.InitMainViewControls()",
                "Initializing main view controls");

            try
            {
                Log.WriteLog(LogLevel.Debug, "BrireVia.Global.InitMainViewControls()",
                    "Creating main view controls");

                // The three statistics views, Help and User are added for every user. The
                // ControlId strings set here are the keys that GetCustomViewControl and the show
                // and close events use to find them.
                var statWorksViewControl = new StatWorksViewControl
                {
                    ControlId = "StatWorks"
                };

                var statProjectsViewControl = new StatProjectsViewControl
                {
                    ControlId = "StatProjects"
                };

                var allSumStat = new TotalStat
                {
                    ControlId = "Stat"
                };

                _viewControls.Add(statWorksViewControl);
                _viewControls.Add(statProjectsViewControl);
                _viewControls.Add(allSumStat);

                var helpViewControl = new HelpViewControl
                {
                    ControlId = "Help"
                };
                _viewControls.Add(helpViewControl);

                var userViewControl = new UserViewControl
                {
                    ControlId = "User"
                };
                _viewControls.Add(userViewControl);

                // MyWorks is added for authors and PMs, and also in offline mode. For example, a
                // user whose only right title contains the PM phrase gets MyWorks, Projects and
                // PMComments, but not Settings.
                if (IsUserAuthor || IsUserPm || IsOffline)
                {
                    var myWorksViewControl = new MyWorksViewControl
                    {
                        ControlId = "MyWorks"
                    };
                    _viewControls.Add(myWorksViewControl);
                }

                if (IsUserPm)
                {
                    var projectsViewControl = new ProjectsViewControl
                    {
                        ControlId = "Projects"
                    };
                    _viewControls.Add(projectsViewControl);

                    var pmCommentsView = new CommentsForPm
                    {
                        ControlId = "PMComments"
                    };
                    _viewControls.Add(pmCommentsView);
                }

                if (IsUserAdmin)
                {
                    var settingsViewControl = new SettingsViewControl
                    {
                        ControlId = "Settings"
                    };
                    _viewControls.Add(settingsViewControl);
                }

                Log.WriteLog(LogLevel.Debug, "BrireVia.Global.InitMainViewControls()",
                    "Main view control created");
            }
            catch (Exception ex)
            {
                // An exception stops creation part way: views already added stay in _viewControls,
                // the rest are missing for the session, and only this log entry records it.
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.InitMainViewControls()",
                    "Error creating main view controls", ex);
            }
        }

        /// <summary>
        /// prideda custom view control prie visu view controlu saraso
        /// </summary>
        /// <param name="viewControl">ivesti view control</param>
        public static string AddCustomViewControl(IViewControl viewControl)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.AddCustomViewControl(...)",
                "Adding new custom view control");

            string controlId = string.Empty;

            try
            {
                // The caller's ControlId is overwritten with a fresh GUID string and returned. The
                // caller needs it later for ShowCustomControl, CloseViewControl,
                // GetCustomViewControl or RemoveCustomViewControl. Adding the same control twice
                // puts it in the list twice.
                controlId = Guid.NewGuid().ToString();

                viewControl.ControlId = controlId;

                _viewControls.Add(viewControl);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.AddCustomViewControl(...)",
                "Failed to add new custom view control", ex);
            }

            return controlId;
        }

        /// <summary>
        /// panaikinti custom view control atitinkanti nurodyta id
        /// </summary>
        /// <param name="controlId">ivesti control id</param>
        public static int RemoveCustomViewControl(string controlId)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.RemoveCustomViewControl(...)",
                "Removing custom view control with ID " + controlId);

            // Number of entries removed. It is 0 when no control has the id or when removal
            // throws; otherwise every entry with that id goes, so a control added twice gives 2.
            // Fixed ids such as "Help" can be removed the same way.
            int result = 0;

            try
            {
                result = _viewControls.RemoveAll(t => t.ControlId == controlId);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.RemoveCustomViewControl(...)",
                "Failed to remove custom view control", ex);
            }

            return result;
        }

        /// <summary>
        /// grazina kontrolini pagal nurodyta id
        /// </summary>
        /// <param name="controlId">ivesti kontrolio id</param>
        public static IViewControl GetCustomViewControl(string controlId)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.GetCustomViewControl(...)",
                "Getting control with ID " + controlId);

            // The first match wins. Null is returned, with a warning logged, when no control has
            // the id, so callers have to check for null.
            var result = _viewControls.FirstOrDefault(t => t.ControlId == controlId);

            if (result == null)
                Log.WriteLog(LogLevel.Warning, "BrireVia.Global.GetCustomViewControl(...)",
                "Control with ID " + controlId + " not found");

            return result;
        }

        /// <summary>
        /// kelia eventa, kad kazkas norejo parodyt custom control
        /// </summary>
        /// <param name="controlId">ivesti custom control id</param>
        public static void ShowCustomControl(string controlId)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.ShowCustomControl(...)",
                "Rising event ShowCustomViewControlEvent, control ID " + controlId);

            try
            {
                // A handler that throws stops the handlers subscribed after it; the exception is
                // logged here instead of reaching the caller.
                if (ShowCustomViewControlEvent != null)
                    ShowCustomViewControlEvent(controlId);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.ShowCustomControl(...)",
                    "Failed to rise event ShowCustomViewControlEvent", ex);
            }
        }

        /// <summary>
        /// paslepia nurodyta custom view control
        /// </summary>
        /// <param name="controlId">ivesti View Control Id</param>
        public static void CloseViewControl(string controlId)
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.ShowCustomControl(...)",
                "Rising event CloseViewControlEvent, control ID " + controlId);

            try
            {
                // Raising the event does not take the control out of _viewControls; that needs a
                // separate RemoveCustomViewControl call.
                if (CloseViewControlEvent != null)
                    CloseViewControlEvent(controlId);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.ShowCustomControl(...)",
                    "Failed to rise event CloseViewControlEvent", ex);
            }
        }

        /// <summary>
        /// refreshina projektu pagrindiniame lange
        /// </summary>
        public static void RefreshProjects()
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.RefreshProjects()",
                    "Rising event RefreshProjectsEvent");

            try
            {
                if (RefreshProjectsEvent != null)
                    RefreshProjectsEvent();
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.RefreshProjects()",
                    "Failed to rise event RefreshProjectsEvent", ex);
            }
        }

        /// <summary>
        /// refreshina statistika pagrindiniame lange
        /// </summary>
        public static void RefreshStatistics()
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.RefreshStatistics()",
                    "Rising event RefreshStatisticsEvent");

            try
            {
                if (RefreshStatisticsEvent != null)
                    RefreshStatisticsEvent();
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.Statistics()",
                    "Failed to rise event RefreshStatisticsEvent", ex);
            }
        }

        /// <summary>
        /// refreshina visas dalis
        /// </summary>
        public static void RefreshParts()
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.RefreshPerts()",
                    "Rising event RefreshPartsEvent");

            try
            {
                if (RefreshPartsEvent != null)
                    RefreshPartsEvent();
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.RefreshPerts()",
                    "Failed t rise event RefreshPartsEvent", ex);
            }
        }
        
        /// <summary>
        /// refreshina viska pagrindiniame lange
        /// </summary>
        public static void RefreshAll()
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.Global.RefreshAll()",
                    "Rising event RefreshAllEvent");

            try
            {
                // Only RefreshAllEvent is raised here; RefreshProjects, RefreshStatistics and
                // RefreshParts are not called, so their subscribers do not run.
                if (RefreshAllEvent != null)
                    RefreshAllEvent();
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.RefreshAll()",
                    "Failed to rise event RefreshAllEvent", ex);
            }
        }

        public static void RefreshUsersSettings()
        {
            if (RefreshUsersSettingsEvent != null)
                RefreshUsersSettingsEvent();
        }

        public static void WorkOffline()
        {
            // Reports success through the same AuthResultEvent as a real login but skips both
            // databases, so NsUserInfo keeps whatever it held before. The event fires on a new STA
            // thread, not on the caller's.
            ThreadStart tStart = () =>
            {
                WorkOfflineThread();
            };

            Thread t = new Thread(tStart);
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        private static void WorkOfflineThread()
        {
            if (AuthResultEvent != null)
                AuthResultEvent(true);
        }

        public static void Authorize(string userName, string password, Login window)
        {
            // Each attempt runs on a new foreground STA thread, which the WPF form that
            // CheckForNewVersion may show requires. AuthResultEvent therefore fires on this worker
            // thread, and subscribers that touch UI have to marshal to their own dispatcher.
            ThreadStart tStart = () =>
            {
                AuthorizeThread(userName, password, window);
            };

            Thread t = new Thread(tStart);
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        private static void AuthorizeThread(string userName, string password, Login window)
        {
            // Three-state result for AuthResultEvent. True means both databases accepted the
            // credentials. False means the client account, a usable server or the user record is
            // missing. Null means the client, its user or the server is blocked, or a step threw.
            bool? success = null;
            try
            {
                // The client lookup comes first because it stores the server settings in
                // ConnectionStringManager; the SmartDbContext below is opened only after that
                // lookup returned true.
                success = GetConnectionSettings(userName, password, window);

                if (success == true)
                {
                    using (var db = new SmartDbContext(false))
                    {
                        // The same name and password are matched again in this database, skipping
                        // deleted users. The first match supplies the id, names and rights that
                        // UserProfile and the role checks read.
                        User user =
                        db.Users.FirstOrDefault(
                            t => t.User_Name == userName && t.User_Pass == password && t.IsDeleted == false);

                        if (user != null)
                        {
                            NsUserInfo.Id = user.ID;
                            NsUserInfo.UserName = user.User_Name;
                            NsUserInfo.UserFullName = user.Full_name;
                            NsUserInfo.AccessRights = user.AccessRights.ToList();

                            // The name is remembered only after a full login, so failed attempts
                            // never reach the user-names file.
                            SaveLastUserName(NsUserInfo.UserName);

                            success = true;
                        }
                        else
                            success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception reports null rather than false, including one from the version
                // check or the login record. Null therefore covers errors as well as blocked
                // accounts.
                success = null;
                Log.WriteLog(LogLevel.Error, "BrireVia.Global.AuthorizeThread()",
                            "Failed to connect to DB", ex);
            }

            // Raised on every path, success or not, after all NsUserInfo changes are done.
            if (AuthResultEvent != null)
                AuthResultEvent(success);
        }

        private static bool? GetConnectionSettings(string userName, string password, Login window)
        {
            bool? result;
            using (var db = new VcDbContext(false))
            {
                var client =
                db.ClientUsers.FirstOrDefault(
                    p => p.User.Username == userName && p.User.Password == password);

                if (client != null)
                {
                    // The client fields are stored before the AllowConnection and IsDeleted
                    // checks, so they stay set even when the method then returns null.
                    NsUserInfo.VcUserId = client.UserId;
                    NsUserInfo.VcClientId = client.ClientId;
                    NsUserInfo.VcClient = client.Client.FullName;
                    NsUserInfo.VcClientCode = client.Client.ShortName;

                    if (client.AllowConnection == false)
                    {
                        result = null;
                        return result;
                    }

                    if (client.User.IsDeleted == true)
                    {
                        result = null;
                        return result;
                    }

                    var conn = db.ClientServers.Where(p => p.ClientId == client.ClientId);
                    ClientServer opt = null;

                    foreach (var c in conn)
                    {
                        if (c.IsInternal == true)
                        {
                            IPAddress ip;
                            if (IPAddress.TryParse(c.ServerName, out ip) && IpHelper.IsLanIp(ip))
                            {
                                opt = c;
                                break;
                            }
                        }
                    }

                    if (opt == null)
                    {
                        opt = conn.FirstOrDefault(p => p.IsInternal == false);
                    }

                    // No server of either kind gives false, the same result as unknown
                    // credentials; a server that is found but blocked gives null.
                    if (opt == null)
                    {
                        result = false;
                        return result;
                    }

                    if (opt.AllowConnection == false)
                    {
                        result = null;
                        return result;
                    }

                    // These are process-wide static settings; each later login overwrites them.
                    ConnectionStringManager.Server = opt.ServerName;
                    ConnectionStringManager.Port = opt.Port;
                    ConnectionStringManager.Database = opt.DatabaseName;
                    ConnectionStringManager.IntegratedSecurity = opt.IsIntegratedSecurity;
                    ConnectionStringManager.User = opt.Username;
                    ConnectionStringManager.Password = opt.Password;

                    // Runs the version check and writes the login row; if either throws,
                    // AuthorizeThread's catch turns the whole login into null.
                    LogUserLogin(db, client, opt, window);

                    result = true;
                }
                else
                    result = false;
            }

            return result;
        }

        private static void LogUserLogin(VcDbContext db, ClientUser client, ClientServer conn, Login window)
        {
            // The version check runs before the record is built because its result fills
            // RequestNewVersion. Any UserVersionRequest it adds is saved by the SaveChanges below
            // together with the login row.
            bool newVersionRequest = CheckForNewVersion(db, client, conn, window);

            // The program version recorded here is the executing assembly's, the same value
            // CheckForNewVersion compares with the database row.
            UserLogin log = new UserLogin
            {
                DateAndTime = DateTime.Now,
                ClienServertId = conn.Id,
                UserId = client.UserId,
                OsVersion = OsVersionInfo.GetString(),
                DotNetVersion = Environment.Version.ToString(),
                ProgramVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                RequestNewVersion = newVersionRequest
            };

            db.UserLogins.Add(log);
            db.SaveChanges();

            //if true then need to close app and install new version
            if (newVersionRequest)
                NewVersionDownloadRequired = true;
        }

        private static void SaveLastUserName(string username)
        {
            try
            {
                // The file is created empty first so that ReadAllLines works on the very first
                // login.
                if (!File.Exists(UsernamesFilePath))
                {
                    FileStream fs = File.Create(UsernamesFilePath);
                    fs.Close();
                }

                // The file is rewritten with this name first, then every old line whose lower-case
                // form differs is appended. For example, a file holding "bob" and "Anna" with
                // login "anna" becomes "anna", "bob". Errors are only logged, and the login still
                // succeeds.
                string[] users = File.ReadAllLines(UsernamesFilePath);

                File.WriteAllText(UsernamesFilePath, username + Environment.NewLine);

                foreach (string us in users)
                {
                    if (us.ToLower() != username.ToLower())
                        File.AppendAllText(UsernamesFilePath, us + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "Global.SaveLastUserName()", string.Format("{0}", ex.Message));
            }
        }

        private static bool CheckForNewVersion(VcDbContext db, ClientUser client, ClientServer conn, Login window)
        {
            // True picks the newest full package, false the newest non-full one.
            var isFullRequired = IsFullVersionRequired();

            // Rows are ordered by Id, not by VersionNr, so the highest-Id row whose IsFull matches
            // is the one compared.
            var version = db.ProgramVersions.OrderByDescending(p => p.Id).Select(
                p => new
                {
                    p.Id,
                    p.VersionNr,
                    p.IsFull,
                    p.FileName,
                    p.ChangeLog
                }).FirstOrDefault(p => p.IsFull == isFullRequired);

            // With no matching row, an error box is shown from this worker thread and the login
            // window is closed on its own thread through its Dispatcher. False is returned, so the
            // login itself carries on.
            if (version == null)
            {
                MessageBox.Show("Įvyko klaida bandant susisiekti su duomenų baze.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                window.Dispatcher.Invoke(new Action(window.Close));
                return false;
            }

            // The Version constructor throws on text that is not a valid version number, which
            // ends the login through the outer catch.
            var newVer = new Version(version.VersionNr);

            //jei dabartinis versija lygi arba aukstesne
            //ir reikalinga full versija, pasiusk i newversion forma
            //tam, kad useris galetu isitikint, kad tikrai reikia atsnaujinti
            if (Assembly.GetExecutingAssembly().GetName().Version >= newVer && isFullRequired == false)
                return false;

            ProgramVersion prog = new ProgramVersion
            {
                Id = version.Id,
                VersionNr = version.VersionNr,
                FileName = version.FileName
            };

            // This only adds the request to the context; it is written by the SaveChanges in
            // LogUserLogin.
            LogVersionRequest(db, client, prog);

            // ShowDialog blocks this worker thread until the form closes, which delays
            // AuthResultEvent until then.
            NewVersionAvailableForm newVersionNotification = new NewVersionAvailableForm(window, prog) { ShowActivated = true };
            newVersionNotification.ShowDialog();
            return true;
        }

        private static bool IsFullVersionRequired()
        {
            // Compares the running CLR version with a fixed threshold; any lower runtime version
            // means a full package is required.
            return Environment.Version < new Version("4.0.30319.34014");
        }

        private static void LogVersionRequest(VcDbContext db, ClientUser client, ProgramVersion ver)
        {
            UserVersionRequest verReq = new UserVersionRequest
            {
                DateAndTime = DateTime.Now,
                UserId = client.UserId,
                OldVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                ProgramVersionId = ver.Id
            };

            // No SaveChanges here; the row reaches the database only when the caller saves the
            // same context.
            db.UserVersionRequests.Add(verReq);
        }

        public static bool IsUserAdmin
        {
            get
            {
                // Role checks are case-sensitive substring matches on Title, so any title
                // containing the phrase counts; an empty AccessRights list makes all three checks
                // false.
                if (NsUserInfo.AccessRights.Any(t => t.Title.Contains("Administratorius")))
                    return true;
                return false;
            }
        }

        public static bool IsUserPm
        {
            get
            {
                if (NsUserInfo.AccessRights.Any(t => t.Title.Contains("Projektų vadovas")))
                    return true;
                return false;
            }
        }

        public static bool IsUserAuthor
        {
            get
            {
                if (NsUserInfo.AccessRights.Any(t => t.Title.Contains("Autorius")))
                    return true;
                return false;
            }
        }

        public static void RefreshProjectBindings()
        {
            if (RefreshProjectBindingsEvent != null)
                RefreshProjectBindingsEvent();
        }

        /// <summary>
        /// refreshina my works tasku lista
        /// </summary>
        public static void RefreshWorksList()
        {
            if (RefreshWorksListEvent != null)
                RefreshWorksListEvent();
        }

        public static void ChangeMyWorksBtnGroupState(MyWorksBtnsGroups group, bool state)
        {
            if (ChangeMyWorksBtnGroupStateEvent != null)
                ChangeMyWorksBtnGroupStateEvent(group, state);
        }

        public static void ChangeMyWorksBtnState(MyWorksBtns btn, bool state)
        {
            if (ChangeMyWorksBtnStateEvent != null)
                ChangeMyWorksBtnStateEvent(btn, state);
        }

        public static void RefreshUsersRoles()
        {
            if (RefreshUsersRolesEvent != null)
                RefreshUsersRolesEvent();
        }

        public static void SettingsAddNewUser()
        {
            if (SettingsAddNewUserEvent != null)
                SettingsAddNewUserEvent();
        }

        public static void SettingsEditUser()
        {
            if (SettingsEditUserEvent != null)
                SettingsEditUserEvent();
        }

        public static void SettingsDeleteUser()
        {
            if (SettingsDeleteUserEvent != null)
                SettingsDeleteUserEvent();
        }

        public static void SettingsUsersBtnGroupState(bool state)
        {
            if (SettingsUsersBtnGroupStateEvent != null)
                SettingsUsersBtnGroupStateEvent(state);
        }

        public static void SettingsUsersAddBtnState(bool state)
        {
            if (SettingsUsersAddBtnStateEvent != null)
                SettingsUsersAddBtnStateEvent(state);
        }

        public static void SettingsUsersEditBtnState(bool state)
        {
            if (SettingsUsersEditBtnStateEvent != null)
                SettingsUsersEditBtnStateEvent(state);
        }

        public static void SettingsUsersDeleteBtnState(bool state)
        {
            if (SettingsUsersDeleteBtnStateEvent != null)
                SettingsUsersDeleteBtnStateEvent(state);
        }

        public static void WorkflowButtonClicked(MyWorksBtns button)
        {
            if (WorkflowButtonClickedEvent != null)
                WorkflowButtonClickedEvent(button);
        }

        public static void OpenWork()
        {
            if (OpenWorkEvent != null)
                OpenWorkEvent();
        }

        /// <summary>
        /// Handler exceptions are not caught here and reach the caller.
        /// </summary>
        public static void AddBackgroundTaskItem(TaskItem taskItem)
        {
            if (AddBackgroundTaskItemEvent != null)
                AddBackgroundTaskItemEvent(taskItem);
        }

        public static Dictionary<CLRTestQuestionTypeEnum, string> GetTestQuestionTypes()
        {
            // A new dictionary is built on each call, so a caller may change its copy freely; it
            // holds one label for each of the four question types listed.
            var types = new Dictionary<CLRTestQuestionTypeEnum, string>
            {
                {CLRTestQuestionTypeEnum.FreeTextAnswer, "Laisvo teksto atsakymas"},
                {CLRTestQuestionTypeEnum.SingleAnswer, "Pasirenkamas atsakymas (vienas teisingas)"},
                {CLRTestQuestionTypeEnum.MultipleAnswers, "Pasirenkamas atsakymas (keli teisingi)"},
                {CLRTestQuestionTypeEnum.OrderedAnswer, "Sudėjimas pagal eiliškumą"}
            };

            return types;
        }

        #region Projektai LMS

        /// <summary>
        /// Maps a tab's control id to the project id it shows; together with _docsList it keeps one
        /// open tab per project or document.
        /// </summary>
        private static Dictionary<string, int> _projectsList = new Dictionary<string, int>();

        public static void AddProjectToList(string controlId, int projectId)
        {
            // An entry is added only when neither the control id nor the project id is present
            // yet. Add("a", 5) followed by Add("b", 5) leaves only "a" → 5, and a second project
            // under "a" is ignored.
            if (!_projectsList.ContainsKey(controlId))
            {
                if (!_projectsList.ContainsValue(projectId))
                {
                    _projectsList.Add(controlId, projectId);
                }
            }
        }

        public static void RemoveProjectFromList(string controlId)
        {
            if (_projectsList.ContainsKey(controlId))
            {
                _projectsList.Remove(controlId);
            }
        }

        public static bool IsProjectInList(int projectId)
        {
            return _projectsList.ContainsValue(projectId);
        }

        public static string GetProjectsControlId(int projectId)
        {
            string result = null;

            if (_projectsList.ContainsValue(projectId))
            {
                // Scans linearly for the key holding this value; the add rule above allows at most
                // one such key, and null is returned when the project has no tab.
                result = _projectsList.Where(p => p.Value == projectId).Select(p => p.Key).FirstOrDefault();

                return result;
            }

            return result;
        }

        public static void SelectTab(string controlId)
        {
            // Passes the id through unchecked; it need not be in either tab map or in
            // _viewControls.
            if (SelectTabEvent != null)
                SelectTabEvent(controlId);
        }

        public static int CustomTabsCount()
        {
            // Counts open project tabs plus open document tabs; the fixed main views are not
            // included.
            return _projectsList.Count() + _docsList.Count();
        }

        #endregion

        #region Projektu daliai

        /// <summary>
        /// Follows the same rules as _projectsList, but holds document ids.
        /// </summary>
        private static Dictionary<string, int> _docsList = new Dictionary<string, int>();

        public static void AddDocToList(string controlId, int docId)
        {
            // A document already shown under another control id is not added again, so
            // GetDocControlId keeps returning the first tab's id.
            if (!_docsList.ContainsKey(controlId))
                if (!_docsList.ContainsValue(docId))
                    _docsList.Add(controlId, docId);
        }

        public static void RemoveDocFromList(string controlId)
        {
            if (_docsList.ContainsKey(controlId))
                _docsList.Remove(controlId);
        }

        public static bool IsDocInList(int docId)
        {
            return _docsList.ContainsValue(docId);
        }

        public static string GetDocControlId(int docId)
        {
            string result = null;

            if (_docsList.ContainsValue(docId))
            {
                result = _docsList.Where(p => p.Value == docId).Select(p => p.Key).FirstOrDefault();
                return result;
            }

            return result;
        }

        #endregion

        public static bool ContainsUnsavedWork()
        {
            // True if any registered view reports unsaved changes; false for an empty list, for
            // example right after ClearViewsList.
            var result = _viewControls.Any(t => t.NeedToSave);
            return result;
        }

        public static void SaveAll()
        {
            // Only raises the event; whether each view then clears NeedToSave is up to its
            // handler, so ContainsUnsavedWork can still return true afterwards.
            if (SaveAllUnsavedEvent != null)
                SaveAllUnsavedEvent();
        }

        public static void ClearViewsList()
        {
            // New empty collections replace the old ones, so ids handed out by
            // AddCustomViewControl and the tab maps no longer resolve.
            _viewControls = new List<IViewControl>();
            _docsList = new Dictionary<string, int>();
            _projectsList = new Dictionary<string, int>();
            // The dropped views and the closing window drop their handlers of Global's events with
            // them; the next window and its views subscribe anew, as does a login window made after.
            foreach (var ev in typeof(Global).GetEvents())
                typeof(Global).GetField(ev.Name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        #endregion
    }
}
