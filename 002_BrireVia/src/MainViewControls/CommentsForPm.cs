/*
 * Lists the comments in every project where the signed-in user is a project manager, lets that
 * user mark a comment as resolved, and opens the commented document at that comment. UpdateData
 * fills the grid from the database, and two global events from elsewhere either reload the list or
 * open the document for the selected row. Opening takes the part's LockedBy field as a lock,
 * downloads the newest document file, and builds the topic tree and the comment reply tree. It
 * then records the local copy and a workflow history entry and hands the document to a new
 * WorkViewControl tab. Each failure path after the lock is taken releases it again, except the
 * catch block, which only logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelvoNex.Helpers.Base;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using TELNOTIA;
using SYVORA;
using SOLVALIN.xDocControl;
using System.Windows.Interop;

namespace BrireVia.MainViewControls
{
    /// <summary>
    /// Interaction logic for CommentsForPm.xaml
    /// </summary>
    public partial class CommentsForPm : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// Set by the first Loaded. WPF can raise Loaded again when the control re-enters the
        /// visual tree, and this flag keeps the list from reloading each time.
        /// </summary>
        private bool _initControlCalled = false;

        public CommentsForPm()
        {
            InitializeComponent();
            // Both handlers are attached to static events on Global for the lifetime of the
            // control, and nothing in this class detaches them.
            Global.OpenDocForPMCommentEvent += new OpenDocForPMCommentHandler(Global_OpenDocForPMCommentEvent);
            Global.RefreshPMCommentEvent += new RefreshPMCommentsHandler(Global_RefreshPMCommentEvent);
            this.Loaded += new RoutedEventHandler(CommentsForPm_Loaded);
            TelvoNex.HelpProvider.Help.SetKeyword(this, "aktualkoment");
        }

        private void CommentsForPm_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initControlCalled)
                return;
            _initControlCalled = true;
            UpdateData();
        }

        /// <summary>
        /// Unlike Loaded, this path has no once-only guard, so every raised event requeries the
        /// database and rebinds the grid.
        /// </summary>
        private void Global_RefreshPMCommentEvent()
        {
            UpdateData();
        }

        /// <summary>
        /// Places a reply under the comment whose Guid equals its ParentGuid. Top-level items are
        /// checked directly first, and then each item's whole subtree is searched before moving on
        /// to the next top-level item.
        /// </summary>
        private List<xDocComment> AddCommentToParent(xDocComment comm, List<xDocComment> commColl)
        {
            foreach (var c in commColl)
            {
                if (c.Guid == comm.ParentGuid)
                {
                    c.ChildComment.Add(comm);
                    return commColl;
                }
                else
                {
                    bool result = AddCommentToChildInDocument(c, comm);
                    if (result)
                        return commColl;
                }
            }
            // If no comment in the forest carries the parent Guid, the reply is silently not
            // placed anywhere. The same list instance is returned in every case, so callers can
            // simply reassign it.
            return commColl;
        }

        /// <summary>
        /// Depth-first search below one comment. It returns true as soon as the reply has been
        /// appended to a matching descendant, so the search stops at the first match.
        /// </summary>
        private bool AddCommentToChildInDocument(xDocComment comment, xDocComment comm)
        {
            if (comment.ChildComment != null && comment.ChildComment.Any())
            {
                // Every child at each level is followed until the parent is found. If none
                // matches, the method returns false.
                foreach (var child in comment.ChildComment)
                {
                    if (child.Guid == comm.ParentGuid)
                    {
                        child.ChildComment.Add(comm);
                        return true;
                    }
                    if (AddCommentToChildInDocument(child, comm))
                        return true;
                }
                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the children of the part's topic node, sorted by number, as xDocPartTopic items
        /// for the document. The part's topic node is created first if it is missing.
        /// </summary>
        private ObservableCollection<xDocPartTopic> xDoc_BuildTopicTree(int partId)
        {
            ObservableCollection<xDocPartTopic> root = new ObservableCollection<xDocPartTopic>();

            var entityPartCheck = new SmartDbContext(false);
            var part = entityPartCheck.PriemoneParts.FirstOrDefault(t => t.ID == partId);
            // A part without a topic node gets one. If the part's group also has no topic node,
            // one is created for the group first, and the part node is placed beneath it.
            if (part.TopicTreeID == null)
            {
                var projPart = entityPartCheck.Priemones.FirstOrDefault(t => t.id == part.grupe_ID);
                if (projPart.TopicTreeID == null)
                {
                    projPart.TopicTree = new TopicTree()
                    {
                        GuidID = Guid.NewGuid().ToString(),
                        TopicTitle = projPart.Title,
                        TopicNumber = "0",
                        ParentID = null
                    };
                }

                // The new part node always gets number "1", no matter how many siblings already
                // sit under the group node.
                TopicTree newPart = new TopicTree()
                {
                    GuidID = Guid.NewGuid().ToString(),
                    TopicTitle = part.part_title,
                    TopicNumber = "1"
                };
                projPart.TopicTree.TopicTree1.Add(newPart);

                part.TopicTree = newPart;
                // A single SaveChanges stores the group node, the part node and the part's link to
                // it together.
                entityPartCheck.SaveChanges();
            }
            // The dots are removed and the rest is compared as a number, so "1.2" becomes 12 and
            // "1.3" becomes 13. Only the node's children are returned, so a node created just
            // above yields an empty collection.
            root = x_Doc_GetChildren(part.TopicTree.TopicTree1.OrderBy(t => Int64.Parse(t.TopicNumber.Replace(".", ""))).ToList());

            return root;
        }

        /// <summary>
        /// Recursively converts topic nodes, sorting each level with the same dot-stripping numeric
        /// key as the caller.
        /// </summary>
        private ObservableCollection<xDocPartTopic> x_Doc_GetChildren(IEnumerable<TopicTree> childs)
        {
            ObservableCollection<xDocPartTopic> root = new ObservableCollection<xDocPartTopic>();
            Guid t;
            foreach (var child in childs)
            {
                // An unparseable GuidID falls back to the default Guid value instead of throwing.
                if (!Guid.TryParse(child.GuidID, out t))
                    t = new Guid();
                xDocPartTopic item = new xDocPartTopic()
                {
                    DepthLevel = GetChildDepth(1, child),
                    TopicHeader = child.TopicTitle,
                    Number = child.TopicNumber,
                    ID = child.ID,
                    GUID = t,
                    PartsTopics = x_Doc_GetChildren(child.TopicTree1.OrderBy(c => Int64.Parse(c.TopicNumber.Replace(".", ""))).ToList())
                };
                root.Add(item);
            }
            return root;
        }

        /// <summary>
        /// Builds the comment author identity for the part. Any field that cannot be found stays at
        /// its default, the failure is logged, and the partly filled user is still returned.
        /// </summary>
        private xDocUser CurrentUser(int partId)
        {
            xDocUser user = new xDocUser();
            // Offline, the identity comes from the local database row for this part that is
            // flagged IsCurrent.
            if (Global.IsOffline)
            {
                SmartLdbContext ldb = new SmartLdbContext();

                var currentWU = ldb.WorkUsers.FirstOrDefault(t => t.PartID == partId && t.IsCurrent);

                var wUsers = ldb.WorkUsers.Where(t => t.PartID == partId).ToList();
                if (currentWU != null)
                {
                    user.Id = currentWU.UserID;
                    user.Name = currentWU.Name;
                    user.RoleId = currentWU.RoleCode;
                    user.RoleName = currentWU.RoleName;
                }
                else
                {
                    TelvoNex.Log.WriteLog(TelvoNex.LogLevel.Error, "CommentsForPm.CurrentUser(...)", "No work user for part id " + partId + " found in local DB");
                }
            }
            else
            {
                // Online, the id and name come from the signed-in session. The role, however, is
                // the part's current owner role, not a role stored for the user.
                user.Id = TelvoNex.SystemInfo.NsUserInfo.Id;
                user.Name = TelvoNex.SystemInfo.NsUserInfo.UserFullName;

                SmartDbContext ent = new SmartDbContext(false);

                var currentRoleCode = ent.PriemoneParts.FirstOrDefault(t => t.ID == partId);
                if (currentRoleCode != null)
                {
                    user.RoleId = currentRoleCode.CurrentOwnerRole;

                    var userRole = ent.OwnerRoles.FirstOrDefault(t => t.Code == currentRoleCode.CurrentOwnerRole);
                    if (userRole != null)
                        user.RoleName = userRole.TitleLT;
                    else
                    {
                        TelvoNex.Log.WriteLog(TelvoNex.LogLevel.Error, "CommentsForPm.CurrentUser(...)", "No owner role for part id " + partId + " found");
                    }
                }
                else
                {
                    TelvoNex.Log.WriteLog(TelvoNex.LogLevel.Error, "CommentsForPm.CurrentUser(...)", "No current role code for part id " + partId + " found");
                }

            }

            return user;
        }

        /// <summary>
        /// Same creation of missing group and part nodes as xDoc_BuildTopicTree, but the result is
        /// built as xDocContentItem objects, and the children are kept in database order without
        /// sorting.
        /// </summary>
        private List<SOLVALIN.xDocContentItem> BuildTopicTree(int partId)
        {
            List<SOLVALIN.xDocContentItem> root = new List<SOLVALIN.xDocContentItem>();

            var entityPartCheck = new SmartDbContext(false);
            var part = entityPartCheck.PriemoneParts.FirstOrDefault(t => t.ID == partId);
            if (part.TopicTreeID == null)
            {
                var projPart = entityPartCheck.Priemones.Where(t => t.id == part.grupe_ID).FirstOrDefault();
                if (projPart.TopicTreeID == null)
                {
                    projPart.TopicTree = new TopicTree()
                    {
                        GuidID = Guid.NewGuid().ToString(),
                        TopicTitle = projPart.Title,
                        TopicNumber = "0",
                        ParentID = null
                    };
                }

                TopicTree newPart = new TopicTree()
                {
                    GuidID = Guid.NewGuid().ToString(),
                    TopicTitle = part.part_title,
                    TopicNumber = "1"
                };
                projPart.TopicTree.TopicTree1.Add(newPart);

                part.TopicTree = newPart;
                entityPartCheck.SaveChanges();
            }

            root = GetChildren(part.TopicTree.TopicTree1);

            return root;
        }

        /// <summary>
        /// Adds one for each TopicTree2 link followed until a null link is reached. For example, a
        /// node whose TopicTree2 has no TopicTree2 of its own gives depth 2.
        /// </summary>
        private int GetChildDepth(int level, TopicTree tree)
        {
            if (tree.TopicTree2 != null)
                return GetChildDepth(level + 1, tree.TopicTree2);
            return level;
        }

        /// <summary>
        /// Recursive conversion; each item's ChildsList holds its converted TopicTree1 children.
        /// </summary>
        private List<SOLVALIN.xDocContentItem> GetChildren(IEnumerable<TopicTree> childs)
        {
            List<SOLVALIN.xDocContentItem> root = new List<SOLVALIN.xDocContentItem>();
            foreach (var child in childs)
            {
                SOLVALIN.xDocContentItem item = new SOLVALIN.xDocContentItem()
                {
                    DepthLevel = GetChildDepth(1, child),
                    Title = child.TopicTitle,
                    Number = child.TopicNumber,
                    Id = child.ID,
                    GuidId = child.GuidID,
                    ChildsList = GetChildren(child.TopicTree1)
                };
                root.Add(item);
            }
            return root;
        }

        /// <summary>
        /// Opens the text work of the selected comment read-only, scrolled to the comment. The
        /// part is locked for the review (WorkViewControl releases it on close), the newest
        /// document file is downloaded into a fresh local copy, and the comments are built into
        /// their reply tree.
        /// </summary>
        private void Global_OpenDocForPMCommentEvent()
        {
            // The event carries no data, so the comment to open is whatever row is currently
            // selected in this grid.
            var comment = CommentsGrid.SelectedItem as CommentItem;
            if (comment == null)
                return;
            // If the part is already open, its existing tab is brought forward instead of opening
            // and locking the part a second time.
            if (Global.IsDocInList(comment.PartId))
            {
                string tabId = Global.GetDocControlId(comment.PartId);
                if (tabId != null) Global.SelectTab(tabId);
                return;
            }
            try
            {
                var userId = TelvoNex.SystemInfo.NsUserInfo.Id;
                var db = new SmartDbContext(false);
                var part = db.PriemoneParts.FirstOrDefault(t => t.ID == comment.PartId);
                if (part == null)
                    return;
                // Any non-null LockedBy blocks opening, including a lock held by the current user.
                if (part.LockedBy != null)
                {
                    MessageBox.Show("Su darbu dirba kitas vartotojas. Atidaryti negalima", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Only the highest Version is downloaded, and its TrackChanges flag becomes the
                // document's setting.
                var docFile = db.DocFiles.Where(t => t.PartID == part.ID).OrderByDescending(t => t.Version).FirstOrDefault();
                if (docFile == null)
                {
                    MessageBox.Show("Dokumentas dar nesukurtas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The lock is saved before the download, so other users see the part as locked
                // while the file is being fetched.
                part.LockedBy = userId;
                db.SaveChanges();

                // Files are named by a fresh Guid under Documents\<client code> next to the
                // running assembly, giving <guid>.xaml, <guid>.meta and <guid>.media. Each open
                // therefore makes a new local copy.
                var docFolder = string.Format("{0}\\{1}\\{2}", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Documents", TelvoNex.SystemInfo.NsUserInfo.VcClientCode);
                var fileGuid = Guid.NewGuid();
                var doc = new xDoc()
                {
                    PartId = part.ID,
                    Title = part.part_title,
                    FileGuid = fileGuid,
                    FilePath = string.Format("{0}\\{1}.xaml", docFolder, fileGuid),
                    MetaPath = string.Format("{0}\\{1}.meta", docFolder, fileGuid),
                    MediaPath = string.Format("{0}\\{1}.media", docFolder, fileGuid),
                    Version = docFile.Version,
                    IsTrackChangesEnabled = docFile.TrackChanges,
                    User = CurrentUser(part.ID),
                    PartsTopics = xDoc_BuildTopicTree(part.ID)
                };
                // MediaPath is created as a folder, not a file.
                System.IO.Directory.CreateDirectory(doc.MediaPath);

                var downloadForm = new BrireVia.Forms.DocFileDownloadForm(doc.FilePath, docFile.ID);
                downloadForm.ShowDialog();
                // A failed download releases the lock before the error message, so the part can be
                // opened again.
                if (!downloadForm.Success)
                {
                    part.LockedBy = null;
                    db.SaveChanges();
                    MessageBox.Show("Klaida parsiunčiant dokumentą. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Root comments first, so every reply finds its parent already in the tree.
                var comments = new List<xDocComment>();
                // Users starts with the current user, and one entry is added per comment, so an
                // author of several comments appears several times.
                doc.Users = new List<xDocUser> { doc.User };
                foreach (var comm in part.Comments.Where(t => !t.IsDeleted).OrderByDescending(p => p.ParentGuid == null).ToList())
                {
                    var author = new xDocUser(comm.UserID, comm.User.Full_name, comm.UserRoleCode, comm.UserRoleName);
                    doc.Users.Add(author);
                    var xcomm = new xDocComment()
                    {
                        Id = comm.ID,
                        Author = author,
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
                    if (string.IsNullOrEmpty(xcomm.ParentGuid))
                        comments.Add(xcomm);
                    else
                        comments = AddCommentToParent(xcomm, comments);
                }
                doc.PartsComments = new ObservableCollection<xDocComment>(comments);

                // The local copy is recorded so that closing the review removes its files.
                var ldb = new SmartLdbContext();
                // The local Work row keeps the file paths and version of this copy, linked to the
                // part and the user.
                ldb.Works.Add(new Work()
                {
                    PartID = part.ID,
                    TypeID = 1,
                    part_title = part.part_title,
                    CurrentOwnerRole = part.CurrentOwnerRole,
                    PreviousOwnerRole = part.PastOwnerRole ?? string.Empty,
                    projectTitle = comment.ProjectTitle,
                    GroupTitle = comment.GroupTitle,
                    ImpTitle = comment.ImpTitle,
                    LocalFilePath = doc.FilePath,
                    MetaFilePath = doc.MetaPath,
                    MediaFilePath = doc.MediaPath,
                    FileGuid = fileGuid.ToString(),
                    Version = doc.Version,
                    UserId = userId
                });
                ldb.SaveChanges();

                // The entry records the opening without moving the part, since InRole and ToRole
                // are the same role.
                db.WorkflowHistories.Add(new WorkflowHistory()
                {
                    PartID = part.ID,
                    UserID = userId,
                    InRole = part.CurrentOwnerRole,
                    ToRole = part.CurrentOwnerRole,
                    Comments = "Atidaryta peržiūrai",
                    ActionDateTime = DateTime.Now,
                    Approve = true
                });
                db.SaveChanges();

                // The document is passed with true and the comment id, so the work view can be
                // positioned at that comment.
                var workControl = new BrireVia.ViewControls.WorkViewControl(doc, true, (int)comment.CommentId);
                if (!workControl.LoadSuccess)
                {
                    // The review could not be shown: its local copy is dropped and the lock released.
                    var cleanLdb = new SmartLdbContext();
                    // Every local Work row for the part is removed, not only the one added above.
                    foreach (var work in cleanLdb.Works.Where(t => t.PartID == part.ID).ToList())
                        cleanLdb.Works.Remove(work);
                    cleanLdb.SaveChanges();
                    part.LockedBy = null;
                    db.SaveChanges();
                    return;
                }
                // Registering the control with the part id is what lets a later open of this part
                // find the existing tab.
                string ctrlId = Global.AddCustomViewControl(workControl);
                Global.AddDocToList(ctrlId, part.ID);
                Global.ShowCustomControl(ctrlId);
            }
            catch (Exception ex)
            {
                // Errors are only logged, with no message to the user; a lock set before the
                // exception stays in place.
                TelvoNex.Log.WriteLog(TelvoNex.LogLevel.Error, "CommentsForPm.Global_OpenDocForPMCommentEvent()", "Error openning document at comment", ex);
            }
        }

        public string ControlId
        { get; set; }

        /// <summary>
        /// Rebuilds the grid from the database. The list covers comments from every project where
        /// the current user has IsProjectManager set, with one query per project.
        /// </summary>
        private void UpdateData()
        {
            var commentList = new List<CommentItem>();
            var entity = new SmartDbContext(false);

            var userId = TelvoNex.SystemInfo.NsUserInfo.Id;
            var userProjects = entity.j_project_users.Where(t => t.User_ID == userId && t.IsProjectManager == true);
            var userProjectsId = userProjects.Select(t => t.project_ID).ToList();
            foreach (var projectId in userProjectsId)
            {
                // The join with Comments drops rows whose comment is marked deleted. The result
                // keeps the list rows, not the comments.
                var comments = entity.ListCommentsForPMs
                    .Join(entity.Comments, t => t.CommentId, m => m.ID, (t, m) => new { t, m })
                    .Where(fff =>
                        fff.t.ProjectId == projectId &&
                        fff.m.IsDeleted == false).Select(t => t.t).ToList();
                                   
                foreach (var c in comments)
                {
                    // A null PartId becomes 0 in the row.
                    CommentItem ci = new CommentItem()
                    {
                        CommentId = c.CommentId,
                        CommentAuthor = c.UserFullName,
                        ProjectId = c.ProjectId,
                        CommentText = c.CommentsText,
                        ProjectTitle = c.ProjectTitle,
                        GroupTitle = c.GroupTitle,
                        ImpTitle = c.ImplementationTitle,
                        PartTitle = c.PartTitle,
                        PartId = c.PartId ?? 0
                    };
                    commentList.Add(ci);
                }
            }      
            // Clearing ItemsSource first makes the grid rebind even when the new list has the same
            // contents.
            CommentsGrid.ItemsSource = null;
            CommentsGrid.ItemsSource = commentList;
        }

        /// <summary>
        /// This view adds no ribbon tab.
        /// </summary>
        public Telerik.Windows.Controls.RadRibbonTab TabControl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The view holds no unsaved state, so NeedToSave always reports false.
        /// </summary>
        public bool NeedToSave
        {
            get { return false; }
        }

        public void DoSave()
        {
            throw new NotImplementedException();
        }

        private void resolvedBtn_Click(object sender, RoutedEventArgs e)
        {
            // Each grid row's button has that row's CommentItem as its DataContext.
            var comment = ((System.Windows.Controls.Button)sender).DataContext as CommentItem;
            if (comment != null)
            {
                var entity = new SmartDbContext(false);
                var c = entity.Comments.FirstOrDefault(t => t.ID == comment.CommentId);
                if (c != null)
                {
                    // Only PMResolved changes. The grid is then reloaded so that it shows the new
                    // state.
                    c.PMResolved = true;
                    entity.SaveChanges();
                    UpdateData();
                }
            }
        }
    }
}
