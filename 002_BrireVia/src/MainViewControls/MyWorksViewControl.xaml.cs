/*
 * Lists the current user's works in up to four grids and opens a chosen work in an editor tab
 * picked by its TypeId. UpdateData fills the grids from the server views, or offline from the
 * local Works table. It runs on the first Loaded event and again on Global's refresh events. Grid
 * selection and the visible tab decide which workflow ribbon buttons are enabled and whether an
 * open is read-only. Opening a text document, or a test for editing, takes the part's server lock
 * when it is free, copies the work into the local database and into files beside the executable,
 * and records a workflow history row; a text open that cannot be shown undoes its copy and
 * releases the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelvoNex;
using TelvoNex.SystemInfo;
using SYVORA;
using BrireVia.Forms;
using TELNOTIA;
using System.IO;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml.Serialization;

using SOLVALIN;
using SOLVALIN.Workflow;
using TelvoNex.Helpers.Base;
using SOLVALIN.xDocControl;
using BrireVia.ViewControls;
using Telerik.Windows.Data;

namespace BrireVia.MainViewControls
{
    /// <summary>
    /// Interaction logic for MyWorksViewControl.xaml
    /// </summary>
    public partial class MyWorksViewControl : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// Set by the first Loaded event. WPF raises Loaded again whenever the control re-enters
        /// the visual tree, and this flag keeps those later events from reloading the grids.
        /// </summary>
        bool _initControlCalled = false;
        /// <summary>
        /// Backing store for ControlId; the control only stores and returns it.
        /// </summary>
        string _controlId;


        public MyWorksViewControl()
        {
            InitializeComponent();
            // Refresh requests, ribbon workflow button presses and open requests raised through
            // Global all reach this control through these four handlers.
            Global.RefreshAllEvent += new RefreshAllHandler(Global_RefreshAllEvent);
            Global.RefreshWorksListEvent += new RefreshWorksListHandler(Global_RefreshWorksListEvent);
            Global.WorkflowButtonClickedEvent += new WorkflowButtonClickedHandler(Global_WorkflowButtonClickedEvent);
            Global.OpenWorkEvent += new OpenWorkHandler(Global_OpenWorkEvent);
            // Offline only the actual-works grid is filled (see UpdateDataOffline), so the tabs
            // fed by server views are hidden.
            if (Global.IsOffline)
            {
                publishTab.Visibility = Visibility.Collapsed;
                readyToPublishTab.Visibility = System.Windows.Visibility.Collapsed;
                allTab.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.Loaded += MyWorksViewControl_Loaded;
            TelvoNex.HelpProvider.Help.SetKeyword(this, "manodarbai");
        }

        /// <summary>
        /// Loads the grids once, on the first Loaded event. Later reloads come only through the
        /// Global refresh handlers.
        /// </summary>
        void MyWorksViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initControlCalled) return;
            _initControlCalled = true;
            UpdateData();
        }

        /// <summary>
        /// Handles an open request for the row selected in the visible tab. Only the "actual" tab
        /// opens for editing; every other tab, including ready-to-publish, opens read-only. TypeId
        /// picks the opener: 1 text document, 2 presentation, 3 medias, 4 test, 5 multi-video, 6
        /// misc files. Any other value opens nothing, but the list refresh still runs.
        /// </summary>
        void Global_OpenWorkEvent()
        {
            try
            {
                // Read-only is the default, so with no selected tab or an unknown tag the work is
                // never opened for editing.
                bool isReadOnly = true;
                var tabItem = worksTabs.SelectedItem as TabItem;
                if (tabItem != null)
                {
                    if ((string)tabItem.Tag == "actual")
                    {
                        isReadOnly = false;
                    }
                    else if ((string)tabItem.Tag == "all" || (string)tabItem.Tag == "publish")
                    {
                        isReadOnly = true;
                    }
                }

                // Direct cast: a selected row that is not a MyWorksItem throws here, and the catch
                // below logs it.
                MyWorksItem selectedItem = (MyWorksItem)GetSelectedGridItem();
                if (selectedItem != null)
                {
                    switch (selectedItem.TypeId)
                    {
                        // Text documents and tests have separate read-only and edit openers. The
                        // other types pass isReadOnly on as a flag.
                        case 1:
                            if (isReadOnly) OpenTextDocumentRo(selectedItem); else OpenTextDocument(selectedItem);
                            break;
                        case 2:
                            OpenPresentation(selectedItem, isReadOnly);
                            break;
                        case 3:
                            OpenMedias(selectedItem, isReadOnly);
                            break;
                        case 4:
                            if (isReadOnly) OpenTestRO(selectedItem); else OpenTest(selectedItem);
                            break;
                        case 5:
                            OpenMultiVideo(selectedItem, isReadOnly);
                            break;
                        case 6:
                            OpenMiscFiles(selectedItem, isReadOnly);
                            break;
                    }
                }
                // Reached after every dispatch that did not throw, including opens that were
                // refused or only brought an existing tab to the front.
                Global.RefreshWorksList();
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "MyWorksViewControl.Global_OpenWorkEvent(...)", "Error openning work for editing", ex);
            }
        }

        /// <summary>
        /// Builds the xDocUser that an opened text document treats as its current user. Offline it
        /// comes from the local WorkUsers row marked IsCurrent for the part. Online the id and name
        /// come from NsUserInfo, while the role comes from the part and its title from OwnerRoles.
        /// When a lookup fails, the failure is logged and the partly filled user is still returned.
        /// </summary>
        private xDocUser CurrentUser(int partId)
        {
            xDocUser currentUser = new xDocUser();
            if (Global.IsOffline)
            {
                var ldb = new SmartLdbContext();
                // DownloadTextDocument writes these rows, one per distinct user of the part, with
                // IsCurrent set on the row of the user who downloaded it.
                WorkUser user = ldb.WorkUsers.Where(t => t.PartID == partId && t.IsCurrent).FirstOrDefault();
                List<WorkUser> menas = ldb.WorkUsers.Where(t => t.PartID == partId).ToList();
                if (user != null)
                {
                    currentUser.Id = user.UserID;
                    currentUser.Name = user.Name;
                    currentUser.RoleId = user.RoleCode;
                    currentUser.RoleName = user.RoleName;
                }
                else
                {
                    Log.WriteLog(LogLevel.Error, "MyWorksViewControl.CurrentUser(...)", string.Format("Work user is null for part {0}", partId), null);
                }
            }
            else
            {
                // Online the identity is the logged-in user, but the role follows the part rather
                // than the user.
                currentUser.Id = NsUserInfo.Id;
                currentUser.Name = NsUserInfo.UserFullName;
                SmartDbContext db = new SmartDbContext(false);
                var currentRoleCode = db.PriemoneParts.Where(t => t.ID == partId).FirstOrDefault();
                if (currentRoleCode != null)
                {
                    // Example: a part whose CurrentOwnerRole is "ED" gives RoleId "ED" and
                    // RoleName taken from TitleLT of the OwnerRoles row with Code "ED".
                    currentUser.RoleId = currentRoleCode.CurrentOwnerRole;
                    var currentStateRole = db.OwnerRoles.Where(t => t.Code == currentRoleCode.CurrentOwnerRole).FirstOrDefault();
                    if (currentStateRole != null)
                    {
                        currentUser.RoleName = currentStateRole.TitleLT;
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Error, "MyWorksViewControl.CurrentUser(...)", string.Format("Owner role is null for part {0}", partId), null);
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Error, "MyWorksViewControl.CurrentUser(...)", string.Format("Current role code is null for part {0}", partId), null);
                }
            }
            return currentUser;
        }

        /// <summary>
        /// Deletes a local document file and its meta file. It serves both failed downloads and the
        /// removal of older local copies. File.Delete does not raise an error for a file that does
        /// not exist. Any other exception, such as one for a null path or a file in use, is logged
        /// and swallowed. If the first delete throws, the second is not tried.
        /// </summary>
        private void DocumentDownloadFail(string docFile, string metaFile)
        {
            try
            {
                File.Delete(docFile);
                File.Delete(metaFile);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "MyWorksViewControl.DocumentDownloadFail(...)", "Fail on file delete", ex);
            }
        }

        /// <summary>
        /// Reads the part's non-deleted comments, turns them into xDocComment objects for the
        /// editor, and mirrors each one into the local WorkComments table in state Unchanged. The
        /// returned list holds root comments, with replies nested under their parent by Guid. Local
        /// rows are added for every comment and saved in one SaveChanges at the end.
        /// </summary>
        private List<xDocComment> GetDocumentComments(xDoc xdoc, PriemonePart part, SmartLdbContext ldb)
        {
            List<xDocComment> lst = new List<xDocComment>();
            // Sorting on ParentGuid == null, descending, puts root comments (true) before replies
            // (false), so every root is in the list before any reply looks for it. Within each
            // group the order is whatever the query returns, so a reply to a reply is placed only
            // if its parent reply came earlier.
            var comments = part.Comments.Where(t => !t.IsDeleted).OrderByDescending(p => p.ParentGuid == null).ToList();
            foreach (var comm in comments)
            {
                // The author is built from the role code and role name stored with the comment,
                // not from the author's current role.
                xDocComment xcomm = new xDocComment()
                {
                    Id = comm.ID,
                    Author = new xDocUser(comm.UserID, comm.User.Full_name, comm.UserRoleCode, comm.UserRoleName),
                    Text = comm.Text,
                    CommentedText = comm.CommentedText,
                    CommentStart = comm.CommentStart,
                    CommentEnd = comm.CommentEnd,
                    PartId = comm.PartID,
                    CommentIndex = comm.CommentIndex,
                    ParentId = (int?)comm.ParentID,
                    NeedPmAdvice = comm.NeedPMAdvice,
                    PmResolved = comm.PMResolved.GetValueOrDefault(),
                    AnnotationId = comm.BookMarkID,
                    Guid = comm.Guid,
                    ParentGuid = comm.ParentGuid,
                    Date = comm.Date,
                    State = CommentState.Unchanged
                };
                // Nesting runs only while xdoc.PartsComments is still null. A reply whose parent
                // is not found in the tree is left out of the returned list, but it still gets its
                // local row below.
                if (xdoc.PartsComments == null)
                {
                    if (string.IsNullOrEmpty(xcomm.ParentGuid))
                        lst.Add(xcomm);
                    else
                    {
                        // AddCommentToParent returns the same list object it was given, so this
                        // assignment keeps the list and only adds the reply inside it.
                        lst = AddCommentToParent(xcomm, lst);
                    }
                }
                // The local mirror keeps the server comment id in CID. It stores the state as the
                // short value of CommentState.Unchanged.
                TELNOTIA.WorkComment wc = new TELNOTIA.WorkComment()
                {
                    CID = comm.ID,
                    UserID = comm.UserID,
                    UserRoleCode = comm.UserRoleCode,
                    UserRoleName = comm.UserRoleName,
                    Text = comm.Text,
                    CommentedText = comm.CommentedText,
                    CommentStart = comm.CommentStart,
                    CommentEnd = comm.CommentEnd,
                    PartID = comm.PartID,
                    CommentIndex = comm.CommentIndex,
                    ParentID = comm.ParentID,
                    NeedPMAdvice = comm.NeedPMAdvice,
                    PMResolved = comm.PMResolved,
                    BookMarkID = comm.BookMarkID,
                    Guid = comm.Guid,
                    ParentGuid = comm.ParentGuid,
                    State = (short)CommentState.Unchanged
                };
                ldb.WorkComments.Add(wc);
            }
            ldb.SaveChanges();
            return lst;
        }
        /// <summary>
        /// Attaches a reply to the first comment whose Guid equals the reply's ParentGuid. It
        /// checks each root in turn and, before moving to the next root, searches that root's
        /// descendants depth-first. The list comes back unchanged in identity whether or not a
        /// parent was found; with no parent the reply is simply dropped.
        /// </summary>
        private List<xDocComment> AddCommentToParent(xDocComment comm, List<xDocComment> commColl)
        {
            foreach (var item in commColl)
            {
                if (item.Guid == comm.ParentGuid)
                {
                    item.ChildComment.Add(comm);
                    return commColl;
                }
                else
                {
                    bool found = AddCommentToChildInDocument(item, comm);
                    if (found) return commColl;
                }
            }
            return commColl;
        }

        /// <summary>
        /// Depth-first search below one comment for the reply's parent. It returns true once the
        /// reply has been added, which stops the callers' loops. A comment with a null or empty
        /// ChildComment yields false. Example: roots A and B, B having child B1, and a reply whose
        /// ParentGuid is B1's Guid. A does not match and has no children (false), B does not match,
        /// then B1 matches inside B's search and the reply joins B1.ChildComment.
        /// </summary>
        private bool AddCommentToChildInDocument(xDocComment comment, xDocComment comm)
        {
            if (comment.ChildComment != null && comment.ChildComment.Any())
            {
                foreach (var item in comment.ChildComment)
                {
                    if (item.Guid == comm.ParentGuid)
                    {
                        item.ChildComment.Add(comm);
                        return true;
                    }
                    else
                    {
                        bool found = AddCommentToChildInDocument(item, comm);
                        if (found) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Depth-first search of xDocComm's descendants for lComment's parent. On a match among its
        /// direct children, it adds the reply and returns that child's ChildComment. On a deeper
        /// match, it sets found and returns xDocComm.ChildComment. With no match, found is false
        /// and xDocComm.ChildComment is returned unchanged. Unlike AddCommentToChildInDocument, it
        /// reads xDocComm.ChildComment without a null check.
        /// </summary>
        private ObservableCollection<xDocComment> AddChildComentToChildList(xDocComment lComment, xDocComment xDocComm, out bool found)
        {
            foreach (var item in xDocComm.ChildComment)
            {
                if (item.Guid == lComment.ParentGuid)
                {
                    found = true;
                    item.ChildComment.Add(lComment);
                    return item.ChildComment;
                }
                else
                {
                    // Recursion enters only items that have children. The out argument is assigned
                    // by the recursive call before it is tested.
                    if (item.ChildComment.Any())
                    {
                        AddChildComentToChildList(lComment, item, out found);
                        if (found) return xDocComm.ChildComment;
                    }
                }
            }
            found = false;
            return xDocComm.ChildComment;
        }

        /// <summary>
        /// Returns the topic tree below the part's own topic node as xDocPartTopic objects for an
        /// xDoc. A part without a topic node gets one first. Its group (the Priemones row) gets a
        /// root node numbered "0" if it has none. The part gets a node numbered "1" titled with the
        /// part title, added under the group node, and the changes are saved. Nothing has been
        /// added under a newly made part node, so the result is then empty.
        /// </summary>
        private ObservableCollection<xDocPartTopic> xDoc_BuildTopicTree(int partId)
        {
            ObservableCollection<xDocPartTopic> res = new ObservableCollection<xDocPartTopic>();
            SmartDbContext db = new SmartDbContext(false);
            var part = db.PriemoneParts.Where(t => t.ID == partId).FirstOrDefault();
            if (part.TopicTreeID == null)
            {
                var grp = db.Priemones.Where(t => t.id == part.grupe_ID).FirstOrDefault();
                if (grp.TopicTreeID == null)
                {
                    grp.TopicTree = new TopicTree() { GuidID = Guid.NewGuid().ToString(), TopicTitle = grp.Title, TopicNumber = "0", ParentID = null };
                }
                part.TopicTree = new TopicTree() { GuidID = Guid.NewGuid().ToString(), TopicTitle = part.part_title, TopicNumber = "1" };
                grp.TopicTree.TopicTree1.Add(part.TopicTree);
                db.SaveChanges();
            }
            // The first level is taken in the order the collection returns it. Deeper levels are
            // sorted inside x_Doc_GetChildren.
            res = x_Doc_GetChildren(part.TopicTree.TopicTree1.ToList());
            return res;
        }
        /// <summary>
        /// Converts topic nodes to xDocPartTopic objects recursively, with DepthLevel from
        /// GetChildDepth starting at 1. A GuidID that does not parse gives new Guid() instead of an
        /// exception. Children are sorted by TopicNumber with its dots removed and read as a long:
        /// "1.2", "1.10" and "1.3" become 12, 110 and 13, giving the order 1.2, 1.3, 1.10. A
        /// TopicNumber that is empty or has characters other than digits and dots makes long.Parse
        /// throw.
        /// </summary>
        private ObservableCollection<xDocPartTopic> x_Doc_GetChildren(IEnumerable<TopicTree> childs)
        {
            ObservableCollection<xDocPartTopic> treeItems = new ObservableCollection<xDocPartTopic>();
            Guid g;
            foreach (var item in childs)
            {
                if (!Guid.TryParse(item.GuidID, out g))
                {
                    g = new Guid();
                }
                xDocPartTopic topic = new xDocPartTopic()
                {
                    DepthLevel = GetChildDepth(1, item),
                    TopicHeader = item.TopicTitle,
                    Number = item.TopicNumber,
                    ID = item.ID,
                    GUID = g
                };
                topic.PartsTopics = x_Doc_GetChildren(item.TopicTree1.OrderBy(t => long.Parse(t.TopicNumber.Replace(".", ""))).ToList());
                treeItems.Add(topic);
            }
            return treeItems;
        }

        /// <summary>
        /// Performs the same node creation as xDoc_BuildTopicTree. It returns xDocContentItem
        /// objects and also sorts the first level by the dot-stripped TopicNumber.
        /// </summary>
        private List<xDocContentItem> BuildTopicTree(int partId)
        {
            List<xDocContentItem> res = new List<xDocContentItem>();
            SmartDbContext db = new SmartDbContext(false);
            var part = db.PriemoneParts.Where(t => t.ID == partId).FirstOrDefault();
            if (part.TopicTreeID == null)
            {
                var grp = db.Priemones.Where(t => t.id == part.grupe_ID).FirstOrDefault();
                if (grp.TopicTreeID == null)
                {
                    grp.TopicTree = new TopicTree() { GuidID = Guid.NewGuid().ToString(), TopicTitle = grp.Title, TopicNumber = "0", ParentID = null };
                }
                part.TopicTree = new TopicTree() { GuidID = Guid.NewGuid().ToString(), TopicTitle = part.part_title, TopicNumber = "1" };
                grp.TopicTree.TopicTree1.Add(part.TopicTree);
                db.SaveChanges();
            }
            res = GetChildren(part.TopicTree.TopicTree1.OrderBy(t => long.Parse(t.TopicNumber.Replace(".", ""))).ToList());
            return res;
        }
        /// <summary>
        /// Counts TopicTree2 links from the node until one is null, adding one per link to level.
        /// Example: called with level 1 on a node whose TopicTree2 chain has two links before null,
        /// it returns 1 + 2 = 3.
        /// </summary>
        private int GetChildDepth(int level, TopicTree tree)
        {
            if (tree.TopicTree2 != null)
                return GetChildDepth(level + 1, tree.TopicTree2);
            else
                return level;
        }
        /// <summary>
        /// Uses the same recursion as x_Doc_GetChildren, but for xDocContentItem. GuidID is kept as
        /// text, and each child list is sorted by the dot-stripped TopicNumber.
        /// </summary>
        private List<xDocContentItem> GetChildren(IEnumerable<TopicTree> childs)
        {
            List<xDocContentItem> treeItems = new List<xDocContentItem>();
            foreach (var item in childs)
            {
                xDocContentItem contentItem = new xDocContentItem()
                {
                    DepthLevel = GetChildDepth(1, item),
                    Title = item.TopicTitle,
                    Number = item.TopicNumber,
                    Id = item.ID,
                    GuidId = item.GuidID,
                    ChildsList = GetChildren(item.TopicTree1.OrderBy(t => long.Parse(t.TopicNumber.Replace(".", ""))).ToList())
                };
                treeItems.Add(contentItem);
            }
            return treeItems;
        }

        /// <summary>
        /// Opens the media editor for a work, or selects its tab if one is already registered under
        /// bp.Id. Before opening it saves a WorkflowHistory row with the same role as InRole and
        /// ToRole, which records an open rather than a handoff; the comment text depends on
        /// isReadOnly. Text-media rows and works with an unknown role get no history row.
        /// </summary>
        private void OpenMedias(MyWorksItem bp, bool isReadOnly)
        {
            if (!Global.IsDocInList(bp.Id))
            {
                SmartDbContext db = new SmartDbContext(false);
                string ownerRoleFrom = "";
                // Maps the owner role to its two-letter code. Unknown and any other value give an
                // empty string, which skips the history row.
                switch (bp.CurrentOwnerRoleState)
                {
                    case OwnerRolesEnum.Author:
                        ownerRoleFrom = "AU";
                        break;
                    case OwnerRolesEnum.Editor:
                        ownerRoleFrom = "ED";
                        break;
                    case OwnerRolesEnum.LanguageExpert:
                        ownerRoleFrom = "LE";
                        break;
                    case OwnerRolesEnum.ProjectManager:
                        ownerRoleFrom = "PM";
                        break;
                    case OwnerRolesEnum.SubjectExpert:
                        ownerRoleFrom = "SE";
                        break;
                    default:
                        ownerRoleFrom = "";
                        break;
                }
                // IsTextMedia is set by GenerateWorks for rows with a negative id. Only those
                // rows, and unknown roles, are left without history here.
                if (!string.IsNullOrEmpty(ownerRoleFrom) && !bp.IsTextMedia)
                {
                    WorkflowHistory wh = new WorkflowHistory() { PartID = bp.Id, UserID = NsUserInfo.Id, InRole = ownerRoleFrom, ToRole = ownerRoleFrom };
                    if (isReadOnly)
                        wh.Comments = "Atidaryta peržiūrai";
                    else
                        wh.Comments = "Atidaryta redagavimui";
                    wh.ActionDateTime = DateTime.Now;
                    wh.Approve = true;
                    db.WorkflowHistories.Add(wh);
                    db.SaveChanges();
                }

                WorkMediasControl wmediaControl = new WorkMediasControl(bp, isReadOnly);
                // AddCustomViewControl returns the id under which the tab is shown, and
                // AddDocToList links it to the part id so later opens find it.
                string controlId = Global.AddCustomViewControl(wmediaControl);
                // Registered under bp.Id as given (negative for text-media rows), the id the check
                // above and GetDocControlId look for.
                Global.AddDocToList(controlId, bp.Id);
                Global.ShowCustomControl(controlId);
            }
            else
            {
                // A null tab id leaves the current tab selected and opens nothing.
                string tabId = Global.GetDocControlId(bp.Id);
                if (tabId != null)
                {
                    Global.SelectTab(tabId);
                }
            }
        }

        /// <summary>
        /// Opens the presentation editor in the same steps as OpenMedias. The difference is that
        /// every work with a known owner role gets the open-history row, text-media or not.
        /// </summary>
        private void OpenPresentation(MyWorksItem bp, bool isReadOnly)
        {
            if (!Global.IsDocInList(bp.Id))
            {
                SmartDbContext db = new SmartDbContext(false);
                string ownerRoleFrom = "";
                // Same role-code mapping as in OpenMedias.
                switch (bp.CurrentOwnerRoleState)
                {
                    case OwnerRolesEnum.Author:
                        ownerRoleFrom = "AU";
                        break;
                    case OwnerRolesEnum.Editor:
                        ownerRoleFrom = "ED";
                        break;
                    case OwnerRolesEnum.LanguageExpert:
                        ownerRoleFrom = "LE";
                        break;
                    case OwnerRolesEnum.ProjectManager:
                        ownerRoleFrom = "PM";
                        break;
                    case OwnerRolesEnum.SubjectExpert:
                        ownerRoleFrom = "SE";
                        break;
                    default:
                        ownerRoleFrom = "";
                        break;
                }
                if (!string.IsNullOrEmpty(ownerRoleFrom))
                {
                    WorkflowHistory wh = new WorkflowHistory() { PartID = bp.Id, UserID = NsUserInfo.Id, InRole = ownerRoleFrom, ToRole = ownerRoleFrom };
                    if (isReadOnly)
                        wh.Comments = "Atidaryta peržiūrai";
                    else
                        wh.Comments = "Atidaryta redagavimui";
                    wh.ActionDateTime = DateTime.Now;
                    wh.Approve = true;
                    db.WorkflowHistories.Add(wh);
                    db.SaveChanges();
                }

                WorkPresentationControl wpControl = new WorkPresentationControl(bp, isReadOnly);
                string controlId = Global.AddCustomViewControl(wpControl);
                Global.AddDocToList(controlId, bp.Id);
                Global.ShowCustomControl(controlId);
            }
            else
            {
                string tabId = Global.GetDocControlId(bp.Id);
                if (tabId != null)
                {
                    Global.SelectTab(tabId);
                }
            }
        }

        /// <summary>
        /// Opens the multi-video editor. Unlike the other media openers, it first refuses a part
        /// that is missing on the server or locked by another user. Then it writes the open-history
        /// row and prepares a working folder named by the part's part_code, whose path it hands to
        /// the editor through the DTO. The lock is only checked here, never taken.
        /// </summary>
        private void OpenMultiVideo(MyWorksItem bp, bool isReadOnly)
        {
            if (!Global.IsDocInList(bp.Id))
            {
                SOLVALIN.MultiVideo.MultiVideoWorkDto wdto = new SOLVALIN.MultiVideo.MultiVideoWorkDto();


                SmartDbContext db = new SmartDbContext(false);

                Log.WriteLog(LogLevel.Debug, "BrireVia.MainWindow.OpenMultiVideo(...)", "Getting part", null);
                var part = db.PriemoneParts.Where(t => t.ID == bp.Id).FirstOrDefault();

                if (part == null)
                {
                    Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenMultiVideo(...)",
                                        string.Format("No part by id {0} found", bp.Id), null);
                    return;
                }

                Log.WriteLog(LogLevel.Debug, "BrireVia.MyWorksViewControl.OpenMultiVideo(...)", "Checking lock", null);
                // A lock held by this same user does not block, so the user can reopen a work they
                // hold.
                if (part.LockedBy != null && part.LockedBy != NsUserInfo.Id)
                {
                    System.Windows.MessageBox.Show("Su darbu dirba kitas vartotojas. Atidaryti negalima", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                Log.WriteLog(LogLevel.Debug, "BrireVia.MyWorksViewControl.OpenMultiVideo(...)", "Creating WordFile object", null);
                string ownerRoleFrom = "";
                // Same role codes as the other openers, listed in a different case order; an
                // unknown role again skips the history row.
                switch (bp.CurrentOwnerRoleState)
                {
                    case OwnerRolesEnum.ProjectManager:
                        ownerRoleFrom = "PM";
                        break;
                    case OwnerRolesEnum.Author:
                        ownerRoleFrom = "AU";
                        break;
                    case OwnerRolesEnum.SubjectExpert:
                        ownerRoleFrom = "SE";
                        break;
                    case OwnerRolesEnum.Editor:
                        ownerRoleFrom = "ED";
                        break;
                    case OwnerRolesEnum.LanguageExpert:
                        ownerRoleFrom = "LE";
                        break;
                    default:
                        ownerRoleFrom = "";
                        break;
                }
                if (!string.IsNullOrEmpty(ownerRoleFrom))
                {
                    var wh = new SYVORA.WorkflowHistory();
                    wh.PartID = bp.Id;
                    wh.UserID = NsUserInfo.Id;
                    wh.InRole = ownerRoleFrom;
                    wh.ToRole = ownerRoleFrom;
                    if (isReadOnly)
                        wh.Comments = "Atidaryta peržiūrai";
                    else
                        wh.Comments = "Atidaryta redagavimui";
                    wh.ActionDateTime = DateTime.Now;
                    wh.Approve = true;
                    db.WorkflowHistories.Add(wh);
                    db.SaveChanges();
                }
                wdto.PartId = bp.Id;
                // The DTO's Guid is the part's part_code, and it also names the working folder
                // below.
                wdto.Guid = part.part_code;
                wdto.Title = bp.PartTitle;
                var asmPath = Assembly.GetExecutingAssembly().Location;
                // Example: with the executable in C:\App, client code K and part_code P, path is
                // C:\App\MultiVideo\K and fullPath is C:\App\MultiVideo\K\P\ with a trailing
                // backslash.
                var path = string.Format("{0}\\{1}\\{2}", System.IO.Path.GetDirectoryName(asmPath), "MultiVideo", NsUserInfo.VcClientCode);
                var fullPath = string.Format("{0}\\{1}{2}", path, wdto.Guid, "\\");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                }
                // The editor receives the folder path together with the part id, part code and
                // list title set above.
                wdto.Path = fullPath;
                var workControl = new BrireVia.ViewControls.WorkMultiVideo(wdto, isReadOnly);
                string ctrlId = Global.AddCustomViewControl(workControl);
                Global.AddDocToList(ctrlId, bp.Id);
                Global.ShowCustomControl(ctrlId);
            }
            else
            {
                string tabId = Global.GetDocControlId(bp.Id);
                if (tabId != null)
                {
                    Global.SelectTab(tabId);
                }
            }
        }

        /// <summary>
        /// Opens the misc-files editor in the same steps as OpenPresentation: open-history row for
        /// any known role, then register and show the tab, or select the existing tab.
        /// </summary>
        private void OpenMiscFiles(MyWorksItem bp, bool isReadOnly)
        {
            if (!Global.IsDocInList(bp.Id))
            {
                SmartDbContext db = new SmartDbContext(false);
                string ownerRoleFrom = "";
                switch (bp.CurrentOwnerRoleState)
                {
                    case OwnerRolesEnum.Author:
                        ownerRoleFrom = "AU";
                        break;
                    case OwnerRolesEnum.Editor:
                        ownerRoleFrom = "ED";
                        break;
                    case OwnerRolesEnum.LanguageExpert:
                        ownerRoleFrom = "LE";
                        break;
                    case OwnerRolesEnum.ProjectManager:
                        ownerRoleFrom = "PM";
                        break;
                    case OwnerRolesEnum.SubjectExpert:
                        ownerRoleFrom = "SE";
                        break;
                    default:
                        ownerRoleFrom = "";
                        break;
                }
                if (!string.IsNullOrEmpty(ownerRoleFrom))
                {
                    WorkflowHistory wh = new WorkflowHistory() { PartID = bp.Id, UserID = NsUserInfo.Id, InRole = ownerRoleFrom, ToRole = ownerRoleFrom };
                    if (isReadOnly)
                        wh.Comments = "Atidaryta peržiūrai";
                    else
                        wh.Comments = "Atidaryta redagavimui";
                    wh.ActionDateTime = DateTime.Now;
                    wh.Approve = true;
                    db.WorkflowHistories.Add(wh);
                    db.SaveChanges();
                }

                WorkMiscFiles wmiscControl = new WorkMiscFiles(bp, isReadOnly);
                string controlId = Global.AddCustomViewControl(wmiscControl);
                Global.AddDocToList(controlId, bp.Id);
                Global.ShowCustomControl(controlId);
            }
            else
            {
                string tabId = Global.GetDocControlId(bp.Id);
                if (tabId != null)
                {
                    Global.SelectTab(tabId);
                }
            }
        }

        /// <summary>
        /// Text work open for editing. Offline, or when this user already holds the lock and the
        /// local copy is on this computer, the local copy is reopened from its meta file. An
        /// unlocked part is locked to this user and its newest document file is downloaded; a
        /// part without a file starts a new document from its topic tree.
        /// </summary>
        private void OpenTextDocument(MyWorksItem bp)
        {
            // An already-open tab for the part is brought to the front instead of making a second
            // local copy.
            if (Global.IsDocInList(bp.Id))
            {
                string tabId = Global.GetDocControlId(bp.Id);
                if (tabId != null) Global.SelectTab(tabId);
                return;
            }
            try
            {
                SmartLdbContext ldb = new SmartLdbContext();
                // This picks the newest local copy by ID. DownloadTextDocument removes older
                // copies of the part, so normally there is at most one.
                var localWork = ldb.Works.Where(t => t.PartID == bp.Id).OrderByDescending(t => t.ID).FirstOrDefault();
                // Offline there is no server lock to check. The local copy is reopened as
                // editable, and a part without one cannot be opened at all.
                if (Global.IsOffline)
                {
                    if (localWork == null)
                        Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTextDocument(...)", string.Format("No local work for part {0}", bp.Id), null);
                    else
                        OpenWorkViewControl(LoadLocalDocument(localWork), false);
                    return;
                }

                SmartDbContext db = new SmartDbContext(false);
                var part = db.PriemoneParts.FirstOrDefault(t => t.ID == bp.Id);
                // A part missing on the server is ignored without a message.
                if (part == null) return;
                if (part.LockedBy != null && part.LockedBy != NsUserInfo.Id)
                {
                    System.Windows.MessageBox.Show("Su darbu dirba kitas vartotojas. Atidaryti negalima", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                xDoc doc;
                // downloaded is true when the part was unlocked, meaning this call takes the lock
                // and makes a new local copy. When it is false, the lock already belongs to this
                // user.
                bool downloaded = part.LockedBy == null;
                if (!downloaded)
                {
                    // The lock was kept by a local save; the document can be edited again only
                    // on the computer that holds the local copy.
                    if (localWork == null)
                    {
                        System.Windows.MessageBox.Show("Dokumentas užrakintas kitame kompiuteryje. Redaguoti jį galima tik tame kompiuteryje", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    doc = LoadLocalDocument(localWork);
                }
                else
                {
                    // The lock is saved before the download, so another user who opens the part
                    // meanwhile finds it locked.
                    part.LockedBy = NsUserInfo.Id;
                    db.SaveChanges();
                    doc = DownloadTextDocument(bp, part, db, ldb, false);
                    if (doc == null)
                    {
                        // The download was refused or failed. ReleaseTextDocument removes the
                        // local copy and clears the lock taken just above.
                        ReleaseTextDocument(part, db);
                        return;
                    }
                }
                // History is recorded before the editor is created, so a document that then fails
                // to load still leaves an open entry.
                AddOpenedHistory(db, part, "Atidaryta redagavimui");
                // Only a lock taken by this call is released on failure. A local copy kept under
                // an earlier lock stays in place.
                if (!OpenWorkViewControl(doc, false) && downloaded)
                    ReleaseTextDocument(part, db);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTextDocument(...)", "Error openning document for editing", ex);
            }
        }

        /// <summary>
        /// Read-only text open: the newest document file is downloaded into a fresh local copy.
        /// The part is locked for the review, which WorkViewControl releases on close, so it is
        /// refused while anyone holds the lock (this user's local copy must not be replaced).
        /// </summary>
        private void OpenTextDocumentRo(MyWorksItem bp)
        {
            if (Global.IsDocInList(bp.Id))
            {
                string tabId = Global.GetDocControlId(bp.Id);
                if (tabId != null) Global.SelectTab(tabId);
                return;
            }
            try
            {
                SmartLdbContext ldb = new SmartLdbContext();
                SmartDbContext db = new SmartDbContext(false);
                var part = db.PriemoneParts.FirstOrDefault(t => t.ID == bp.Id);
                if (part == null) return;
                // Reviewing here would replace this user's own locked local copy, because
                // DownloadTextDocument deletes earlier copies of the part.
                if (part.LockedBy == NsUserInfo.Id)
                {
                    System.Windows.MessageBox.Show("Dokumentas yra užrakintas šio vartotojo, peržiūra negalima", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (part.LockedBy != null)
                {
                    System.Windows.MessageBox.Show("Su darbu dirba kitas vartotojas. Atidaryti negalima", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The lock is saved before the download, so an editor and a review copy of the
                // same part cannot be made at the same time.
                part.LockedBy = NsUserInfo.Id;
                db.SaveChanges();
                var doc = DownloadTextDocument(bp, part, db, ldb, true);
                if (doc == null)
                {
                    ReleaseTextDocument(part, db);
                    return;
                }
                AddOpenedHistory(db, part, "Atidaryta peržiūrai");
                if (!OpenWorkViewControl(doc, true))
                    ReleaseTextDocument(part, db);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTextDocumentRo(...)", "Error openning document for readonly", ex);
            }
        }

        /// <summary>
        /// Builds the xDoc of a fresh local copy in "Documents\<client code>" beside the executable:
        /// topic tree, current user, comments and their authors, and the newest document file
        /// downloaded from the server. Earlier local copies of the part are removed; the new one is
        /// recorded in the local Works and WorkUsers tables. Returns null when nothing can be opened.
        /// </summary>
        private xDoc DownloadTextDocument(MyWorksItem bp, PriemonePart part, SmartDbContext db, SmartLdbContext ldb, bool isReadOnly)
        {
            // Newest server file by Version. None means the part has no document yet.
            var docFile = db.DocFiles.Where(t => t.PartID == part.ID).OrderByDescending(t => t.Version).FirstOrDefault();
            // A review needs an existing file. An edit without one goes on and starts a new
            // document, with IsNewFile set below.
            if (docFile == null && isReadOnly)
            {
                System.Windows.MessageBox.Show("Dokumentas dar nesukurtas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            // Earlier local copies are deleted from disk and from Works, and that is saved first,
            // so the Work row added at the end is the only one for the part.
            foreach (var stale in ldb.Works.Where(t => t.PartID == part.ID).ToList())
            {
                DocumentDownloadFail(stale.LocalFilePath, stale.MetaFilePath);
                ldb.Works.Remove(stale);
            }
            ldb.SaveChanges();

            // Example: with the executable in C:\App and client code K, docFolder is
            // C:\App\Documents\K. For fileGuid g, the document is g.xaml, the meta file g.meta,
            // and the media folder g.media, all in that folder.
            string docFolder = string.Format("{0}\\{1}\\{2}", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Documents", NsUserInfo.VcClientCode);
            Guid fileGuid = Guid.NewGuid();
            // CurrentUser and xDoc_BuildTopicTree each open their own server context.
            // xDoc_BuildTopicTree may create and save topic nodes while this object is built.
            xDoc doc = new xDoc()
            {
                PartId = part.ID,
                Title = part.part_title,
                FileGuid = fileGuid,
                FilePath = string.Format("{0}\\{1}.xaml", docFolder, fileGuid),
                MetaPath = string.Format("{0}\\{1}.meta", docFolder, fileGuid),
                MediaPath = string.Format("{0}\\{1}.media", docFolder, fileGuid),
                User = CurrentUser(part.ID),
                PartsTopics = xDoc_BuildTopicTree(part.ID),
                IsNewFile = docFile == null,
                IsLocalFile = false
            };
            // CreateDirectory also creates any missing parent folders, so docFolder exists before
            // FilePath is handed to the download form.
            Directory.CreateDirectory(doc.MediaPath);

            if (docFile != null)
            {
                doc.Version = docFile.Version;
                doc.IsTrackChangesEnabled = docFile.TrackChanges;
                // The form runs modally, and Success tells whether the file arrived. On failure
                // both target files are removed, and the caller then releases the lock.
                DocFileDownloadForm downloadForm = new DocFileDownloadForm(doc.FilePath, docFile.ID);
                downloadForm.ShowDialog();
                if (!downloadForm.Success)
                {
                    DocumentDownloadFail(doc.FilePath, doc.MetaPath);
                    System.Windows.MessageBox.Show("Klaida parsiunčiant dokumentą. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }
            }

            // GetDocumentComments nests replies only if PartsComments is still null at this point;
            // its comment rows are saved inside that call.
            doc.PartsComments = new ObservableCollection<xDocComment>(GetDocumentComments(doc, part, ldb));
            // The current user comes first, then each comment's author, so one person may appear
            // several times in this list.
            doc.Users = new List<xDocUser> { doc.User };
            doc.Users.AddRange(part.Comments.Where(t => !t.IsDeleted).Select(c => new xDocUser(c.UserID, c.User.Full_name, c.UserRoleCode, c.UserRoleName)));

            // The part's old WorkUsers rows are replaced, not merged.
            foreach (var wu in ldb.WorkUsers.Where(t => t.PartID == part.ID).ToList())
                ldb.WorkUsers.Remove(wu);
            // GroupBy keeps the first entry for each user id, so the current user's own entry,
            // which carries the part's role, wins over any entry from a comment. Example: current
            // user 7 who also wrote two comments gets one WorkUsers row for 7, with IsCurrent
            // true.
            foreach (var user in doc.Users.GroupBy(u => u.Id).Select(g => g.First()))
                ldb.WorkUsers.Add(new WorkUser() { UserID = user.Id, Name = user.Name, RoleCode = user.RoleId, RoleName = user.RoleName, PartID = part.ID, IsCurrent = user.Id == doc.User.Id });

            // The Work row copies the list columns so UpdateDataOffline can list the work without
            // the server. It also stores the paths that LoadLocalDocument and ReleaseTextDocument
            // read later.
            ldb.Works.Add(new Work()
            {
                PartID = part.ID,
                TypeID = bp.TypeId,
                part_title = bp.PartTitle,
                start_date = bp.StartDate,
                Overtimed = bp.Overtimed,
                apimtisNuo = bp.ScopeFrom,
                apimtisIki = bp.ScopeTo,
                ActualAmount = bp.ActualAmont,
                Progress = bp.Progress,
                CurrentOwnerRole = part.CurrentOwnerRole,
                PreviousOwnerRole = part.PastOwnerRole ?? string.Empty,
                projectTitle = bp.ProjectTitle,
                plan_finish_date = bp.PlanFinishDate,
                State = bp.State,
                GroupTitle = bp.GroupTitle,
                AuthorName = bp.AuthorName,
                ImpTitle = bp.ImpName,
                LocalFilePath = doc.FilePath,
                MetaFilePath = doc.MetaPath,
                MediaFilePath = doc.MediaPath,
                FileGuid = fileGuid.ToString(),
                Version = doc.Version,
                UserId = NsUserInfo.Id
            });
            // This one save commits the WorkUsers and Work rows together.
            ldb.SaveChanges();
            return doc;
        }

        /// <summary>
        /// Reads a local copy's xDoc back from the meta file that WorkViewControl writes.
        /// </summary>
        private xDoc LoadLocalDocument(Work work)
        {
            xDoc doc;
            // The meta file must exist and be readable. Otherwise this throws, and the calling
            // open method's catch logs it.
            using (StreamReader reader = new StreamReader(work.MetaFilePath))
            {
                doc = (xDoc)new XmlSerializer(typeof(xDoc)).Deserialize(reader);
            }
            // These flags are set regardless of what the meta file holds, so the editor always
            // treats the result as an existing local document.
            doc.IsLocalFile = true;
            doc.IsNewFile = false;
            return doc;
        }

        /// <summary>
        /// Records an open of the part. InRole and ToRole both take the part's current owner role
        /// and Approve is true, the same kind of row the role-code switches write for the other
        /// work types.
        /// </summary>
        private void AddOpenedHistory(SmartDbContext db, PriemonePart part, string comment)
        {
            WorkflowHistory wh = new WorkflowHistory() { PartID = part.ID, UserID = NsUserInfo.Id, InRole = part.CurrentOwnerRole, ToRole = part.CurrentOwnerRole };
            wh.Comments = comment;
            wh.ActionDateTime = DateTime.Now;
            wh.Approve = true;
            db.WorkflowHistories.Add(wh);
            db.SaveChanges();
        }

        /// <summary>
        /// Undoes a fresh open that could not be shown: the local copy is dropped and the lock
        /// released.
        /// </summary>
        private void ReleaseTextDocument(PriemonePart part, SmartDbContext db)
        {
            // Uses its own local context and removes every local copy of the part, not only the
            // newest one.
            var ldb = new SmartLdbContext();
            foreach (var work in ldb.Works.Where(t => t.PartID == part.ID).ToList())
            {
                DocumentDownloadFail(work.LocalFilePath, work.MetaFilePath);
                ldb.Works.Remove(work);
            }
            ldb.SaveChanges();
            // Clearing LockedBy on the tracked part and saving through the caller's context
            // releases the server lock.
            part.LockedBy = null;
            db.SaveChanges();
        }

        /// <summary>
        /// Creates the editor and registers its tab only if the editor reports a successful load.
        /// False tells the caller to undo the open.
        /// </summary>
        private bool OpenWorkViewControl(xDoc doc, bool isReadOnly)
        {
            var workControl = new WorkViewControl(doc, isReadOnly);
            if (!workControl.LoadSuccess)
            {
                Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenWorkViewControl(...)", string.Format("Document of part {0} not loaded", doc.PartId), null);
                return false;
            }
            string ctrlId = Global.AddCustomViewControl(workControl);
            Global.AddDocToList(ctrlId, doc.PartId);
            Global.ShowCustomControl(ctrlId);
            return true;
        }

        /// <summary>
        /// Opens a test for review from a fresh copy in the local database. It refuses a part this
        /// user holds locked, and it neither checks nor takes anyone else's lock. The list view row
        /// supplies the Work columns, and the questions and answers are copied from the part. A new
        /// folder under WorkTests beside the executable serves as LocalFilePath.
        /// </summary>
        private void OpenTestRO(MyWorksItem bp)
        {
            if (Global.IsDocInList(bp.Id))
            {
                string tabId = Global.GetDocControlId(bp.Id);
                if (tabId != null) Global.SelectTab(tabId);
                return;
            }
            try
            {
                SmartLdbContext ldb = new SmartLdbContext();
                var sDB = new SmartDbContext(false);

                var offline = Global.IsOffline;

                PriemonePart part = sDB.PriemoneParts.FirstOrDefault(t => t.ID == bp.Id);

                if (part == null)
                    return;

                if (part.LockedBy == NsUserInfo.Id && part.LockedBy != null)
                {
                    System.Windows.MessageBox.Show("Testas yra užrakintas šio vartotojo, peržiūra negalima", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // A missing view row makes the following lines throw, and the outer catch logs it.
                var lWork = sDB.ListWorksViews.FirstOrDefault(t => t.Id == bp.Id);

                var ownerRoleTitle = string.Empty;
                // The owner role's title becomes the Work's State; it stays empty if the code has
                // no OwnerRoles row.
                var allOwnerRoles = sDB.OwnerRoles.ToList();
                var plOwnR = allOwnerRoles.FirstOrDefault(t => t.Code == lWork.CurrentOwnerRole);
                if (plOwnR != null) ownerRoleTitle = plOwnR.TitleLT;

                //Overtimed
                bool overtimed = false;
                // Same overtime rule as GenerateWorks: a work is overtime when its finish date, or
                // now if it is unfinished, is after the planned finish.
                if (lWork.PlanFinishDate != null)
                {
                    DateTime status = lWork.FinishDate == null ? DateTime.Now : lWork.FinishDate.Value;
                    DateTime plan = lWork.PlanFinishDate.Value;
                    if (status > plan)
                        overtimed = true;
                }
                string asmPath = Assembly.GetExecutingAssembly().Location;

                // A new Guid per open gives each copy its own folder, named WorkTests\<guid> under
                // the executable's folder.
                string path = string.Format("{0}\\{1}\\{2}", System.IO.Path.GetDirectoryName(asmPath), "WorkTests", System.Guid.NewGuid());

                if (!Directory.Exists(path)) Directory.CreateDirectory(path);

                var topTitle = string.Empty;
                if (!string.IsNullOrWhiteSpace(lWork.OriginTopicGuid))
                {
                    var topic = sDB.TopicTrees.FirstOrDefault(t => t.GuidID == lWork.OriginTopicGuid);
                    if (topic != null)
                    {
                        topTitle = string.Format("{0} {1}", topic.TopicNumber, topic.TopicTitle);
                    }
                }

                // PartID is the view row's nullable Id cast to int. Version 0 and an empty
                // FileGuid mark a work with no document file.
                TELNOTIA.Work work = new TELNOTIA.Work()
                {
                    PartID = (int)lWork.Id,
                    TypeID = lWork.TypeId,
                    part_title = lWork.PartTitle,
                    start_date = lWork.StartDate,
                    Overtimed = overtimed,
                    apimtisNuo = lWork.AmountFrom,
                    apimtisIki = lWork.AmountTo,
                    ActualAmount = lWork.ActualAmont,
                    Progress = lWork.Progress,
                    CurrentOwnerRole = lWork.CurrentOwnerRole,
                    PreviousOwnerRole = lWork.PastOwnerRole ?? string.Empty,
                    projectTitle = lWork.ProjectTitle,
                    plan_finish_date = lWork.PlanFinishDate,
                    finish_date = lWork.FinishDate,
                    AmountTitle = lWork.AmountTitle,
                    State = ownerRoleTitle,
                    LocalFilePath = path,
                    Version = 0,
                    FileGuid = string.Empty,
                    TreeNodeName = topTitle,
                    ImpTitle = bp.ImpName
                };
                // If saving the Work row fails, the failure is logged and the copy goes on with
                // the questions.
                try
                {
                    ldb.Works.Add(work);
                    ldb.SaveChanges();
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                {
                    Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTestRO(...)", "Error openning test for readonly", dbEx);
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTestRO(...)", "Error openning test for readonly", ex);
                }

                #region Insert questions and answers

                // Each question is saved on its own so the database assigns nq.ID before its
                // answers use it as QID.
                var questions = part.TestQuestions.ToList();
                foreach (var quest in questions)
                {
                    // WorkID holds the part id, the same value as the Work's PartID, not the local
                    // Work row's own id.
                    var nq = new TELNOTIA.TestQuestion()
                    {
                        WorkID = part.ID,
                        Name = quest.Name,
                        Description = quest.Description,
                        QuestionText = quest.QuestionText,
                        QuestionType = quest.QuestionType,
                        RecommendedValue = quest.RecommendedValue,
                        ImageID = quest.ImageID,
                        AudioID = quest.AudioID,
                        VideoID = quest.VideoID
                    };
                    ldb.TestQuestions.Add(nq);
                    ldb.SaveChanges();

                    var answers = quest.TestAnswers.ToList();
                    foreach (var answ in answers)
                    {
                        var na = new TELNOTIA.TestQAnswer()
                        {
                            QID = nq.ID,
                            AnswerText = answ.AnswerText,
                            IsCorrect = answ.IsCorrect,
                            AnswerOrder = answ.AnswerOrder,
                            ImageID = answ.ImageID,
                            AudioID = answ.AudioID,
                            VideoID = answ.VideoID
                        };
                        ldb.TestQAnswers.Add(na);
                        ldb.SaveChanges();
                    }
                }
                #endregion

                sDB.SaveChanges();
                ldb.SaveChanges();

                // The history row is added only after the local copy has been written.
                AddOpenedHistory(sDB, part, "Atidaryta peržiūrai");

                // The test editor receives the Work built here and true for read-only. Its tab is
                // registered under the part id.
                var workControl = new BrireVia.ViewControls.WorkTest(work, true);
                var ctrlId = Global.AddCustomViewControl(workControl);
                Global.AddDocToList(ctrlId, work.PartID);
                Global.ShowCustomControl(ctrlId);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTestRO(...)", "Error openning test", ex);
            }
        }

        /// <summary>
        /// Opens a test for editing. Offline, it reopens the newest local copy of the part. Online,
        /// an unlocked part is locked to this user and copied into the local database as in
        /// OpenTestRO; a part locked by this user reopens its newest local copy; a part locked by
        /// someone else is only logged, with no message. There is no catch here, so exceptions go
        /// to Global_OpenWorkEvent, which logs them.
        /// </summary>
        private void OpenTest(MyWorksItem bp)
        {
            if (Global.IsDocInList(bp.Id))
            {
                string tabId = Global.GetDocControlId(bp.Id);
                if (tabId != null) Global.SelectTab(tabId);
                return;
            }
            SmartLdbContext ldb = new SmartLdbContext();
            var sDB = new SmartDbContext(false);

            var offline = Global.IsOffline;

            if (offline)
            {
                // Newest local copy by ID. Earlier copies stay in the table and are not used.
                var smartLocWork = ldb.Works.Where(ld => ld.PartID == bp.Id).OrderByDescending(ld => ld.ID).FirstOrDefault();
                if (smartLocWork != null)
                {
                    var workControl = new BrireVia.ViewControls.WorkTest(smartLocWork, false);
                    var ctrlId = Global.AddCustomViewControl(workControl);
                    Global.AddDocToList(ctrlId, smartLocWork.PartID);
                    Global.ShowCustomControl(ctrlId);
                }
                else
                {
                    Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTest(...)", string.Format("Error openning test. No work by id {0} found", bp.Id), null);
                }
            }
            else
            {
                PriemonePart part = sDB.PriemoneParts.Where(t => t.ID == bp.Id).FirstOrDefault();
                if (part == null) return;

                if (part.LockedBy == null)
                {
                    // The lock is set only on the tracked entity. sDB.SaveChanges below saves it
                    // after the questions and answers are copied, so an exception during copying
                    // leaves the part unlocked on the server.
                    part.LockedBy = NsUserInfo.Id;
                    var lWork = sDB.ListWorksViews.Where(t => t.Id == bp.Id).FirstOrDefault();

                    var ownerRoleTitle = string.Empty;
                    var allOwnerRoles = sDB.OwnerRoles.ToList();
                    var plOwnR = allOwnerRoles.Where(t => t.Code == lWork.CurrentOwnerRole).FirstOrDefault();
                    if (plOwnR != null) ownerRoleTitle = plOwnR.TitleLT;

                    //Overtimed
                    bool overtimed = false;
                    if (lWork.PlanFinishDate != null)
                    {
                        DateTime status = lWork.FinishDate == null ? DateTime.Now : lWork.FinishDate.Value;
                        DateTime plan = lWork.PlanFinishDate.Value;
                        if (status > plan)
                            overtimed = true;
                    }
                    string asmPath = Assembly.GetExecutingAssembly().Location;

                    string path = string.Format("{0}\\{1}\\{2}", System.IO.Path.GetDirectoryName(asmPath), "WorkTests", System.Guid.NewGuid());

                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);

                    var topTitle = string.Empty;
                    if (!string.IsNullOrWhiteSpace(lWork.OriginTopicGuid))
                    {
                        var topic = sDB.TopicTrees.Where(t => t.GuidID == lWork.OriginTopicGuid).FirstOrDefault();
                        if (topic != null)
                        {
                            topTitle = string.Format("{0} {1}", topic.TopicNumber, topic.TopicTitle);
                        }
                    }
                    TELNOTIA.Work work = new TELNOTIA.Work()
                    {
                        PartID = (int)lWork.Id,
                        TypeID = lWork.TypeId,
                        part_title = lWork.PartTitle,
                        start_date = lWork.StartDate,
                        Overtimed = overtimed,
                        apimtisNuo = lWork.AmountFrom,
                        apimtisIki = lWork.AmountTo,
                        ActualAmount = lWork.ActualAmont,
                        GroupTitle = lWork.GroupTitle,
                        Progress = lWork.Progress,
                        CurrentOwnerRole = lWork.CurrentOwnerRole,
                        PreviousOwnerRole = lWork.PastOwnerRole ?? string.Empty,
                        projectTitle = lWork.ProjectTitle,
                        plan_finish_date = lWork.PlanFinishDate,
                        finish_date = lWork.FinishDate,
                        AmountTitle = lWork.AmountTitle,
                        State = ownerRoleTitle,
                        LocalFilePath = path,
                        Version = 0,
                        FileGuid = string.Empty,
                        TreeNodeName = topTitle,
                        ImpTitle = bp.ImpName
                    };
                    // If saving the Work row fails, the failure is logged and the copy still goes
                    // on.
                    try
                    {
                        ldb.Works.Add(work);
                        ldb.SaveChanges();
                    }
                    catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                    {
                        Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTest(...)", "Error openning test for editing", dbEx);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTest(...)", "Error openning test for editing", ex);
                    }

                    #region Insert questions and answers

                    // Questions are saved one at a time so each new id exists before its answers
                    // reference it.
                    var questions = part.TestQuestions.ToList();
                    foreach (var quest in questions)
                    {
                        var nq = new TELNOTIA.TestQuestion()
                        {
                            WorkID = part.ID,
                            Name = quest.Name,
                            Description = quest.Description,
                            QuestionText = quest.QuestionText,
                            QuestionType = quest.QuestionType,
                            RecommendedValue = quest.RecommendedValue,
                            ImageID = quest.ImageID,
                            AudioID = quest.AudioID,
                            VideoID = quest.VideoID
                        };
                        ldb.TestQuestions.Add(nq);
                        ldb.SaveChanges();

                        var answers = quest.TestAnswers.ToList();
                        foreach (var answ in answers)
                        {
                            var na = new TELNOTIA.TestQAnswer()
                            {
                                QID = nq.ID,
                                AnswerText = answ.AnswerText,
                                IsCorrect = answ.IsCorrect,
                                AnswerOrder = answ.AnswerOrder,
                                ImageID = answ.ImageID,
                                AudioID = answ.AudioID,
                                VideoID = answ.VideoID
                            };
                            ldb.TestQAnswers.Add(na);
                            ldb.SaveChanges();
                        }
                    }
                    #endregion

                    sDB.SaveChanges();
                    ldb.SaveChanges();

                    AddOpenedHistory(sDB, part, "Atidaryta redagavimui");

                    var workControl = new BrireVia.ViewControls.WorkTest(work, false);
                    var ctrlId = Global.AddCustomViewControl(workControl);
                    Global.AddDocToList(ctrlId, work.PartID);
                    Global.ShowCustomControl(ctrlId);
                }
                else
                {
                    // Locked branch: only this user's own lock allows reopening.
                    var curUser = NsUserInfo.Id;
                    if (part.LockedBy == curUser && part.LockedBy != null)
                    {
                        // The copy is reopened as it is, without refreshing it from the server.
                        var smartLocWork = ldb.Works.Where(ld => ld.PartID == bp.Id).OrderByDescending(ld => ld.ID).FirstOrDefault();
                        if (smartLocWork != null)
                        {
                            var workControl = new BrireVia.ViewControls.WorkTest(smartLocWork, false);
                            var ctrlId = Global.AddCustomViewControl(workControl);
                            Global.AddDocToList(ctrlId, smartLocWork.PartID);
                            Global.ShowCustomControl(ctrlId);
                        }
                        else
                        {
                            Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTest(...)", string.Format("Error openning test. Part by id {0} not found in local DB", bp.Id), null);
                        }
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Error, "MyWorksViewControl.OpenTest(...)", string.Format("Error openning test. Part id {0} is locked by other user", bp.Id), null);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a ribbon workflow button into a role handoff for the row selected in the
        /// actual-works grid, whichever tab is visible, and shows the WorkflowSubmit dialog with
        /// it. A part that is still locked is refused. The list is refreshed only when the dialog
        /// reports NeedToRefresh.
        /// </summary>
        void Global_WorkflowButtonClickedEvent(MyWorksBtns button)
        {
            var selectedItem = myWorksGrid.SelectedItem as MyWorksItem;
            if (selectedItem != null)
            {
                var db = new SmartDbContext(false);
                var part = db.PriemoneParts.Where(t => t.ID == selectedItem.Id).FirstOrDefault();
                // Any lock blocks the handoff, including this user's own, because a document kept
                // locally must reach the server before it is handed on.
                if (part != null && part.LockedBy != null)
                {
                    System.Windows.MessageBox.Show("Dokumentas nėra įkeltas į serverį!", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (part != null)
                {
                    // PartId and UserId are set here. The switch fills in the roles and Approve.
                    WorkFlowChangeState chngState = new WorkFlowChangeState()
                    {
                        PartId = part.ID,
                        UserId = NsUserInfo.Id
                    };

                    switch (button)
                    {
                        // Example: a part with PastOwnerRole null gives Approve true, while one
                        // whose PastOwnerRole is "LE" gives false.
                        case MyWorksBtns.PM_toAuthor:
                            chngState.InRole = "PM";
                            chngState.ToRole = "AU";
                            if (part.PastOwnerRole == null)
                                chngState.Approve = true;
                            else
                                chngState.Approve = false;
                            break;
                        // Only this case sets SetToPublish, and it is the only ToRole "PU".
                        case MyWorksBtns.PM_toPublish:
                            chngState.Approve = true;
                            chngState.InRole = "PM";
                            chngState.ToRole = "PU";
                            chngState.SetToPublish = true;
                            break;
                        case MyWorksBtns.PM_toSE:
                            chngState.Approve = true;
                            chngState.InRole = "PM";
                            chngState.ToRole = "SE";
                            break;
                        // Author approval goes to PM when the work last came from PM or SE, and to
                        // SE otherwise. Example: PastOwnerRole "ED" gives ToRole "SE"; "SE" gives
                        // "PM".
                        case MyWorksBtns.AU_toApprove:
                            chngState.Approve = true;
                            chngState.InRole = "AU";
                            if (part.PastOwnerRole == "PM" || part.PastOwnerRole == "SE")
                                chngState.ToRole = "PM";
                            else
                                chngState.ToRole = "SE";
                            break;
                        // Approvals move forward SE to ED, ED to LE and LE to PM. The matching
                        // returns all go back to AU with Approve false.
                        case MyWorksBtns.SE_toApprove:
                            chngState.Approve = true;
                            chngState.InRole = "SE"; chngState.ToRole = "ED";
                            break;
                        case MyWorksBtns.SE_toReturn:
                            chngState.Approve = false;
                            chngState.InRole = "SE";
                            chngState.ToRole = "AU";
                            break;
                        case MyWorksBtns.ED_toApprove:
                            chngState.Approve = true;
                            chngState.InRole = "ED";
                            chngState.ToRole = "LE";
                            break;
                        case MyWorksBtns.ED_toReturn:
                            chngState.Approve = false;
                            chngState.InRole = "ED";
                            chngState.ToRole = "AU";
                            break;
                        case MyWorksBtns.LE_toApprove:
                            chngState.Approve = true;
                            chngState.InRole = "LE";
                            chngState.ToRole = "PM";
                            break;
                        case MyWorksBtns.LE_toReturn:
                            chngState.Approve = false;
                            chngState.InRole = "LE";
                            chngState.ToRole = "AU";
                            break;
                        default:
                            MessageBox.Show("This button is not supported.");
                            break;
                    }

                    WorkflowSubmit subWindow = new WorkflowSubmit(chngState);
                    subWindow.ShowDialog();

                    if (subWindow.NeedToRefresh)
                    {
                        Global.RefreshWorksList();
                    }
                }
            }
        }

        /// <summary>
        /// Both refresh handlers reload all grids through UpdateData.
        /// </summary>
        void Global_RefreshWorksListEvent()
        {
            UpdateData();
        }

        void Global_RefreshAllEvent()
        {
            Log.WriteLog(LogLevel.Debug, "BrireVia.MainViewControls.MyWorksViewControl.Global_RefreshAllEvent()", "Global refresh raised", null);
            UpdateData();
        }

        /// <summary>
        /// Picks the source: the local Works table offline, the server views online.
        /// </summary>
        public void UpdateData()
        {
            if (Global.IsOffline)
            {
                UpdateDataOffline();
            }
            else
            {
                UpdateDataOnline();
            }
        }

        /// <summary>
        /// Fills the four grids from ListWorksViews. The actual grid holds works whose current
        /// owner role is a role the user has in that work's project, and each role's ribbon group
        /// is enabled only if that role has works. The all grid gets every row of the view. The
        /// publish and ready-to-publish grids get works of projects the user manages, split on
        /// IsPublished. An exception is logged, and grids not yet reached keep their old data.
        /// </summary>
        private void UpdateDataOnline()
        {
            SmartDbContext db = new SmartDbContext(false);
            Log.WriteLog(LogLevel.Debug, "BrireVia.MainViewControls.MyWorksViewControl.UpdateData()", "Updating data", null);
            try
            {
                var userId = NsUserInfo.Id;

                //projektu, kuriu PM
                var pmProjects = db.j_project_users.Where(t => t.User_ID == userId && t.IsProjectManager && !t.IsDeleted).Select(t => t.project_ID).ToList();

                //projektu kuriu autorius
                var authProjects = db.j_project_users.Where(t => t.User_ID == userId && t.IsAuthor && !t.IsDeleted).Select(t => t.project_ID).ToList();

                //projektu kuriu dalyko ekspertas
                var subjExpertProjects = db.j_project_users.Where(t => t.User_ID == userId && t.IsSubjectExpert && !t.IsDeleted).Select(t => t.project_ID).ToList();

                //projektu kuriu redaktorius
                var editorProjects = db.j_project_users.Where(t => t.User_ID == userId && t.IsEditor && !t.IsDeleted).Select(t => t.project_ID).ToList();

                //projektu kuriu kalbos redaktorius
                var languageExpertProjects = db.j_project_users.Where(t => t.User_ID == userId && t.IsLanguageExpert && !t.IsDeleted).Select(t => t.project_ID).ToList();

                var manager = db.j_project_users.Where(t => t.User_ID == userId && t.IsProjectManager && !t.IsDeleted).Select(t => t.project_ID).ToList();


                // The join with the in-memory id list keeps works whose ProjectId is in it.
                // Example: a user who is PM only in project 4 sees a project-4 work owned by PM,
                // but not one owned by AU.
                var pm = db.ListWorksViews.Join(pmProjects, lw => lw.ProjectId, p => p, (lw, p) => new { lw, p }).Where(h => h.lw.CurrentOwnerRole == "PM").Select(h => h.lw).ToList();
                if (pm.Any())
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.ProjectManager, true);
                else
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.ProjectManager, false);

                // Author works must also belong to this user, so other authors' works in the same
                // project are left out.
                var au = db.ListWorksViews.Join(authProjects, lw => lw.ProjectId, p => p, (lw, p) => new { lw, p }).Where(h => h.lw.CurrentOwnerRole == "AU" && h.lw.AuthorId == userId).Select(h => h.lw).ToList();
                if (au.Any())
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Author, true);
                else
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Author, false);

                var se = db.ListWorksViews.Join(subjExpertProjects, lw => lw.ProjectId, p => p, (lw, p) => new { lw, p }).Where(h => h.lw.CurrentOwnerRole == "SE").Select(h => h.lw).ToList();
                if (se.Any())
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.SubjectExpert, true);
                else
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.SubjectExpert, false);

                var ed = db.ListWorksViews.Join(editorProjects, lw => lw.ProjectId, p => p, (lw, p) => new { lw, p }).Where(h => h.lw.CurrentOwnerRole == "ED").Select(h => h.lw).ToList();
                if (ed.Any())
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Editor, true);
                else
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Editor, false);

                var le = db.ListWorksViews.Join(languageExpertProjects, lw => lw.ProjectId, p => p, (lw, p) => new { lw, p }).Where(h => h.lw.CurrentOwnerRole == "LE").Select(h => h.lw).ToList();
                if (le.Any())
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.LanguageExpert, true);
                else
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.LanguageExpert, false);

                // Union removes rows repeated across the role lists, using the view type's default
                // equality, before sorting by Id and then TypeId.
                var actual = pm.Union(au).Union(se).Union(ed).Union(le).OrderBy(p => p.Id).ThenBy(p => p.TypeId).ToList();
                // GenerateWorks re-sorts this by the absolute value of Id.
                var actualItems = GenerateWorks(actual, db);
                Log.WriteLog(LogLevel.Debug, "BrireVia.MainViewControls.MyWorksViewControl.UpdateData()", "Assigning data", null);
                // Button states enabled for the previous selection are cleared before the rows are
                // replaced.
                DisableRibbonBtns();
                // The ProjectTitle grouping is added only on the first fill, while DataContext is
                // still null, so later refreshes do not add it again.
                if (myWorksGrid.DataContext == null)
                    myWorksGrid.GroupDescriptors.Add(new GroupDescriptor() { Member = "ProjectTitle", DisplayContent = "Modulio projektas" });
                myWorksGrid.DataContext = actualItems;

                var pm1 = db.ListWorksViews.Select(lw => lw).ToList();
                var au1 = db.ListWorksViews.Select(lw => lw).ToList();
                var se1 = db.ListWorksViews.Select(lw => lw).ToList();
                var ed1 = db.ListWorksViews.Select(lw => lw).ToList();
                var le1 = db.ListWorksViews.Select(lw => lw).ToList();
                // Each source list is the whole view, so the all grid lists every ListWorksViews
                // row.
                var all = pm1.Union(au1).Union(se1).Union(ed1).Union(le1).OrderBy(p => p.Id).ThenBy(p => p.TypeId).ToList();
                var allItems = GenerateWorks(all, db);

                Log.WriteLog(LogLevel.Debug, "BrireVia.MainViewControls.MyWorksViewControl.UpdateData()", "Assigning data", null);
                DisableRibbonBtns();
                if (myWorksGridAll.DataContext == null)
                    myWorksGridAll.GroupDescriptors.Add(new GroupDescriptor() { Member = "ProjectTitle", DisplayContent = "Modulio projektas" });
                myWorksGridAll.DataContext = allItems;

                // Works of managed projects that are both ready to publish and already published.
                var manager1 = db.ListWorksViews.Join(manager, lw => lw.ProjectId, p => p, (lw, p) => new { lw, p })
                                                .Where(h => h.lw.IsPublished == true && h.lw.ReadyToPublish == true)
                                                .Select(h => h.lw).ToList();

                var publish = manager1.OrderBy(p => p.Id).ThenBy(p => p.TypeId).ToList();
                var publishItems = GenerateWorks(publish, db);

                Log.WriteLog(LogLevel.Debug, "BrireVia.MainViewControls.MyWorksViewControl.UpdateData()", "Assigning data", null);
                DisableRibbonBtns();
                if (myWorksGridPublish.DataContext == null)
                    myWorksGridPublish.GroupDescriptors.Add(new GroupDescriptor() { Member = "ProjectTitle", DisplayContent = "Modulio projektas" });
                myWorksGridPublish.DataContext = publishItems;

                // Works of managed projects that are ready but not yet published. With the list
                // above, this splits the managed ready works on IsPublished.
                var readyToPublish1 = db.ListWorksViews.Join(manager, lw => lw.ProjectId, p => p, (lw, p) => new { lw, p })
                                             .Where(h => h.lw.ReadyToPublish == true && h.lw.IsPublished == false)
                                             .Select(h => h.lw).ToList();

                var readyToPublish = readyToPublish1.OrderBy(p => p.Id).ThenBy(p => p.TypeId).ToList();
                var readyToPublishItems = GenerateWorks(readyToPublish, db);

                Log.WriteLog(LogLevel.Debug, "BrireVia.MainViewControls.MyWorksViewControl.UpdateData()", "Assigning data", null);
                DisableRibbonBtns();
                if (myWorksGridReadyToPublish.DataContext == null)
                    myWorksGridReadyToPublish.GroupDescriptors.Add(new GroupDescriptor() { Member = "ProjectTitle", DisplayContent = "Modulio projektas" });
                myWorksGridReadyToPublish.DataContext = readyToPublishItems;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "MyWorksViewControl.UpdateData()", "Error getting works", ex);
            }
        }

        /// <summary>
        /// Offline list with one row per local Works entry, so a part with several local copies
        /// appears more than once. Lock icons and owner-role titles are not available here, so
        /// LockImg stays unset and State is empty. Only the actual grid is filled, and no grouping
        /// is added.
        /// </summary>
        private void UpdateDataOffline()
        {
            List<MyWorksItem> items = new List<MyWorksItem>();
            SmartLdbContext ldb = new SmartLdbContext();
            List<Work> works = ldb.Works.ToList();
            foreach (Work item in works)
            {
                // Role codes are trimmed and upper-cased before matching. For example, " ed"
                // becomes "ED", which maps to Editor.
                OwnerRolesEnum curState = GetOwnerRole(item.CurrentOwnerRole.Trim().ToUpper());
                OwnerRolesEnum prevState = OwnerRolesEnum.Unknown;
                if (item.PreviousOwnerRole != null)
                    prevState = GetOwnerRole(item.PreviousOwnerRole.Trim().ToUpper());
                MyWorksItem it = new MyWorksItem()
                {
                    Id = item.PartID,
                    ScopeFrom = item.apimtisNuo,
                    ScopeTo = item.apimtisIki,
                    PartTitle = item.part_title,
                    TypeId = item.TypeID,
                    StartDate = item.start_date,
                    Overtimed = item.Overtimed,
                    GroupTitle = item.GroupTitle,
                    ActualAmont = item.ActualAmount,
                    Progress = item.Progress,
                    AuthorName = item.AuthorName,
                    CurrentOwnerRoleState = curState,
                    PreviousOwnerRoleState = prevState,
                    ProjectTitle = item.projectTitle,
                    PlanFinishDate = item.plan_finish_date,
                    State = "",
                    ImpName = item.ImpTitle
                };
                items.Add(it);
            }
            DisableRibbonBtns();
            // The grid's DataContext is cleared before the new list is assigned.
            myWorksGrid.DataContext = null;
            myWorksGrid.DataContext = items;
        }

        /// <summary>
        /// Converts view rows into list items: lock icon, owner-role title, role enums and overtime
        /// flag. A negative Id marks a text-media row, and a null Id becomes 0. The result is
        /// sorted by absolute Id, and OrderBy keeps the input order of ties. Example: input ids -5,
        /// 3, 5 come out as 3, -5, 5.
        /// </summary>
        private List<MyWorksItem> GenerateWorks(List<ListWorksView> items, SmartDbContext db)
        {
            var ownRoles = db.OwnerRoles.ToList();
            List<MyWorksItem> myItems = new List<MyWorksItem>();
            var currentUser = new int?(NsUserInfo.Id);

            SmartLdbContext ls = new SmartLdbContext();

            foreach (var item in items)
            {
                //lock
                string lockImg = null;
                // Lock icon rules. An unlocked part shows none. Green means this user holds the
                // lock and a local Works row exists for the id or its negative. Yellow means this
                // user holds it without such a row. Red means another user holds it. Example: part
                // 12, locked by this user, with a local Work for PartID -12, shows green.
                if (item.LockedById == null)
                {
                    lockImg = null;
                }
                else
                {
                    if (item.LockedById == currentUser)
                    {
                        if (ls.Works.Any(t => (t.PartID == item.Id) || (t.PartID == 0 - item.Id)))
                            lockImg = "/BrireVia;component/Images/Theme/MyWorks/lock_green.png";
                        else
                            lockImg = "/BrireVia;component/Images/Theme/MyWorks/lock_yellow.png";
                    }
                    else
                        lockImg = "/BrireVia;component/Images/Theme/MyWorks/lock_red.png";
                }

                string currentRole = string.Empty;
                // The current owner role's title is shown as State. It stays empty when the code
                // has no OwnerRoles row.
                var currState = ownRoles.Where(p => p.Code == item.CurrentOwnerRole).Select(p => new { p.TitleLT }).FirstOrDefault();
                if (currState != null) currentRole = currState.TitleLT;

                OwnerRolesEnum curState = GetOwnerRole(item.CurrentOwnerRole.Trim().ToUpper());
                OwnerRolesEnum prevState = OwnerRolesEnum.Unknown;
                if (item.PastOwnerRole != null)
                    prevState = GetOwnerRole(item.PastOwnerRole.Trim().ToUpper());

                //Overtimed
                bool overtimed = false;
                // Example: a planned finish on the 10th with a finish on the 12th is overtime. An
                // unfinished work while now is before the planned date is not. Without a planned
                // date a work is never overtime.
                if (item.PlanFinishDate != null)
                {
                    DateTime status = item.FinishDate == null ? DateTime.Now : item.FinishDate.Value;
                    DateTime plan = item.PlanFinishDate.Value;
                    if (status > plan)
                        overtimed = true;
                }

                MyWorksItem it = new MyWorksItem()
                    {
                        Id = item.Id ?? 0,
                        TypeId = item.TypeId,
                        IsTextMedia = (item.Id ?? 0) < 0 && item.Id != null,
                        PartTitle = item.PartTitle,
                        StartDate = item.StartDate,
                        Overtimed = overtimed,
                        ScopeFrom = item.AmountFrom,
                        ScopeTo = item.AmountTo,
                        ActualAmont = item.ActualAmont,
                        AuthorName = item.AuthorName,
                        Progress = item.Progress,
                        CurrentOwnerRoleState = curState,
                        PreviousOwnerRoleState = prevState,
                        GroupTitle = item.GroupTitle,
                        LockImg = lockImg,
                        ProjectTitle = item.ProjectTitle,
                        PlanFinishDate = item.PlanFinishDate,
                        State = currentRole,
                        ImpName = item.ImpementationName
                    };
                myItems.Add(it);
            }
            var res = myItems.OrderBy(p => p.Id > 0 ? p.Id : -p.Id).ToList();
            return res;
        }

        /// <summary>
        /// Maps the five role codes to the enum. Anything else, including "PU" and lower-case
        /// input, gives Unknown, which is why callers trim and upper-case first.
        /// </summary>
        private OwnerRolesEnum GetOwnerRole(string code)
        {
            switch (code)
            {
                case "PM": return OwnerRolesEnum.ProjectManager;
                case "AU": return OwnerRolesEnum.Author;
                case "SE": return OwnerRolesEnum.SubjectExpert;
                case "ED": return OwnerRolesEnum.Editor;
                case "LE": return OwnerRolesEnum.LanguageExpert;
            }
            return OwnerRolesEnum.Unknown;
        }

        /// <summary>
        /// Set from outside; the control only stores and returns the value.
        /// </summary>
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

        /// <summary>
        /// This view has no ribbon tab of its own, so IViewControl's TabControl is null.
        /// </summary>
        public Telerik.Windows.Controls.RadRibbonTab TabControl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the selection of the grid behind the visible tab. With no tab or an unknown tag,
        /// it falls back to the actual grid.
        /// </summary>
        private object GetSelectedGridItem()
        {
            var tabItem = worksTabs.SelectedItem as TabItem;
            if (tabItem != null)
            {
                if ((string)tabItem.Tag == "actual")
                {
                    return myWorksGrid.SelectedItem;
                }
                else if ((string)tabItem.Tag == "all")
                {
                    return myWorksGridAll.SelectedItem;
                }
                else if ((string)tabItem.Tag == "publish")
                {
                    return myWorksGridPublish.SelectedItem;
                }
                else if ((string)tabItem.Tag == "readytopublish")
                {
                    return myWorksGridReadyToPublish.SelectedItem;
                }
            }
            return myWorksGrid.SelectedItem;
        }

        /// <summary>
        /// The list holds nothing to save, so NeedToSave is always false and DoSave does nothing.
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

        /// <summary>
        /// Every selection change first disables all workflow buttons, then enables only those
        /// valid for the new row's owner roles. Offline, and for text-media rows, none stay
        /// enabled. Example: a row owned by PM whose previous role was Author enables PM_toAuthor
        /// and PM_toSE.
        /// </summary>
        private void worksGrid_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            DisableRibbonBtns();
            if (Global.IsOffline) return;
            if (e.AddedItems.OfType<object>().Any())
            {
                MyWorksItem it = e.AddedItems.OfType<object>().FirstOrDefault() as MyWorksItem;
                if (it != null)
                {
                    if (it.IsTextMedia)
                    {
                        DisableRibbonBtns();
                        return;
                    }
                }
                // The role states are read through IWorkflowItem, so a row that does not implement
                // it enables nothing.
                var item = e.AddedItems.OfType<object>().FirstOrDefault() as IWorkflowItem;
                if (item != null)
                {
                    if (item.CurrentOwnerRoleState == OwnerRolesEnum.ProjectManager)
                    {
                        if (item.PreviousOwnerRoleState == OwnerRolesEnum.Unknown || item.PreviousOwnerRoleState == OwnerRolesEnum.Author)
                        {
                            Global.ChangeMyWorksBtnState(MyWorksBtns.PM_toAuthor, true);
                        }
                        if (item.PreviousOwnerRoleState == OwnerRolesEnum.Author)
                        {
                            Global.ChangeMyWorksBtnState(MyWorksBtns.PM_toSE, true);
                        }
                        if (item.PreviousOwnerRoleState == OwnerRolesEnum.LanguageExpert)
                        {
                            // Publishing is offered only after language review, and only for a
                            // part that exists and is not yet published. This is the one rule here
                            // that queries the server.
                            SmartDbContext db = new SmartDbContext(false);
                            var part = db.PriemoneParts.Where(t => t.ID == item.Id).FirstOrDefault();
                            if (part == null || part.IsPublished)
                            {
                                Global.ChangeMyWorksBtnState(MyWorksBtns.PM_toPublish, false);
                            }
                            else
                            {
                                Global.ChangeMyWorksBtnState(MyWorksBtns.PM_toPublish, true);
                            }
                        }
                    }
                    if (item.CurrentOwnerRoleState == OwnerRolesEnum.Author)
                    {
                        Global.ChangeMyWorksBtnState(MyWorksBtns.AU_toApprove, true);
                    }
                    if (item.CurrentOwnerRoleState == OwnerRolesEnum.SubjectExpert)
                    {
                        Global.ChangeMyWorksBtnState(MyWorksBtns.SE_toApprove, true);
                        Global.ChangeMyWorksBtnState(MyWorksBtns.SE_toReturn, true);
                    }
                    if (item.CurrentOwnerRoleState == OwnerRolesEnum.Editor)
                    {
                        Global.ChangeMyWorksBtnState(MyWorksBtns.ED_toApprove, true);
                        Global.ChangeMyWorksBtnState(MyWorksBtns.ED_toReturn, true);
                    }
                    if (item.CurrentOwnerRoleState == OwnerRolesEnum.LanguageExpert)
                    {
                        Global.ChangeMyWorksBtnState(MyWorksBtns.LE_toApprove, true);
                        Global.ChangeMyWorksBtnState(MyWorksBtns.LE_toReturn, true);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a row's workflow history, newest first, the first time its details are about to
        /// open, that is while visibility is still Collapsed. The result is cached in
        /// WorkflowHistoryList so later openings do not query again. Offline nothing is loaded.
        /// </summary>
        private void worksGrid_RowDetailsVisibilityChanging(object sender, Telerik.Windows.Controls.GridView.RowDetailsVisibilityChangingEventArgs e)
        {
            if (e.Row == null) return;
            MyWorksItem item = (e.Row.Item as MyWorksItem);
            if (!Global.IsOffline && item != null && e.Row.DetailsVisibility == System.Windows.Visibility.Collapsed)
            {
                if (item.WorkflowHistoryList != null)
                    return;
                SmartDbContext db = new SmartDbContext(false);
                List<WorkflowHistoryItem> items = new List<WorkflowHistoryItem>();
                var wfh = db.ListWorkflowHistories.Where(t => t.PartID == item.Id).OrderByDescending(p => p.ActionDateTime).ToList();
                foreach (var w in wfh)
                {
                    WorkflowHistoryItem wfhi = new WorkflowHistoryItem()
                    {
                        Id = item.Id,
                        DateAndTime = w.ActionDateTime,
                        UserFullName = w.Full_name,
                        FromRole = w.TitleFrom,
                        ToRole = w.TitleTo,
                        ApprovedOrReturned = w.ApproveString,
                        Comment = w.Comments,
                        CurrentOwnerRoleState = item.CurrentOwnerRoleState,
                        PreviousOwnerRoleState = item.PreviousOwnerRoleState
                    };
                    items.Add(wfhi);
                }
                item.WorkflowHistoryList = items;
            }
        }

        /// <summary>
        /// Tab switch rules. On the actual tab all five role groups are enabled, whichever ones
        /// UpdateDataOnline found works for. On every other tab the groups are disabled and the
        /// edit button is relabeled to match the read-only open those tabs get in
        /// Global_OpenWorkEvent.
        /// </summary>
        void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var tabItem = (sender as TabControl).SelectedItem as TabItem;
            if (tabItem != null)
            {
                if ((string)tabItem.Tag == "actual")
                {
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Author, true);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.ProjectManager, true);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Editor, true);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.LanguageExpert, true);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.SubjectExpert, true);
                    Global.RenameMyWorkButton(MyWorksBtns.Edit, "Redaguoti");
                }
                else if ((string)tabItem.Tag == "all")
                {
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Author, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.ProjectManager, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Editor, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.LanguageExpert, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.SubjectExpert, false);
                    Global.RenameMyWorkButton(MyWorksBtns.Edit, "Peržiūrėti");
                }
                else if ((string)tabItem.Tag == "publish")
                {
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Author, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.ProjectManager, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Editor, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.LanguageExpert, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.SubjectExpert, false);
                    Global.RenameMyWorkButton(MyWorksBtns.Edit, "Peržiūrėti");
                }
                else if ((string)tabItem.Tag == "readytopublish")
                {
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Author, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.ProjectManager, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.Editor, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.LanguageExpert, false);
                    Global.ChangeMyWorksBtnGroupState(MyWorksBtnsGroups.SubjectExpert, false);
                    Global.RenameMyWorkButton(MyWorksBtns.Edit, "Peržiūrėti");
                }
            }
        }


        /// <summary>
        /// Turns off every role workflow button. The selection handler and each grid fill call this
        /// before enabling anything.
        /// </summary>
        private void DisableRibbonBtns()
        {
            Global.ChangeMyWorksBtnState(MyWorksBtns.AU_toApprove, false);
            Global.ChangeMyWorksBtnState(MyWorksBtns.ED_toApprove, false);
            Global.ChangeMyWorksBtnState(MyWorksBtns.ED_toReturn, false);
            Global.ChangeMyWorksBtnState(MyWorksBtns.LE_toApprove, false);
            Global.ChangeMyWorksBtnState(MyWorksBtns.LE_toReturn, false);
            Global.ChangeMyWorksBtnState(MyWorksBtns.PM_toAuthor, false);
            Global.ChangeMyWorksBtnState(MyWorksBtns.PM_toPublish, false);
            Global.ChangeMyWorksBtnState(MyWorksBtns.PM_toSE, false);
            Global.ChangeMyWorksBtnState(MyWorksBtns.SE_toApprove, false);
            Global.ChangeMyWorksBtnState(MyWorksBtns.SE_toReturn, false);
        }
    }
}
