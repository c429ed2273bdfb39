/*
 * Hosts the editor for one project: a WPF user control that loads or creates a Project entity
 * through its own SmartDbContext, builds a Telerik ribbon tab whose groups and buttons bind to a
 * shared RibbonButtonsStates object, and swaps sub views into subViewContainer as menu panels
 * become visible. The sub views are Members, ProjectInfo, ProjectPlan and a per-group
 * LearningParts view. The edit handlers copy the selected entity into a scratch object, show a
 * modal form, and only when the form reports NeedToSave copy the fields back, refresh the affected
 * view and set NeedToSave on this control. Deletions set IsDeleted flags instead of removing rows,
 * and the lists filter on that flag. Nothing reaches the database until DoSave calls SaveChanges,
 * from the save button or from the global save-all event. The constructor subscribes to three
 * static Global events, and the close button detaches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using BrireVia.CustomControls;
using BrireVia.Forms;
using BrireVia.ViewControls.SubViews.Project;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using TelvoNex.SystemInfo;
using Galvetix.Base.Utils;
using TelvoNex.Helpers;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.RibbonView;

namespace BrireVia.ViewControls
{
    /// <summary>
    /// Interaction logic for ProjectViewControl.xaml
    /// </summary>
    public partial class ProjectViewControl : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// Ribbon tab owned by this control. CreateTab fills it once, and TabControl hands the same
        /// instance to the host, so button state changes made later show up on it without
        /// rebuilding.
        /// </summary>
        private readonly RadRibbonTab _tab;
        /// <summary>
        /// Identifier assigned by the host. The setter copies it into the tab's Tag, and the save
        /// and close handlers pass it to Global so the host can match the project entry and the
        /// open control.
        /// </summary>
        private string _controlId;
        /// <summary>
        /// One state object shared by every binding made through GetStateBinding and handed to
        /// Members and LearningParts. Any holder that changes a flag changes the enabled state of
        /// the bound ribbon element, with no direct reference to that element.
        /// </summary>
        private readonly RibbonButtonsStates _ribbonBtnsState;
        /// <summary>
        /// A single context for the lifetime of the control. The project and everything reached
        /// from it are tracked here, so the one SaveChanges call in DoSave writes every pending
        /// edit, soft delete and addition in the graph at once.
        /// </summary>
        private readonly SmartDbContext _db;
        /// <summary>
        /// Root of the edited graph. For an opened project it is the entity tracked by _db; for a
        /// new or copied project it is an object with ID 0 that DoSave adds to the context on the
        /// first save.
        /// </summary>
        private Project _entityProject;
        /// <summary>
        /// Sub views keyed by the same strings used as menu panel Tags: "Members", "ProjectInfo"
        /// and "ProjectPlan". The learning parts section is not stored here; its view lives in
        /// _learningImpView.
        /// </summary>
        private readonly Dictionary<string, NsUserControlBase> _subControls;
        /// <summary>
        /// LearningParts view for the group selected in learningPartsListBox. It is null while
        /// another section is shown, and the implementation and part handlers read their current
        /// selection from it.
        /// </summary>
        private LearningParts _learningImpView;

        /// <summary>
        /// projectId 0 creates a new project; a non-zero id opens that project, or with copy true
        /// builds an unsaved duplicate of it. The order is required: InitializeComponent must run
        /// before any named element is used, _entityProject must exist before the title and
        /// NeedToSave are set, and CreateTab and LoadSubViews read _entityProject and
        /// _ribbonBtnsState. An exception in these steps is logged and leaves a partly built
        /// control, while the subscription after the try still happens.
        /// </summary>
        public ProjectViewControl(int projectId, bool copy = false)
        {
            _tab = new RadRibbonTab();
            _ribbonBtnsState = new RibbonButtonsStates();
            _db = new SmartDbContext(false);
            _subControls = new Dictionary<string, NsUserControlBase>();

            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", string.Format("ProjectViewControl created with project ID {0}", projectId));

            try
            {
                // Creates the named XAML elements, such as learningPartsListBox and
                // subViewContainer, that the refresh and sub view steps below use.
                InitializeComponent();

                // Subscribed before the project is loaded, so a global save-all reaches this
                // control even if a later step throws; closeBtn_Click removes this handler again.
                Global.SaveAllUnsavedEvent += Global_SaveAllUnsavedEvent;

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", "Reseting ribbon states");
                // Starts with all four section groups of the ribbon disabled;
                // menuStackPanel_IsVisibleChanged enables one of them when a section panel is
                // shown.
                ResetRibbonStates();

                if(projectId != 0)
                {
                    if(copy)
                    {
                        // Copy path: the source project is read through the same context, and
                        // every object built below is new and unattached. The source therefore
                        // stays unchanged, and the copy is inserted as new rows when DoSave adds
                        // it. If no project has this id, project is null and the next property
                        // access throws into the outer catch.
                        var project = _db.Projects.FirstOrDefault(t => t.ID == projectId);
                        _entityProject = new Project
                        {
                            Title = project.Title,
                            Description = project.Description,
                            start_date = project.start_date,
                            finish_date = project.finish_date,
                            plan_finish_date = project.plan_finish_date
                        };

                        // Copies each membership, including those flagged IsDeleted, with the same
                        // role flags. The User reference is shared with the source membership
                        // rather than copied.
                        foreach (var user in project.j_project_users)
                        {
                            var projectUser = new j_project_users
                            {
                                User = user.User,
                                User_ID = user.User_ID,
                                IsProjectManager = user.IsProjectManager,
                                IsAuthor = user.IsAuthor,
                                IsSubjectExpert = user.IsSubjectExpert,
                                IsEditor = user.IsEditor,
                                IsLanguageExpert = user.IsLanguageExpert,
                                IsDeleted = user.IsDeleted
                            };

                            _entityProject.j_project_users.Add(projectUser);
                        }

                        // Copies each group and its Priemones field by field into new objects.
                        // IsDeleted values carry over, so deleted groups and items are copied too
                        // and stay hidden by the same filters as in the source.
                        foreach (var learningImp in project.PriemoneGroups)
                        {
                            var newLearningImp = new PriemoneGroup();
                            newLearningImp.Title = learningImp.Title;
                            newLearningImp.type_id = learningImp.type_id;
                            newLearningImp.nr = learningImp.nr;
                            newLearningImp.IsDeleted = learningImp.IsDeleted;

                            foreach (var part in learningImp.Priemones)
                            {
                                var newLearningPart = new Priemone
                                {
                                    Title = part.Title,
                                    Multi_authors = part.Multi_authors,
                                    redaktor_ID = part.redaktor_ID,
                                    Language_ID = part.Language_ID,
                                    finished = part.finished,
                                    finish_date = part.finish_date,
                                    start_date = part.start_date,
                                    description = part.description,
                                    plan_finish_date = part.plan_finish_date,
                                    projectID = part.projectID,
                                    tipasID = part.tipasID,
                                    apimtysTipasID = part.apimtysTipasID,
                                    apimtysNuo = part.apimtysNuo,
                                    apimtysIki = part.apimtysIki,
                                    lenteliuNuo = part.lenteliuNuo,
                                    LenteliuIki = part.LenteliuIki,
                                    pavNuo = part.pavNuo,
                                    pavIki = part.pavIki,
                                    videoNuo = part.videoNuo,
                                    videoIki = part.videoIki,
                                    audioNuo = part.audioNuo,
                                    audioIki = part.audioIki,
                                    templateFileID = part.templateFileID,
                                    pav_lentele = part.pav_lentele,
                                    pav_paveikslai = part.pav_paveikslai,
                                    pav_video = part.pav_video,
                                    pav_audio = part.pav_audio,
                                    numeravimasID = part.numeravimasID,
                                    nr = part.nr,
                                    eigaID = part.eigaID,
                                    IsDeleted = part.IsDeleted
                                };

                                newLearningImp.Priemones.Add(newLearningPart);
                            }

                            _entityProject.PriemoneGroups.Add(newLearningImp);
                        }

                        // A copy exists only in memory, so it starts dirty; the NeedToSave setter
                        // also rewrites Title with the asterisk prefix.
                        NeedToSave = true;
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", "Getting project from DB");
                        // Normal open: the tracked entity is edited in place and saved by
                        // SaveChanges. If no row has this id, _entityProject stays null and the
                        // title check below throws into the catch.
                        _entityProject = _db.Projects.FirstOrDefault(t => t.ID == projectId);
                    }

                }
                else
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", "Creating new project");
                    // A new project has both start and planned finish set to now and no title,
                    // which the title check below treats as unsaved.
                    _entityProject = new Project { start_date = DateTime.Now, plan_finish_date = DateTime.Now };
                }

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", "Setting title");
                // Three cases: a new project has an empty Title, so NeedToSave becomes true and
                // the placeholder title is shown; a copy titled X shows "* X"; an opened project
                // titled X shows "X". In the empty case the setter first writes "* " and the
                // placeholder then replaces it.
                if (string.IsNullOrEmpty(_entityProject.Title))
                {
                    NeedToSave = true;
                    Title = "[Naujas projektas]";
                }
                else
                {
                    if (copy)
                    {
                        Title = "* " + _entityProject.Title;
                    }
                    else
                    {
                        Title = _entityProject.Title;
                    }
                }
                
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", "Creating tab");
                // Builds the ribbon groups once. Their bindings point at _ribbonBtnsState and at
                // this control, so later flag and NeedToSave changes update the buttons without
                // rebuilding the tab.
                CreateTab();

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", "Refreshing learning parts");
                // Fills learningPartsListBox with the non-deleted groups before any section is
                // shown, so the learning parts section can select its first item on its first
                // visit.
                RefreshLearningParts();

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", "Loading subviews");
                LoadSubViews();

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", "Calling for global RefreshPartsEvent");
                // Subscribed last, so a RefreshParts raised while construction is still running is
                // not handled by this control.
                Global.RefreshPartsEvent += Global_RefreshPartsEvent;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)", "Error creating ProjectViewControl", ex);
            }

            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ProjectViewControl(...)",
                         "Cretion complete");

            // Outside the try, so this subscription is made even when construction fails partway;
            // closeBtn_Click removes it.
            Global.RefreshProjectBindingsEvent += Global_RefreshProjectBindingsEvent;
        }

        /// <summary>
        /// Handler for Global.SaveAllUnsavedEvent. It calls DoSave whether or not NeedToSave is
        /// set, so a save-all also runs SaveChanges and the global refreshes for a project with no
        /// pending edits.
        /// </summary>
        private void Global_SaveAllUnsavedEvent()
        {
            DoSave();
        }

        /// <summary>
        /// Handler for Global.RefreshProjectBindingsEvent, which menuStackPanel_IsVisibleChanged
        /// raises when leaving a ProjectPlan view with NeedToRefresh set; it rebinds the group list
        /// to the current state of _entityProject.PriemoneGroups.
        /// </summary>
        private void Global_RefreshProjectBindingsEvent()
        {
            RefreshLearningParts();
        }

        /// <summary>
        /// Rebinds learningPartsListBox to the project's groups that are not flagged IsDeleted.
        /// Added, renamed and soft-deleted groups appear in the list only through this call, so the
        /// new, edit and delete group handlers each call it after changing a group.
        /// </summary>
        private void RefreshLearningParts()
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.RefreshLearningParts()",
                         "Refreshing learning parts");
            try
            {
                try
                {
                    // WPF throws from Items.Clear while ItemsSource is set, which is the usual
                    // state after the first refresh; the empty catch swallows that so the
                    // rebinding below still runs.
                    learningPartsListBox.Items.Clear();
                }
                catch
                {
                }
                // Setting null first drops the current view before the new filtered sequence is
                // bound. The Where is deferred and is read by the list box when it is bound, so
                // the list follows the IsDeleted values at that moment.
                learningPartsListBox.ItemsSource = null;
                learningPartsListBox.ItemsSource = _entityProject.PriemoneGroups.Where(t => !t.IsDeleted);
            }
            catch(Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.RefreshLearningParts()",
                             "Failed to refresh learning parts", ex);
            }
        }

        #region Ribbon methods
        /// <summary>
        /// Disables the four section groups. Per-button flags are left as they are; they only take
        /// effect while their group is enabled, because in WPF a disabled parent disables its child
        /// elements.
        /// </summary>
        public void ResetRibbonStates()
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.ResetRibbonStates()",
                         "Refreshing ribbon states");

            try
            {
                _ribbonBtnsState.Project_ProjectInfoGroup_IsEnabled = false;
                _ribbonBtnsState.Project_MembersGroup_IsEnabled = false;
                _ribbonBtnsState.Project_LearningPartsGroup_IsEnabled = false;
                _ribbonBtnsState.Project_ProjectPlanGroup_IsEnabled = false;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.ResetRibbonStates()",
                             "Failed to refresh ribbon states", ex);
            }
        }

        /// <summary>
        /// Creates the three dictionary-held sub views, once, from the constructor. ProjectInfo and
        /// ProjectPlan each get a two-way binding from their IsChanged property to this control's
        /// NeedToSave. Calling this twice would throw on the duplicate keys; an exception partway
        /// leaves only the views added so far, and later lookups such as _subControls["Members"]
        /// then throw into their handlers' catch blocks.
        /// </summary>
        private void LoadSubViews()
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()","Loading subviews");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()",
                             "Creating members control");
                // Members receives the project field by ref together with the shared ribbon state
                // object; its SelectedMember is what the member edit and remove handlers act on.
                var members = new Members(ref _entityProject, _ribbonBtnsState);

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()",
                             "Adding members control to list");
                // The key must match the "Members" Tag of its menu panel and the
                // _subControls["Members"] lookups in the member handlers.
                _subControls.Add("Members", members);

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()",
                             "Getting languages list");
                // Languages are read once here and passed to ProjectInfo as a snapshot list.
                var languages = _db.KL_Languages.ToList();

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()",
                             "Creating project info control");
                var info = new ProjectInfo(ref _entityProject, languages);
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()",
                             "Setting NeedToSave binding to projects info control");
                // Two-way, so the flag flows both ways: ProjectInfo raising IsChanged sets
                // NeedToSave, and DoSave clearing NeedToSave resets IsChanged. Values written
                // through a binding go straight to NeedToSaveProperty, so the Title prefix logic
                // in the NeedToSave setter does not run for them.
                var binding = new Binding
                                  {
                                      Source = this,
                                      Path = new PropertyPath("NeedToSave"),
                                      Mode = BindingMode.TwoWay
                                  };
                info.SetBinding(ProjectInfo.IsChangedProperty, binding);

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()",
                             "Adding project info control to list");
                // Keyed "ProjectInfo" to match its menu panel Tag and the ribbon group switch in
                // UpdateRibbonButtonsGroup.
                _subControls.Add("ProjectInfo", info);

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()",
                             "Creating ProjectPlan control");
                var plan = new ProjectPlan(ref _entityProject);

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()",
                             "Adding ProjectPlan control to list");

                // Same two-way IsChanged to NeedToSave link as for ProjectInfo, so edits made in
                // the plan view mark the project dirty and a save resets the plan's flag.
                var binding2 = new Binding
                                  {
                                      Source = this,
                                      Path = new PropertyPath("NeedToSave"),
                                      Mode = BindingMode.TwoWay
                                  };
                plan.SetBinding(ProjectPlan.IsChangedProperty, binding2);
                _subControls.Add("ProjectPlan", plan);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()", "Failed to load subview", ex);
            }

            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.LoadSubViews()",
                        "Loading subviews finished");
        }

        /// <summary>
        /// Shows the ribbon group for a section id: all four groups are disabled first, then the
        /// one matching id is enabled. For example "Members" leaves only the members group active,
        /// and an id not in the switch leaves all four disabled. "LearningParts" enables three
        /// ribbon groups at once, because CreateTab binds all three to that one flag.
        /// </summary>
        private void UpdateRibbonButtonsGroup(string id, bool value)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.UpdateRibbonButtonsGroup(...)",
                        string.Format("Updating ribbon's group of buttons. ID {0}, Value {1}", id, value));
            try
            {
                ResetRibbonStates();

                switch (id)
                {
                    case "LearningParts":
                        _ribbonBtnsState.Project_LearningPartsGroup_IsEnabled = true;
                        break;

                    case "Members":
                        _ribbonBtnsState.Project_MembersGroup_IsEnabled = true;
                        break;

                    case "ProjectInfo":
                        _ribbonBtnsState.Project_ProjectInfoGroup_IsEnabled = true;
                        break;

                    case "ProjectPlan":
                        _ribbonBtnsState.Project_ProjectPlanGroup_IsEnabled = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.UpdateRibbonButtonsGroup(...)", "Failed to update ribbon", ex);
            }

            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.UpdateRibbonButtonsGroup(...)",
                        "Updating ribbon completed");
        }

        /// <summary>
        /// Loads an image packed as a resource in the BrireVia assembly under Images/Theme/Project.
        /// </summary>
        private static BitmapImage GetProjectImage(string fileName)
        {
            return new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Project/" + fileName, UriKind.Relative));
        }

        /// <summary>
        /// Binds a ribbon element to one boolean on _ribbonBtnsState by property name. The names
        /// are plain strings, so a misspelt name is reported only as a WPF binding error at run
        /// time and the element keeps its default state.
        /// </summary>
        private Binding GetStateBinding(string propertyName)
        {
            return new Binding
                       {
                           Source = _ribbonBtnsState,
                           Path = new PropertyPath(propertyName),
                           Mode = BindingMode.TwoWay
                       };
        }

        /// <summary>
        /// Builds the tab contents once. Button images follow one pattern: the normal image ends in
        /// an underscore, and the hover image has the same name without it. Section groups bind
        /// IsEnabled to their group flag and most buttons to their own flag, so such a button is
        /// usable only when both are true. A failure partway is logged and leaves the groups added
        /// so far.
        /// </summary>
        private void CreateTab()
        {
            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.CreateTab()",
                             "Creating tab");

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.CreateTab()",
                             "Creating project info buttons");
                var infoGroup = new RadRibbonGroup { Header = "Projekto informacija" };
                var lateWorksBtn = new RadRibbonButton
                                       {
                                           Text = "Vėluojantys darbai",
                                           SplitText = true,
                                           HorizontalAlignment = HorizontalAlignment.Center,
                                           LargeImage = GetProjectImage("veluojantys_darbai.png"),
                                           Size = ButtonSize.Large
                                       };
                infoGroup.Items.Add(lateWorksBtn);
                infoGroup.SetBinding(IsEnabledProperty, GetStateBinding("Project_ProjectInfoGroup_IsEnabled"));

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.CreateTab()",
                             "Creating members buttons");
                // Member buttons: adding works whenever the group is enabled, while edit and
                // remove also need their own flags on _ribbonBtnsState.
                var membersGroup = new RadRibbonGroup
                                       {
                                           Header = "Dalyviai",
                                           Icon = GetProjectImage("projektas_dalyviai.png")
                                       };

                var addMemberBtn = new NsRadRibbonButton
                                       {
                                           Text = "Įtraukti",
                                           ToolTip = "Pridėti naują projekto dalyvį",
                                           LargeImage = GetProjectImage("dalyviai_itraukti_.png"),
                                           HoverLargeImage = GetProjectImage("dalyviai_itraukti.png"),
                                           Size = ButtonSize.Large
                                       };
                addMemberBtn.Click += addMemberBtn_Click;
                membersGroup.Items.Add(addMemberBtn);

                var editMemberBtn = new NsRadRibbonButton
                                        {
                                            Text = "Keisti",
                                            ToolTip = "Keisti pasirinkto projekto dalyvio nustatymus",
                                            LargeImage = GetProjectImage("dalyviai_keisti_.png"),
                                            HoverLargeImage = GetProjectImage("dalyviai_keisti.png"),
                                            Size = ButtonSize.Large
                                        };
                editMemberBtn.Click += editMemberBtn_Click;
                editMemberBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_MembersEditBtn_IsEnabled"));
                membersGroup.Items.Add(editMemberBtn);

                var removeMemberBtn = new NsRadRibbonButton
                                          {
                                              Text = "Pašalinti",
                                              ToolTip = "Ištrinti pasirinktą dalyvį iš projekto",
                                              LargeImage = GetProjectImage("dalyviai_pasalinti_.png"),
                                              HoverLargeImage = GetProjectImage("dalyviai_pasalinti.png"),
                                              Size = ButtonSize.Large
                                          };
                removeMemberBtn.Click += removeMemberBtn_Click;
                removeMemberBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_MembersDeleteBtn_IsEnabled"));
                membersGroup.Items.Add(removeMemberBtn);

                // The whole members group follows Project_MembersGroup_IsEnabled, which
                // UpdateRibbonButtonsGroup raises for the "Members" section.
                membersGroup.SetBinding(IsEnabledProperty, GetStateBinding("Project_MembersGroup_IsEnabled"));
                _tab.Items.Add(membersGroup);

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.CreateTab()",
                             "Creating implementation groups buttons");
                // Group management buttons sit in a collapsible panel. New group has no own
                // binding, so it works as soon as the learning parts section is active; edit and
                // delete group follow the flags that learningPartsListBox_SelectionChanged sets
                // when a group is or is not selected.
                var groupsGroup = new RadRibbonGroup
                                      {
                                          Header = "Priemonių grupės",
                                          Icon = GetProjectImage("projektas_priemoniu_grupes.png")
                                      };
                var groupsPanel = new RadCollapsiblePanel();

                var newGroupBtn = new NsRadRibbonButton
                                      {
                                          Text = "Nauja grupė",
                                          ToolTip = "Sukurti naują mokymo priemonių grupę",
                                          SmallImage = GetProjectImage("pr_grupe_nauja_.png"),
                                          HoverSmallImage = GetProjectImage("pr_grupe_nauja.png"),
                                          Size = ButtonSize.Medium
                                      };
                newGroupBtn.Click += newGroupBtn_Click;
                groupsPanel.Children.Add(newGroupBtn);

                var editGroupBtn = new NsRadRibbonButton
                                       {
                                           Text = "Redaguoti grupę",
                                           ToolTip = "Redaguoti pasirinktą mokymo priemonių grupę",
                                           SmallImage = GetProjectImage("pr_grupe_redaguoti_.png"),
                                           HoverSmallImage = GetProjectImage("pr_grupe_redaguoti.png"),
                                           Size = ButtonSize.Medium
                                       };
                editGroupBtn.Click += editGroupBtn_Click;
                editGroupBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsEditGroupBtn_IsEnabled"));
                groupsPanel.Children.Add(editGroupBtn);

                var deleteGroupBtn = new NsRadRibbonButton
                                         {
                                             Text = "Šalinti grupę",
                                             ToolTip = "Pašalinti pasirinktą mokymo priemonių grupę",
                                             SplitText = true,
                                             SmallImage = GetProjectImage("pr_grupe_salinti_.png"),
                                             HoverSmallImage = GetProjectImage("pr_grupe_salinti.png"),
                                             Size = ButtonSize.Medium
                                         };
                deleteGroupBtn.Click += deleteGroupBtn_Click;
                deleteGroupBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsDeleteGroupBtn_IsEnabled"));
                groupsPanel.Children.Add(deleteGroupBtn);

                groupsGroup.Items.Add(groupsPanel);
                // Same flag as the implementation and parts groups below, so all three are enabled
                // together for the "LearningParts" section and disabled together for the other
                // sections.
                groupsGroup.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsGroup_IsEnabled"));
                _tab.Items.Add(groupsGroup);

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.CreateTab()",
                             "Creating learning implementations buttons");
                // Implementation buttons: the add flag is raised in
                // learningPartsListBox_SelectionChanged when a group is selected; the edit and
                // delete flags are not set anywhere in this control.
                var learningImpGroup = new RadRibbonGroup
                                           {
                                               Header = "Mokymo priemonės",
                                               Icon = GetProjectImage("projektas_mokymo_priemones.png")
                                           };
                var learningImpPanel = new RadCollapsiblePanel();

                var newLPBtn = new NsRadRibbonButton
                                   {
                                       Text = "Nauja mokymo priemonė",
                                       ToolTip = "Sukurti naują mokymo priemonę",
                                       SmallImage = GetProjectImage("nauja_mokymo_priemone_.png"),
                                       HoverSmallImage = GetProjectImage("nauja_mokymo_priemone.png"),
                                       Size = ButtonSize.Medium
                                   };
                newLPBtn.Click += newLPBtn_Click;
                newLPBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsAddLPBtn_IsEnabled"));
                learningImpPanel.Children.Add(newLPBtn);

                var editLPBtn = new NsRadRibbonButton
                                    {
                                        Text = "Redaguoti mokymo priemonę",
                                        ToolTip = "Redaguoti pasirinktą mokymo priemonę",
                                        SmallImage = GetProjectImage("nauja_mokymo_redaguoti_.png"),
                                        HoverSmallImage = GetProjectImage("nauja_mokymo_redaguoti.png"),
                                        Size = ButtonSize.Medium
                                    };
                editLPBtn.Click += editLPBtn_Click;
                editLPBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsEditLPBtn_IsEnabled"));
                learningImpPanel.Children.Add(editLPBtn);

                var deleteLPBtn = new NsRadRibbonButton
                                      {
                                          Text = "Šalinti mokymo priemonę",
                                          ToolTip = "Pašalinti pasirinktą mokymo priemonę iš projekto",
                                          SmallImage = GetProjectImage("nauja_mokymo_salinti_.png"),
                                          HoverSmallImage = GetProjectImage("nauja_mokymo_salinti.png"),
                                          Size = ButtonSize.Medium
                                      };
                deleteLPBtn.Click += deleteLPBtn_Click;
                deleteLPBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsDeleteLPBtn_IsEnabled"));
                learningImpPanel.Children.Add(deleteLPBtn);

                learningImpGroup.Items.Add(learningImpPanel);
                learningImpGroup.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsGroup_IsEnabled"));
                _tab.Items.Add(learningImpGroup);

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.CreateTab()",
                             "Creating parts buttons");
                // Part buttons: the wizard flag is computed in this control from the selected
                // group (type_id 1 with at least one non-deleted Priemone); the new, edit, delete
                // and statistics flags are not set anywhere in this control.
                var partsGroup = new RadRibbonGroup
                                     {
                                         Header = "Dalys",
                                         Icon = GetProjectImage("projektas_dalys.png")
                                     };
                var partsPanel = new RadCollapsiblePanel();

                var newPartBtn = new NsRadRibbonButton
                                     {
                                         Text = "Nauja dalis",
                                         ToolTip = "Sukurti naują pasirinktos mokymo priemonės dalį",
                                         SmallImage = GetProjectImage("nauja_dalis_.png"),
                                         HoverSmallImage = GetProjectImage("nauja_dalis.png"),
                                         Size = ButtonSize.Medium
                                     };
                newPartBtn.Click += newPartBtn_Click;
                newPartBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsAddPartBtn_IsEnabled"));
                partsPanel.Children.Add(newPartBtn);

                var wizardBtn = new NsRadRibbonButton
                                    {
                                        Text = "Temų vedlys",
                                        ToolTip = "Mokymo priemonės temų (turinio) kūrimo įrankis",
                                        SmallImage = GetProjectImage("dalis_vedlys_.png"),
                                        HoverSmallImage = GetProjectImage("dalis_vedlys.png"),
                                        Size = ButtonSize.Medium
                                    };
                wizardBtn.Click += addByWizzardBtn_Click;
                wizardBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsWizardBtn_IsEnabled"));
                partsPanel.Children.Add(wizardBtn);

                var editPartBtn = new NsRadRibbonButton
                                      {
                                          Text = "Redaguoti dalį",
                                          SmallImage = GetProjectImage("dalis_redaguoti_.png"),
                                          HoverSmallImage = GetProjectImage("dalis_redaguoti.png"),
                                          Size = ButtonSize.Medium
                                      };
                editPartBtn.Click += editPartBtn_Click;
                editPartBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsEditPartBtn_IsEnabled"));
                partsPanel.Children.Add(editPartBtn);

                var deletePartBtn = new NsRadRibbonButton
                                        {
                                            Text = "Šalinti dalį",
                                            ToolTip = "Pašalinti pasirinktą mokymo priemonės dalį",
                                            LargeImage = GetProjectImage("dalis_salinti_.png"),
                                            HoverLargeImage = GetProjectImage("dalis_salinti.png"),
                                            Size = ButtonSize.Medium
                                        };
                deletePartBtn.Click += deletePartBtn_Click;
                deletePartBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsDeletePartBtn_IsEnabled"));
                partsPanel.Children.Add(deletePartBtn);

                var statisticBtn = new NsRadRibbonButton
                                       {
                                           Text = "Statistika",
                                           LargeImage = GetProjectImage("dalys_statistika_.png"),
                                           HoverLargeImage = GetProjectImage("dalys_statistika.png"),
                                           Size = ButtonSize.Medium
                                       };
                statisticBtn.Click += partsStatisticBtn_Click;
                statisticBtn.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsStatisticBtn_IsEnabled"));
                partsPanel.Children.Add(statisticBtn);

                partsGroup.Items.Add(partsPanel);
                partsGroup.SetBinding(IsEnabledProperty, GetStateBinding("Project_LearningPartsGroup_IsEnabled"));
                _tab.Items.Add(partsGroup);

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.CreateTab()",
                             "Creating action buttons");
                // The actions group has no IsEnabled binding, so the close button stays usable in
                // every section.
                var actionsGroup = new RadRibbonGroup
                                       {
                                           Header = "Veiksmai",
                                           Icon = GetProjectImage("projektas_veiksmai.png")
                                       };

                var saveBtn = new NsRadRibbonButton
                                  {
                                      Content = "Išsaugoti",
                                      ToolTip = "Išsaugoti padarytus projekto pakeitimus",
                                      LargeImage = GetProjectImage("issaugoti_.png"),
                                      HoverLargeImage = GetProjectImage("issaugoti.png"),
                                      Size = ButtonSize.Large
                                  };
                saveBtn.Click += saveBtn_Click;
                // Save is enabled only while NeedToSave is true, so after a successful DoSave the
                // button greys out until the next edit marks the project dirty again.
                var saveBinding = new Binding
                                      {
                                          Source = this,
                                          Path = new PropertyPath("NeedToSave"),
                                          Mode = BindingMode.TwoWay
                                      };
                saveBtn.SetBinding(IsEnabledProperty, saveBinding);
                actionsGroup.Items.Add(saveBtn);

                var closeBtn = new NsRadRibbonButton
                                   {
                                       Content = "Uždaryti",
                                       ToolTip = "Uždaryti projektą",
                                       LargeImage = GetProjectImage("uzdaryti_.png"),
                                       HoverLargeImage = GetProjectImage("uzdaryti.png"),
                                       Size = ButtonSize.Large
                                   };
                closeBtn.Click += closeBtn_Click;
                actionsGroup.Items.Add(closeBtn);

                _tab.Items.Add(actionsGroup);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.CreateTab()",
                             "Error creating buttons", ex);
            }

            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.CreateTab()",
                         "Buttons creation comleted");
        }

        #endregion

        #region IViewControl Members

        /// <summary>
        /// Host-assigned identifier. Copying it into the tab's Tag lets code that holds only the
        /// RadRibbonTab recover which control the tab belongs to.
        /// </summary>
        public string ControlId
        {
            get { return _controlId; }
            set
            {
                _controlId = value;
                _tab.Tag = value;
            }
        }

        /// <summary>
        /// Returns the single tab built in CreateTab after binding its Header to Title, so the
        /// header follows the asterisk and placeholder changes. Each read sets the binding again,
        /// which replaces the earlier binding on the same property.
        /// </summary>
        public RadRibbonTab TabControl
        {
            get
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.TabControl",
                             "Setting binding for tab");
                var binding = new Binding
                                  {
                                      Source = this,
                                      Path = new PropertyPath("Title"),
                                      Mode = BindingMode.TwoWay
                                  };
                _tab.SetBinding(RadRibbonTab.HeaderProperty, binding);
                return _tab;
            }
        }

        /// <summary>
        /// True while there are unsaved edits. Assigning it from code also rewrites Title: true
        /// gives "* " plus the project title, false gives the plain title, so a project titled
        /// "Course A" reads "* Course A" until a save. _entityProject must be set before any
        /// assignment, or the setter throws before the value is stored.
        /// </summary>
        public bool NeedToSave
        {
            get { return (bool)this.GetValue(NeedToSaveProperty); }
            set {
                if(value)
                    Title = "* " + _entityProject.Title;
                else
                    Title = _entityProject.Title;

                this.SetValue(NeedToSaveProperty, value);
            }
        }
        /// <summary>
        /// Dependency property, so the ribbon save button and the sub views can bind to the flag
        /// and write it; WPF bindings write it directly, without passing through the CLR setter
        /// above.
        /// </summary>
        public static readonly DependencyProperty NeedToSaveProperty =
            DependencyProperty.Register("NeedToSave", typeof(bool), typeof(ProjectViewControl), new PropertyMetadata(false));        

        /// <summary>
        /// Header text of the ribbon tab, through the binding made in TabControl; the constructor
        /// and the NeedToSave setter write it.
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ProjectViewControl), new PropertyMetadata(string.Empty));        

        /// <summary>
        /// Commits every tracked change in _db. A project with ID 0, new or copied, gets the
        /// current user as Owner and is added to the context first; opened projects are already
        /// tracked. On success NeedToSave goes false, which also strips the asterisk, and the
        /// global lists are refreshed. Any exception is logged and NeedToSave stays true, so the
        /// save button stays enabled.
        /// </summary>
        public void DoSave()
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.DoSave()",
                         "Saving project to DB");
            try
            {
                // ID 0 marks a project this context has not inserted. Adding the root to Projects
                // brings the whole reachable graph of new groups, Priemones, parts, topic nodes
                // and memberships into the insert.
                if(_entityProject.ID == 0)
                {
                    // The current user's id becomes the owner of a new or copied project; an
                    // opened project keeps its owner.
                    var userId = NsUserInfo.Id;
                    _entityProject.Owner = userId;

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.DoSave()",
                                 "Project is new, adding to DB");
                    _db.Projects.Add(_entityProject);
                } 

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.DoSave()",
                             "Writing to DB");
                _db.SaveChanges();
                // Cleared only after SaveChanges returns, so a failed write leaves the project
                // marked dirty and the changes still pending in the context.
                NeedToSave = false;

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.DoSave()",
                             "Refreshing data");
                Global.RefreshProjects();
                Global.RefreshAll();
            }
            catch(System.Data.Entity.Validation.DbEntityValidationException re)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.DoSave()",
                             "Unexpected error", re);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.DoSave()",
                             "Unexpected error", ex);
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Runs when a menu panel's visibility changes, and acts only for the panel that becomes
        /// visible, using its Tag as the section id. It first handles pending plan changes, then
        /// prepares or clears the learning parts view, then shows the matching sub view and enables
        /// the ribbon group for that Tag.
        /// </summary>
        private void menuStackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                        "Changing project part view");
            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                            "Getting selected panel");
                // sender is expected to be a StackPanel from the XAML menu; anything else is
                // logged as a warning and ignored.
                var selectedPanel = sender as StackPanel;
                if(null != selectedPanel)
                {
                    if(selectedPanel.IsVisible)
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                    "Processing panel");

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                    string.Format("Panel tag is {0}", selectedPanel.Tag));

                        // When leaving a plan view that flagged changes, a global binding refresh
                        // is raised before switching to any panel. This reloads the group list
                        // here through Global_RefreshProjectBindingsEvent.
                        if (subViewContainer.Content is ProjectPlan)
                        {
                            if ((subViewContainer.Content as ProjectPlan).NeedToRefresh) Global.RefreshProjectBindings();
                        }

                        // "LearningParts" has no entry in _subControls; its content comes from
                        // learningPartsListBox_SelectionChanged instead of the dictionary lookup
                        // further down.
                        if (selectedPanel.Tag.Equals("LearningParts"))
                        {
                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                        "This is learning parts");

                            // First visit with a non-empty list: selecting item 0 raises a real
                            // SelectionChanged, which builds a new LearningParts view. Otherwise
                            // the handler is called directly with null args, which reuses
                            // _learningImpView when it is set and builds one when it is null; with
                            // an empty list it shows an empty view.
                            if (null == learningPartsListBox.SelectedItem
                                && learningPartsListBox.Items.Count > 0)
                            {
                                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                            "Select first sub view as its first time run");
                                learningPartsListBox.SelectedItem = learningPartsListBox.Items[0];
                            }
                            else
                            {
                                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                            "Show sub view");
                                learningPartsListBox_SelectionChanged(learningPartsListBox, null);
                            }
                        }
                        else
                        {
                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                        "It's not learning part, clear learnint implementation view");
                            // Other sections clear the view, so a later return to the learning
                            // parts section builds a fresh one, and the handlers that check
                            // _learningImpView for null log instead of acting on a hidden view.
                            _learningImpView = null;
                        }

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                    "Getting sub view id");
                        // Tag must be a string to pick a sub view; a non-string Tag is only logged
                        // as a warning.
                        var selectedItem = selectedPanel.Tag as string;
                        if(null != selectedItem)
                        {
                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                        string.Format("Sub view ID {0}", selectedItem));

                            // For "LearningParts" the key is absent, so this branch only logs and
                            // subViewContainer keeps the content set above; the ribbon group is
                            // still enabled below.
                            if(_subControls.ContainsKey(selectedItem))
                            {
                                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                            "Openning sub view");

                                // The plan view is refreshed each time it is shown, before it is
                                // put into subViewContainer.
                                if (selectedItem == "ProjectPlan")
                                {
                                    ((_subControls[selectedItem] as ProjectPlan)).Refresh();
                                }

                                subViewContainer.Content = _subControls[selectedItem];
                            }
                            else
                            {
                                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                            "Sub view not found in a list");
                            }

                            // Runs for known and unknown tags alike; an unknown tag leaves all
                            // four section groups disabled.
                            UpdateRibbonButtonsGroup(selectedItem, true);
                        }
                        else
                        {
                            Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                        "Sub view id is null");
                        }
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                    "Panel is hidden");
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                                "Panel is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.menuStackPanel_IsVisibleChanged(...)",
                            "Error changing project part view", ex);
            }
        }
        #endregion

        /// <summary>
        /// Saves, then registers the project with Global under this control's id. AddProjectToList
        /// runs after DoSave, so it receives the ID the entity holds after SaveChanges; if the save
        /// failed, a new project still passes 0.
        /// </summary>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.saveBtn_Click(...)",
                        "Starting save");

            DoSave();
            Global.AddProjectToList(_controlId, _entityProject.ID);
        }

        /// <summary>
        /// Detaches from Global and asks it to close this control; it does not save. The three
        /// static events hold references to this control, so without the unsubscriptions a closed
        /// editor would stay in memory and still answer save-all and refresh calls.
        /// </summary>
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.closeBtn_Click(...)",
                        string.Format("Calling global close event for control {0}", _controlId));

            Global.RemoveProjectFromList(_controlId);
            Global.SaveAllUnsavedEvent -= Global_SaveAllUnsavedEvent;
            Global.RefreshPartsEvent -= Global_RefreshPartsEvent;
            Global.RefreshProjectBindingsEvent -= Global_RefreshProjectBindingsEvent;
            Global.CloseViewControl(_controlId);
        }

        #region Projects handlers
        /// <summary>
        /// Offers the users who are not active members of this project. AddEditMember fills a new
        /// membership; if the chosen user already has a row, including one flagged deleted, that
        /// row is updated instead of adding a second one. Example: members A (active) and B
        /// (deleted), users A, B and C: the dialog lists B and C, and picking B copies the dialog's
        /// role flags and IsDeleted onto B's existing row.
        /// </summary>
        private void addMemberBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                        "Adding new member");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                            "Creating new user object");
                var newUser = new j_project_users();

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                            "Getting list of users");
                // All users are loaded from _db on each click; the loop below keeps those without
                // a non-deleted membership.
                var users = _db.Users.ToList();

                // remove non filtered users
                var filteredUsers =
                    _entityProject.j_project_users.Where(t => !t.IsDeleted).ToList();

                var allowedUsers = new List<User>();
                foreach (var u in users)
                {
                    if(filteredUsers.All(t => t.User_ID != u.ID))
                    {
                        allowedUsers.Add(u);
                    }
                }

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                            "Creating and openning AddEditMember form");
                var addMember = new AddEditMember(ref newUser, ref allowedUsers, false);
                // ShowDialog blocks until the form closes; its NeedToSave reports whether the user
                // confirmed the entry.
                addMember.ShowDialog();
                if(addMember.NeedToSave)
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                                "Checking if user is already added");
                    // Searches all memberships, deleted ones included, which is how a removed
                    // member is restored instead of duplicated. The dialog must have set
                    // newUser.User, since its ID is read here.
                    var targetUser = _entityProject.j_project_users.FirstOrDefault(t => t.User_ID == newUser.User.ID);
                    if (null == targetUser)
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                                    "Adding new user");
                        _entityProject.j_project_users.Add(newUser);
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                                    "Updating existing user");
                        targetUser.IsDeleted = newUser.IsDeleted;
                        targetUser.IsProjectManager = newUser.IsProjectManager;
                        targetUser.IsAuthor = newUser.IsAuthor;
                        targetUser.IsSubjectExpert = newUser.IsSubjectExpert;
                        targetUser.IsEditor = newUser.IsEditor;
                        targetUser.IsLanguageExpert = newUser.IsLanguageExpert;
                    }

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                                "Refreshing data");
                    // The Members view rebuilds its list from the project; the cast relies on
                    // LoadSubViews having stored a Members under this key.
                    var members = _subControls["Members"] as Members;
                    members.Refresh(_entityProject);

                    NeedToSave = true;
                }
                else
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                                "User decide discard changes");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.addMemberBtn_Click(...)",
                            "Error adding user", ex);
            }
        }

        /// <summary>
        /// Soft-removes the member selected in the Members view after a Yes/No prompt. The row
        /// stays in j_project_users with IsDeleted true, drops out of the active-member filters,
        /// and can be picked again in addMemberBtn_Click.
        /// </summary>
        private void removeMemberBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.removeMemberBtn_Click(...)",
                        "Removing member");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.removeMemberBtn_Click(...)",
                            "Getting selected member");
                var membersView = _subControls["Members"] as Members;

                // SelectedMember comes from the Members view; with nothing selected the handler
                // only logs a warning.
                var currentMember = membersView.SelectedMember;
                if(null != currentMember)
                {
                    if(MessageBox.Show(string.Format("Ar tikrai norite pašalinti dalyvį {0}", currentMember.User.Full_name), 
                                    "Dėmesio", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.removeMemberBtn_Click(...)",
                                    "Getting member ro delete");
                        // Matches by reference, so the selected member must be the same object as
                        // the one in the project's collection; any other instance would not match
                        // and nothing would change.
                        var user = _entityProject.j_project_users.FirstOrDefault(t => t == currentMember);
                        if(null != user)
                        {
                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.removeMemberBtn_Click(...)",
                                        string.Format("Deleting user ID {0}", user.User.ID));

                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.removeMemberBtn_Click(...)",
                                        "Setting IsDelete flag to true");
                            user.IsDeleted = true;

                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.removeMemberBtn_Click(...)",
                                        "Refreshing data");

                            
                            membersView.Refresh(_entityProject);

                            NeedToSave = true;
                        }
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.removeMemberBtn_Click(...)",
                                    "User decided nor to delete member");
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.removeMemberBtn_Click(...)",
                                "Member is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.removeMemberBtn_Click(...)",
                            "Error deleting member", ex);
            }
        }

        /// <summary>
        /// Edits a member through a scratch copy: role flags, Project and User go to AddEditMember,
        /// and only when the form reports NeedToSave are they copied back, so cancelling leaves the
        /// tracked membership untouched. Unlike adding, the full user list is passed, and IsDeleted
        /// is not part of the copy. The Members view is refreshed whether or not a member was
        /// selected or changed.
        /// </summary>
        private void editMemberBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editMemberBtn_Click(...)",
                        "Editing member");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editMemberBtn_Click(...)",
                            "Getting member to edit");
                var membersView = _subControls["Members"] as Members;

                // Scratch object the form edits; the tracked membership changes only in the
                // copy-back block below.
                var editMember = new j_project_users();
                var users = _db.Users.ToList();

                var currentMember = membersView.SelectedMember;
                if(null != currentMember)
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editMemberBtn_Click(...)",
                                "Copying user data");

                    editMember.IsProjectManager = currentMember.IsProjectManager;
                    editMember.IsAuthor = currentMember.IsAuthor;
                    editMember.IsSubjectExpert = currentMember.IsSubjectExpert;
                    editMember.IsEditor = currentMember.IsEditor;
                    editMember.IsLanguageExpert = currentMember.IsLanguageExpert;
                    editMember.Project = currentMember.Project;
                    editMember.User = currentMember.User;
                    
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editMemberBtn_Click(...)",
                                "Creating and openning AddEditMember form");
                    var addMember = new AddEditMember(ref editMember, ref users, true);
                    addMember.ShowDialog();
                    if(addMember.NeedToSave)
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editMemberBtn_Click(...)",
                                    "Saving member data");

                        currentMember.IsProjectManager = editMember.IsProjectManager;
                        currentMember.IsAuthor = editMember.IsAuthor;
                        currentMember.IsSubjectExpert = editMember.IsSubjectExpert;
                        currentMember.IsEditor = editMember.IsEditor;
                        currentMember.IsLanguageExpert = editMember.IsLanguageExpert;
                        currentMember.Project = editMember.Project;
                        currentMember.User = editMember.User;

                        NeedToSave = true;
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.editMemberBtn_Click(...)",
                                "Member is null");
                }

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editMemberBtn_Click(...)",
                            "Refreshing data");
                membersView.Refresh(_entityProject);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.editMemberBtn_Click(...)",
                            "Error editing member", ex);
            }
        }
        #endregion
        
        #region Parts handlers

        /// <summary>
        /// Reloads the LearningParts view from a group and updates the wizard flag. Both the view
        /// and the group must be non-null; the full Priemones list is passed, deleted items
        /// included. In that branch the flag is only ever raised, for a type_id 1 group with at
        /// least one non-deleted Priemone, so a type_id 2 group leaves it as it was; it is cleared
        /// only when an argument is null.
        /// </summary>
        private void RefreshLearningImpView(PriemoneGroup group)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.RefreshLearningImpView()",
                "Refreshing group items");

            if (null != _learningImpView && null != group)
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.RefreshLearningImpView()",
                    string.Format("Refreshing group {0}", group.Title));
                // Refresh group items
                _learningImpView.Refresh(group.Priemones.ToList());

                var enablePartListBtn = group.Priemones.Any(p => !p.IsDeleted);

                if (group.type_id == 1 && enablePartListBtn)
                {
                    _ribbonBtnsState.Project_LearningPartsWizardBtn_IsEnabled = true;
                }
            }
            else
            {
                Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.RefreshLearningImpView()",
                    "Group is null");

                _ribbonBtnsState.Project_LearningPartsWizardBtn_IsEnabled = false;
            }
        }

        /// <summary>
        /// Soft-deletes the selected Priemone and the parts attached to it after confirmation,
        /// reloads the view for the selected group, and recomputes the wizard flag both ways.
        /// Global.ProjectRefreshLearningImps runs after the try, so it is raised also when the
        /// prompt was declined or nothing was selected.
        /// </summary>
        private void deleteLPBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                    "Deleting learning implementation");

            try
            {
                if (null != _learningImpView)
                {
                    Log.WriteLog(LogLevel.Info,
                        "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                        "Getting selected implementation");
                    var selectedImplementation = _learningImpView.SelectedLearningImp;
                    
                    if (null != selectedImplementation)
                    {
                        if (
                            MessageBox.Show(
                                string.Format("Ar tikrai norite pašalinti mokymo priemonę {0}? Kartu bus ištrintos mokymo priemonės dalys", selectedImplementation.Title),
                                "Dėmesio", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                        {
                            Log.WriteLog(LogLevel.Info,
                                "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                                "Setting IsDeleted flag to null");
                            selectedImplementation.IsDeleted = true;

                            // Walks the Priemone's PriemoneParts navigation collection and flags
                            // each part, so part lists and topic lookups that check IsDeleted skip
                            // them.
                            foreach(var part in selectedImplementation.PriemoneParts)
                            {
                                part.IsDeleted = true;
                            }

                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                                "Refreshing group items");
                            // The view is reloaded for the group selected in the list; the deleted
                            // Priemone stays in the group's collection with its flag set.
                            var selectedGroup = learningPartsListBox.SelectedItem as PriemoneGroup;
                            if (null != selectedGroup) RefreshLearningImpView(selectedGroup);

                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                                "Setting NeedToSave to true");
                            NeedToSave = true;

                            // Recomputed here with an else branch because RefreshLearningImpView
                            // only raises the flag: deleting the last non-deleted Priemone of a
                            // type_id 1 group has to turn the wizard off.
                            bool enablePartListBtn = selectedGroup.Priemones.Any(p => !p.IsDeleted);

                            if (selectedGroup.type_id == 1 && enablePartListBtn)
                            {
                                _ribbonBtnsState.Project_LearningPartsWizardBtn_IsEnabled = true;
                            }
                            else
                            {
                                _ribbonBtnsState.Project_LearningPartsWizardBtn_IsEnabled = false;
                            }
                        }
                        else
                        {
                            Log.WriteLog(LogLevel.Info,
                                "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                                "User declined to delete implementation");
                        }
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                            "Selected implementation is null");
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                        "Learning implementation view is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                    "Error deleting implementation", ex);
            }

            Global.ProjectRefreshLearningImps();
        }

        /// <summary>
        /// Soft-deletes the selected group after confirmation, cascading the flag to each of its
        /// Priemones and their parts, then rebinds the list so the group leaves it. Parts are found
        /// with a query on _db.PriemoneParts whose grupe_ID equals the Priemone's id, one query per
        /// Priemone, unlike deleteLPBtn_Click, which walks the navigation collection.
        /// </summary>
        private void deleteGroupBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deleteGroupBtn_Click(...)",
                "Deleting group");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deleteGroupBtn_Click(...)",
                    "Getting selected group");
                var selectedGroup = learningPartsListBox.SelectedItem as PriemoneGroup;
                if (null != selectedGroup)
                {
                    if (
                        MessageBox.Show(
                            string.Format(
                                "Ar tikrai norite pašalinti grupę {0}? Kartu bus pašalintos visos grupėje ęsančios mokymo priemonės ir jų dalys.",
                                selectedGroup.Title),
                            "Dėmesio", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        Log.WriteLog(LogLevel.Info,
                            "BrireVia.ViewControls.ProjectViewControl.deleteGroupBtn_Click(...)",
                            "Setting IsDeleted flag to true");
                        // Group, Priemones and parts are only flagged here; DoSave writes the
                        // flags, and the rows stay in the database.
                        selectedGroup.IsDeleted = true;

                        foreach(var pr in selectedGroup.Priemones)
                        {
                            pr.IsDeleted = true;

                            var parts = _db.PriemoneParts.Where(p => p.grupe_ID == pr.id);
                            foreach(var part in parts)
                            {
                                part.IsDeleted = true;
                            }
                        }

                        Log.WriteLog(LogLevel.Info,
                            "BrireVia.ViewControls.ProjectViewControl.deleteGroupBtn_Click(...)",
                            "Refreshing learning parts");
                        // The list filters on IsDeleted, so rebinding is what removes the group
                        // from learningPartsListBox.
                        RefreshLearningParts();

                        Log.WriteLog(LogLevel.Info,
                            "BrireVia.ViewControls.ProjectViewControl.deleteGroupBtn_Click(...)",
                            "Setting NeedToSave to true");
                        NeedToSave = true;
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Info,
                            "BrireVia.ViewControls.ProjectViewControl.deleteGroupBtn_Click(...)",
                            "User declined to delete group");
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deleteGroupBtn_Click(...)",
                        "Group is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.deleteGroupBtn_Click(...)",
                    "Failed to delete group", ex);
            }
        }

        /// <summary>
        /// Opens PartsCreationWizard for the whole project, preselecting the Priemone highlighted
        /// in the LearningParts grid. If the wizard reports changes, the project is marked dirty
        /// and Global.RefreshParts is raised; that reaches Global_RefreshPartsEvent in this control
        /// and reloads the view for the selected group. _learningImpView has to be set when this
        /// runs.
        /// </summary>
        private void addByWizzardBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.addByWizzardBtn_Click(...)", 
                "Add by Wizard button clicked");

            try
            {
                // The grid's SelectedItem may be null or not a Priemone; in both cases the wizard
                // gets 0 instead of an id.
                var selectedLearningImp = _learningImpView.priemonesGridList.SelectedItem;
                var wizzard = new PartsCreationWizard(_entityProject,
                    selectedLearningImp is Priemone ? ((Priemone) selectedLearningImp).id : 0);

                Log.WriteLog(LogLevel.Info, 
                    "BrireVia.ViewControls.ProjectViewControl.addByWizzardBtn_Click(...)",
                    "Openning wizzard form");
                wizzard.ShowDialog();
                if (wizzard.NeedToSave)
                {
                    NeedToSave = true;

                    Log.WriteLog(LogLevel.Info, 
                        "BrireVia.ViewControls.ProjectViewControl.addByWizzardBtn_Click(...)",
                        "Calling global RefreshParts event");
                    Global.RefreshParts();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, 
                    "BrireVia.ViewControls.ProjectViewControl.addByWizzardBtn_Click(...)",
                    "Error showing wizzard", ex);
            }

            Log.WriteLog(LogLevel.Info, 
                    "BrireVia.ViewControls.ProjectViewControl.addByWizzardBtn_Click(...)",
                    "Wizzard completed");
        }

        /// <summary>
        /// Soft-deletes the PriemonePart selected in the LearningParts view after confirmation,
        /// then reloads the view for the selected group and marks the project dirty. It reads the
        /// selection from _learningImpView, which is set while the learning parts section is shown.
        /// </summary>
        private void deletePartBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deletePartBtn_Click(...)",
                "Deleting partbutton");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deletePartBtn_Click(...)",
                    "Getting selected part");

                var selectedPart = _learningImpView.SelectedPriemonePart;
                if (null != selectedPart)
                {
                    if (
                        MessageBox.Show(string.Format("Ar tikrai norite pašalinti mokymo dalį {0}", selectedPart.part_title),
                            "Dėmesio", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        Log.WriteLog(LogLevel.Info,
                            "BrireVia.ViewControls.ProjectViewControl.deletePartBtn_Click(...)",
                            "Setting IsDeleted flag to true");
                        selectedPart.IsDeleted = true;

                        Log.WriteLog(LogLevel.Info, 
                            "BrireVia.ViewControls.ProjectViewControl.deletePartBtn_Click(...)",
                            "Reloading parts list");
                        var selectedGroup = learningPartsListBox.SelectedItem as PriemoneGroup;
                        RefreshLearningImpView(selectedGroup);

                        Log.WriteLog(LogLevel.Info, 
                            "BrireVia.ViewControls.ProjectViewControl.deletePartBtn_Click(...)",
                            "Setting need to save to true");
                        NeedToSave = true;
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deletePartBtn_Click(...)",
                            "User declined to delete part");
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.deletePartBtn_Click(...)",
                        "Selecter part was null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.deletePartBtn_Click(...)",
                    "Failed to delete part", ex);
            }
        }

        /// <summary>
        /// Shows statistics for the selected part from _db.GetPartStatistic, materialised with
        /// ToList before the form opens. It changes nothing in the project, so NeedToSave is left
        /// as it was.
        /// </summary>
        private void partsStatisticBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.partsStatisticBtn_Click(...)", 
                "Part statistic called");

            try
            {
                if (null != _learningImpView)
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.partsStatisticBtn_Click(...)", 
                        "Getting selected implementation part");
                    var part = _learningImpView.SelectedPriemonePart;

                    if (null != part)
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.partsStatisticBtn_Click(...)", 
                            "Getting data and openning form");
                        var data = _db.GetPartStatistic(part.ID).ToList();
                        var statisticForm = new PartStatistics(data);

                        statisticForm.ShowDialog();
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.partsStatisticBtn_Click(...)", 
                            "Implementation part is null");
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.partsStatisticBtn_Click(...)", 
                        "Learning implementation is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.partsStatisticBtn_Click(...)", 
                    "Unexpected error", ex);
            }
        }

        /// <summary>
        /// Edits a part through a scratch PriemonePart: the listed fields are copied in,
        /// AddEditLearningPart edits the copy, and only on NeedToSave are the same fields copied
        /// back, so cancelling leaves the tracked part untouched. The form gets the project's
        /// active authors, the KL_Apimtys list, the group type and, for some group types, a topic
        /// list.
        /// </summary>
        private void editPartBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editPartBtn_Click(...)",
                "Editing learning part");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editPartBtn_Click(...)",
                    "Getting selected learning part");
                PriemonePart selectedPart = _learningImpView.SelectedPriemonePart;

                if (null != selectedPart)
                {
                    // Only non-deleted memberships with IsAuthor set are offered as part authors.
                    var users = _entityProject.j_project_users.Where(t => t.IsAuthor && !t.IsDeleted).ToList();
                    var volumes = _db.KL_Apimtys.ToList();

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editPartBtn_Click(...)",
                        "Creating learning part object");

                    // CurrentOwnerRole is fixed to "PM" for the form and is not copied back. A
                    // field added to the form has to be added both here and in the copy-back block
                    // below, or its edits never reach the tracked part.
                    var partEntity = new PriemonePart
                    {
                        CurrentOwnerRole = "PM",
                        part_title = selectedPart.part_title,
                        nr = selectedPart.nr,
                        description = selectedPart.description,
                        keywords = selectedPart.keywords,
                        author_id = selectedPart.author_id,
                        start_date = selectedPart.start_date,
                        plan_finish_date = selectedPart.plan_finish_date,
                        finish_date = selectedPart.finish_date,
                        apimtysTipasID = selectedPart.apimtysTipasID,
                        apimtysNuo = selectedPart.apimtysNuo,
                        apimtysIki = selectedPart.apimtysIki,
                        lenteliuNuo = selectedPart.lenteliuNuo,
                        LenteliuIki = selectedPart.LenteliuIki,
                        pavIki = selectedPart.pavIki,
                        pavNuo = selectedPart.pavNuo,
                        videoIki = selectedPart.videoIki,
                        videoNuo = selectedPart.videoNuo,
                        audioIki = selectedPart.audioIki,
                        audioNuo = selectedPart.audioNuo,
                        OriginTopicGuid = selectedPart.OriginTopicGuid,
                        AuthorRightInt = selectedPart.AuthorRightInt
                    };

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editPartBtn_Click(...)",
                        "Creating and openning AddEditLearningPart form");

                    // The group type is read through Priemone and PriemoneGroup; any exception on
                    // that chain, such as a null navigation property, is swallowed and leaves 0.
                    int currentGroupType = 0;
                    try
                    {
                        currentGroupType = selectedPart.Priemone.PriemoneGroup.type_id;
                    }
                    catch { }

                    List<TreeMapItem> topics = new List<TreeMapItem>();

                    // Topics are collected only when NotIn(1, 3) holds for the group type;
                    // otherwise the form gets an empty list. A part whose group can't be reached
                    // goes through this check with the fallback 0.
                    if (currentGroupType.NotIn(1, 3)) topics = GetTopicsList();

                    var editPart = new AddEditLearningPart(partEntity, topics, currentGroupType, users, volumes);
                        
                    editPart.ShowDialog();

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editPartBtn_Click(...)",
                        "Checking if need to save learning part");
                    if (editPart.NeedToSave)
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editPartBtn_Click(...)",
                            "Getting data from form");
                        // The copy-back mirrors the scratch initializer field for field, writing
                        // onto the tracked part so that SaveChanges picks the edits up.
                        selectedPart.part_title = partEntity.part_title;
                        selectedPart.nr = partEntity.nr;
                        selectedPart.description = partEntity.description;
                        selectedPart.keywords = partEntity.keywords;
                        selectedPart.author_id = partEntity.author_id;
                        selectedPart.start_date = partEntity.start_date;
                        selectedPart.plan_finish_date = partEntity.plan_finish_date;
                        selectedPart.finish_date = partEntity.finish_date;
                        selectedPart.apimtysTipasID = partEntity.apimtysTipasID;
                        selectedPart.apimtysNuo = partEntity.apimtysNuo;
                        selectedPart.apimtysIki = partEntity.apimtysIki;
                        selectedPart.lenteliuNuo = partEntity.lenteliuNuo;
                        selectedPart.LenteliuIki = partEntity.LenteliuIki;
                        selectedPart.pavIki = partEntity.pavIki;
                        selectedPart.pavNuo = partEntity.pavNuo;
                        selectedPart.videoIki = partEntity.videoIki;
                        selectedPart.videoNuo = partEntity.videoNuo;
                        selectedPart.audioIki = partEntity.audioIki;
                        selectedPart.audioNuo = partEntity.audioNuo;
                        selectedPart.OriginTopicGuid = partEntity.OriginTopicGuid;
                        selectedPart.AuthorRightInt = partEntity.AuthorRightInt;

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editPartBtn_Click(...)",
                            "Refreshing learning implementation view");
                        var selectedGroup = learningPartsListBox.SelectedItem as PriemoneGroup;
                        RefreshLearningImpView(selectedGroup);

                        NeedToSave = true;
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editPartBtn_Click(...)",
                        "Learning part is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.editPartBtn_Click(...)",
                    "Error editing learning part", ex);
            }
        }

        /// <summary>
        /// Collects topic entries for the part forms from the project's type_id 1 groups that are
        /// not deleted. For each of their non-deleted Priemones with a TopicTreeID, the tree under
        /// that id is flattened by GetTreeItemsList with no indent. Order follows the group and
        /// Priemone collections, and the result is empty when no such Priemone exists.
        /// </summary>
        private List<TreeMapItem> GetTopicsList()
        {
            List<TreeMapItem> topicsList = new List<TreeMapItem>();
            var groups = _entityProject.PriemoneGroups.Where(t => t.type_id == 1 && !t.IsDeleted).ToList();
            foreach (var group in groups)
            {
                var uses = group.Priemones.Where(t => t.TopicTreeID.HasValue && !t.IsDeleted).ToList();
                foreach (var use in uses)
                {
                    topicsList.AddRange(GetTreeItemsList(use.TopicTreeID.Value, ""));
                }
            }
            return topicsList;
        }

        /// <summary>
        /// Flattens one topic tree from its root id into display items. The root is loaded from
        /// _db.TopicTrees, and a missing id yields an empty list. If any PriemonePart linked to the
        /// root is flagged deleted, the whole tree is skipped. The root's name is prefixed with its
        /// TopicNumber and a space unless the number is "0": root "0" titled "Course" gives
        /// "Course", root "2" titled "Intro" gives "2 Intro".
        /// </summary>
        private List<TreeMapItem> GetTreeItemsList(int topId, string tabSpace)
        {
            var subList = new List<TreeMapItem>();
            var topic = _db.TopicTrees.FirstOrDefault(t => t.ID == topId);
            if(null != topic)
            {
                if (!topic.PriemoneParts.Any(p => p.IsDeleted))
                {
                    string mark = "";
                    if(topic.TopicNumber != "0")
                    {
                        mark = topic.TopicNumber + " ";
                    }
                    subList.Add(new TreeMapItem() { Id = topic.ID, Name = tabSpace + mark + topic.TopicTitle, GuidId = topic.GuidID });
           
                    if(topic.TopicTree1.Any())
                    {
                        // Children are indented four spaces deeper than their parent.
                        subList.AddRange(GetSubItems(topic, tabSpace + "    "));
                    }
                }
            }

            return subList;
        }

        /// <summary>
        /// Recursively lists all descendants of treeNode through TopicTree1, depth first, each
        /// parent before its children, adding four spaces of indent per level. Each child is
        /// listed; the number prefix is added only when the number is not "0" and none of that
        /// node's parts is flagged deleted. Trace: root "Course" with child "1" Intro and
        /// grandchild "1.1" Basics gives "Course", "    1 Intro", "        1.1 Basics".
        /// </summary>
        private List<TreeMapItem> GetSubItems(TopicTree treeNode, string tabSpace)
        {
            var treeList = new List<TreeMapItem>();

            foreach (var tree in treeNode.TopicTree1)
            {
                string mark = "";
                if (tree.TopicNumber != "0")
                {
                    if (!tree.PriemoneParts.Any(p => p.IsDeleted))
                    {
                        mark = tree.TopicNumber + " ";
                    }
                }
                treeList.Add(new TreeMapItem { Id = tree.ID, Name = tabSpace + mark + tree.TopicTitle, GuidId = tree.GuidID });
                
                if (tree.TopicTree1.Any())
                {
                    treeList.AddRange(GetSubItems(tree, tabSpace + "    "));
                }
            }

            return treeList;
        }

        /// <summary>
        /// Creates a part for the Priemone selected in the LearningParts view. The new PriemonePart
        /// gets a fresh part_code and the next number after the highest non-deleted nr. After
        /// AddEditLearningPart reports NeedToSave, the Priemone gets a root TopicTree if it has
        /// none, the part gets its own two-node topic tree, and the part is added to the Priemone's
        /// parts.
        /// </summary>
        private void newPartBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newPartBtn_Click(...)",
                "Creating new part");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newPartBtn_Click(...)",
                    "Getting selected learning implementation");
                Priemone selectedItem = _learningImpView.SelectedLearningImp;

                if (null != selectedItem)
                {
                    var users = _entityProject.j_project_users.Where(t => t.IsAuthor && !t.IsDeleted).ToList();
                    var volumes = _db.KL_Apimtys.ToList();

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newPartBtn_Click(...)",
                        "Creating implementation part object");
                    // AuthorRightInt starts at 20 and CurrentOwnerRole at "PM"; part_code is a new
                    // Guid per created part.
                    var newPartEntity = new PriemonePart
                    {   
                        CurrentOwnerRole = "PM",
                        part_code = Guid.NewGuid(),
                        AuthorRightInt = 20
                    };

                    // Numbering ignores deleted parts: with live parts 1, 2 and 5 and a deleted 6,
                    // the new part gets 6; with no live parts it gets 1.
                    var lastPart =
                        selectedItem.PriemoneParts.Where(part => !part.IsDeleted).OrderByDescending(
                            part => part.nr).FirstOrDefault();

                    if (null == lastPart)
                    {
                        newPartEntity.nr = 1;
                    }
                    else
                    {
                        newPartEntity.nr = lastPart.nr + 1;
                    }

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newPartBtn_Click(...)",
                        "Creating and openning AddEditLearningPart form");

                    int currentGroupType = 0;
                    try
                    {
                        currentGroupType = selectedItem.PriemoneGroup.type_id;
                    }
                    catch { }

                    List<TreeMapItem> topics = new List<TreeMapItem>();

                    if (currentGroupType.NotIn(1, 3)) topics = GetTopicsList();

                    var newPart = new AddEditLearningPart(newPartEntity, topics, currentGroupType, users, volumes);

                    // The dialog edits newPartEntity directly, since it is not yet attached
                    // anywhere; cancelling simply drops it.
                    newPart.ShowDialog();
                    if (newPart.NeedToSave)
                    {
                        //Add edit part generates item level 0 manual...
                        if (null == selectedItem.TopicTree)
                        {
                            // Root for a Priemone that has none: number "0", the Priemone's title
                            // and no parent. It is attached through the navigation property, so it
                            // is inserted with the project on the next save.
                            var topic = new TopicTree
                                            {
                                                GuidID = Guid.NewGuid().ToString(), 
                                                TopicTitle = selectedItem.Title,
                                                TopicNumber = "0",
                                                ParentID = null
                                            };
                            selectedItem.TopicTree = topic;
                        }

                        // Each new part gets its own tree: a level-0 node numbered "0" with a
                        // fixed title, and one child numbered "1". This tree is attached to the
                        // part, not placed under the Priemone's root.
                        var manualLvl0 = new TopicTree
                                         {
                                             GuidID = Guid.NewGuid().ToString(), 
                                             TopicTitle = "Top level manual", 
                                             TopicNumber = "0"
                                         };

                        // The child's title is read after ShowDialog, so it carries the title
                        // entered in the form.
                        var manualLvl1 = new TopicTree
                                         {
                                             GuidID = Guid.NewGuid().ToString(), 
                                             TopicTitle = newPartEntity.part_title, 
                                             TopicNumber = "1"
                                         };
                        manualLvl0.TopicTree1.Add(manualLvl1);
                        
                        newPartEntity.TopicTree = manualLvl0;

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newPartBtn_Click(...)",
                            "Saving part data");
                        // Adding through the Priemone's collection links the part and its topic
                        // nodes into the project graph that DoSave commits.
                        selectedItem.PriemoneParts.Add(newPartEntity);

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newPartBtn_Click(...)",
                            "Refreshing group");
                        var selectedGroup = learningPartsListBox.SelectedItem as PriemoneGroup;
                        RefreshLearningImpView(selectedGroup);

                        NeedToSave = true;
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.newPartBtn_Click(...)",
                        "Learning implementation is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newPartBtn_Click(...)",
                    "Failed to creat new part", ex);
            }
        }

        /// <summary>
        /// Edits the selected Priemone through a scratch copy of its descriptive fields.
        /// AddEditLearningImp gets the KL_Apimtys and KL_NumeravimoTipai lists, and only on
        /// NeedToSave are the same thirteen fields copied back before the group view is reloaded.
        /// </summary>
        private void editLPBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                    "Editing learning implementation");

            try
            {
                if (null != _learningImpView)
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                        "Getting selected learning implementation");
                    Priemone selectedItem = _learningImpView.SelectedLearningImp;

                    if (null != selectedItem)
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                            "Getting volumes");
                        var volumes = _db.KL_Apimtys.ToList();

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                            "Gettig numbering types");
                        var numberingTypes = _db.KL_NumeravimoTipai.ToList();

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                            "Creating implementation object");
                        var learningImpEntity = new Priemone
                        {
                             Title = selectedItem.Title,
                             description = selectedItem.description,
                             apimtysTipasID = selectedItem.apimtysTipasID,
                             apimtysNuo = selectedItem.apimtysNuo,
                             apimtysIki = selectedItem.apimtysIki,
                             start_date = selectedItem.start_date,
                             finish_date = selectedItem.finish_date,
                             plan_finish_date = selectedItem.plan_finish_date,
                             pav_lentele = selectedItem.pav_lentele,
                             pav_paveikslai = selectedItem.pav_paveikslai,
                             pav_video = selectedItem.pav_video,
                             pav_audio = selectedItem.pav_audio,
                             numeravimasID = selectedItem.numeravimasID
                        };

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                            "Creating and openning AddEditLearningImp form");
                        // The form edits learningImpEntity, not the tracked Priemone, so
                        // cancelling changes nothing.
                        var editImp = new AddEditLearningImp(learningImpEntity, volumes, numberingTypes);
                        editImp.ShowDialog();

                        if (editImp.NeedToSave)
                        {
                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                                "Saving data");
                            selectedItem.Title = learningImpEntity.Title;
                            selectedItem.description = learningImpEntity.description;
                            selectedItem.apimtysTipasID = learningImpEntity.apimtysTipasID;
                            selectedItem.apimtysNuo = learningImpEntity.apimtysNuo;
                            selectedItem.apimtysIki = learningImpEntity.apimtysIki;
                            selectedItem.start_date = learningImpEntity.start_date;
                            selectedItem.finish_date = learningImpEntity.finish_date;
                            selectedItem.plan_finish_date = learningImpEntity.plan_finish_date;
                            selectedItem.pav_lentele = learningImpEntity.pav_lentele;
                            selectedItem.pav_paveikslai = learningImpEntity.pav_paveikslai;
                            selectedItem.pav_video = learningImpEntity.pav_video;
                            selectedItem.pav_audio = learningImpEntity.pav_audio;
                            selectedItem.numeravimasID = learningImpEntity.numeravimasID;

                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                                "Refreshing group items");
                            var selectedGroup = learningPartsListBox.SelectedItem as PriemoneGroup;
                            if (null != selectedGroup) RefreshLearningImpView(selectedGroup);

                            NeedToSave = true;
                        }

                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                            "Learning implementation is null");
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                        "Learning implementation view is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.editLPBtn_Click(...)",
                    "Error editing learning implementation", ex);
            }
        }

        /// <summary>
        /// Adds a Priemone to the group selected in learningPartsListBox. The new item's start date
        /// is now; it is edited in AddEditLearningImp, and on NeedToSave it gets a root TopicTree
        /// before it joins the group's Priemones and the view is reloaded. Cancelling leaves the
        /// group unchanged.
        /// </summary>
        private void newLPBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                    "Creating new learning implementation");
            
            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                    "Getting selected group");
                var selectedGroup = learningPartsListBox.SelectedItem as PriemoneGroup;
                if (null != selectedGroup)
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                        "Creating implementation object");
                    var newItem = new Priemone();
                    newItem.start_date = DateTime.Now;

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                        "Getting volumes");
                    var volumes = _db.KL_Apimtys.ToList();

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                        "Getting numberings");
                    var numberings = _db.KL_NumeravimoTipai.ToList();

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                        "Creating and openning AddEditLearningImp form");
                    var editImp = new AddEditLearningImp(newItem, volumes, numberings);
                    editImp.ShowDialog();
                    if(editImp.NeedToSave)
                    {
                        //Create manual level 0 for new implementation
                        var topic = new TopicTree {GuidID = Guid.NewGuid().ToString(), 
                                                   TopicTitle = newItem.Title,
                                                   TopicNumber = "0",
                                                   ParentID = null};
                        // The root is built after the dialog, so its title is the title entered in
                        // the form; number "0" matches the roots made in newPartBtn_Click.
                        newItem.TopicTree = topic;

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                            "Adding new implementation");
                        selectedGroup.Priemones.Add(newItem);

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                            "Refreshing group items");
                        RefreshLearningImpView(selectedGroup);

                        NeedToSave = true;
                    }

                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                        "Group is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.newLPBtn_Click(...)",
                    "Error creating new implementation", ex);
            }
        }

        /// <summary>
        /// Edits the selected group through a scratch copy of nr, type_id and Title; on NeedToSave
        /// they are written back and the list is rebound so the new title shows. type_id 1 groups
        /// enable the wizard and feed GetTopicsList, so changing the type changes both.
        /// </summary>
        private void editGroupBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editGroupBtn_Click(...)", 
                    "Editing group");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editGroupBtn_Click(...)", 
                    "Getting selected group");
                var selectedGroup = learningPartsListBox.SelectedItem as PriemoneGroup;
                if (null != selectedGroup)
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editGroupBtn_Click(...)", 
                        "Creating group object");
                    var group = new PriemoneGroup
                                    {
                                        nr = selectedGroup.nr,
                                        type_id = selectedGroup.type_id,
                                        Title = selectedGroup.Title
                                    };

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editGroupBtn_Click(...)", 
                        "Creating and openning AddEditLearningGroup form");
                    var editImp = new AddEditLearningGroup(group);
                    editImp.ShowDialog();
                    if(editImp.NeedToSave)
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editGroupBtn_Click(...)", 
                            "Saving group data");
                        selectedGroup.nr = group.nr;
                        selectedGroup.type_id = group.type_id;
                        selectedGroup.Title = group.Title;

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.editGroupBtn_Click(...)", 
                            "Refreshing data");
                        RefreshLearningParts();

                        NeedToSave = true;
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.editGroupBtn_Click(...)", 
                        "Group is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.editGroupBtn_Click(...)", 
                    "Error editing group", ex);
            }
        }

        /// <summary>
        /// Creates a group numbered after the current count of groups, deleted ones included, with
        /// type_id 1 as default. With two live groups and one deleted, the new group gets nr 4. On
        /// NeedToSave it is added to the project's collection, which DoSave inserts, and the list
        /// is rebound.
        /// </summary>
        private void newGroupBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newGroupBtn_Click(...)",
                    "Creating new group");

            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newGroupBtn_Click(...)",
                    "Creating group object");
                var group = new PriemoneGroup
                                    {
                                        nr = _entityProject.PriemoneGroups.Count() + 1,
                                        type_id = 1
                                    };

                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newGroupBtn_Click(...)",
                    "Creating and openning AddEditLearningGroup form");
                var addGroup = new AddEditLearningGroup(group);
                addGroup.ShowDialog();
                if(addGroup.NeedToSave)
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newGroupBtn_Click(...)",
                        "Saving data");
                    _entityProject.PriemoneGroups.Add(group);

                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.newGroupBtn_Click(...)",
                        "Refreshing data");
                    RefreshLearningParts();

                    NeedToSave = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.newGroupBtn_Click(...)",
                    "Error creating new group", ex);
            }
        }
        #endregion

        /// <summary>
        /// Handler for Global.RefreshPartsEvent: reloads the LearningParts view for the selected
        /// group. With no selection or no view, RefreshLearningImpView clears the wizard flag
        /// instead.
        /// </summary>
        private void Global_RefreshPartsEvent()
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.Global_RefreshPartsEvent()", 
                "Refreshing parts in group");
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.Global_RefreshPartsEvent()", 
                "Getting selected group");
            var selectedGrp = learningPartsListBox.SelectedItem as PriemoneGroup;
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.Global_RefreshPartsEvent()", 
                "Calling refresh");
            RefreshLearningImpView(selectedGrp);    
        }

        /// <summary>
        /// Shows the LearningParts view for the selected group and sets the group-level ribbon
        /// flags. e is null when menuStackPanel_IsVisibleChanged calls this directly; then an
        /// existing view is reused, while a real selection change always builds a new view for the
        /// new group. With no selection, the group buttons are disabled and an empty view is shown.
        /// </summary>
        private void learningPartsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                "Changing learning part view");
            
            try
            {
                Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                    "Getting list box container");
                // Real events pass the list box as sender, and the direct call passes
                // learningPartsListBox, so this check passes in both cases.
                var selectedContainer = sender as ListBox;
                if(null != selectedContainer)
                {
                    Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                        "Getting selected group");
                    var selectedGroup = selectedContainer.SelectedItem as PriemoneGroup;
                    if (null != selectedGroup)
                    {
                        // Wizard rule: enabled only for a type_id 1 group with at least one
                        // non-deleted Priemone; a type_id 1 group whose only Priemone is deleted
                        // disables it.
                        var enablePartListBtn = selectedGroup.Priemones.Any(p => !p.IsDeleted);

                        if (selectedGroup.type_id == 1 && enablePartListBtn)
                        {
                            _ribbonBtnsState.Project_LearningPartsWizardBtn_IsEnabled = true;
                        }
                        else
                        {
                            _ribbonBtnsState.Project_LearningPartsWizardBtn_IsEnabled = false;
                        }

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                            string.Format("Selected group {0}", selectedGroup.Title));

                        // With a group selected, editing it, deleting it and adding a Priemone to
                        // it become possible.
                        _ribbonBtnsState.Project_LearningPartsEditGroupBtn_IsEnabled = true;
                        _ribbonBtnsState.Project_LearningPartsDeleteGroupBtn_IsEnabled = true;
                        _ribbonBtnsState.Project_LearningPartsAddLPBtn_IsEnabled = true;

                        if(null == e)
                        {
                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                                "Called from code");
                            if(null == _learningImpView) _learningImpView = new LearningParts(selectedGroup.Priemones.ToList(), _ribbonBtnsState);
                        }
                        else
                        {
                            Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                                "Called from event");
                            // A real selection change always builds a new view, because the
                            // existing view holds the previous group's Priemones.
                            _learningImpView = new LearningParts(selectedGroup.Priemones.ToList(), _ribbonBtnsState);
                        }

                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                            "Openning view");
                        subViewContainer.Content = _learningImpView;
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Info, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                            "Group is not selected");

                        _ribbonBtnsState.Project_LearningPartsEditGroupBtn_IsEnabled = false;
                        _ribbonBtnsState.Project_LearningPartsDeleteGroupBtn_IsEnabled = false;
                        _ribbonBtnsState.Project_LearningPartsAddLPBtn_IsEnabled = false;

                        // An empty view instead of null, so subViewContainer still shows the
                        // section and the handlers that read _learningImpView get an instance.
                        _learningImpView = new LearningParts(new List<Priemone>(), _ribbonBtnsState);
                        subViewContainer.Content = _learningImpView;
                    }
                }
                else
                {
                    Log.WriteLog(LogLevel.Warning, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                        "List box container is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.ProjectViewControl.learningPartsListBox_SelectionChanged(...)",
                    "Error changing learning part view", ex);
            }
        }
    }
}
