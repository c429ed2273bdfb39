/*
 * Hosts an editor for a multi-video job: a ribbon tab with buttons, a tree of works that each hold
 * parts, and a work area showing an editor for the selected tree node. The constructor builds the
 * tab, disables the editing buttons when read-only, and loads the tree into WorkData, which every
 * button and drag handler then reads and changes. The drag-over and drop-completed handlers
 * correct drop positions so works stay at the top level and parts stay inside works. The preview
 * button serializes WorkData to JSON, fills an HTML template with it and a preview URL chosen from
 * the database, writes the result into the job folder and opens it. The close button removes the
 * view and then deletes that folder.
 */
namespace BrireVia.ViewControls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using Galvetix.Base.Utils;
    using SOLVALIN.ConnectionString;
    using SOLVALIN.MultiVideo;
    using SYVORA;
    using TelvoNex;
    using TelvoNex.Helpers.Base;
    using TelvoNex.SystemInfo;
    using NSVCDAL;
    using Telerik.Windows.Controls;
    using Telerik.Windows.DragDrop;
    using Directory = System.IO.Directory;
    using Path = System.IO.Path;

    /// <summary>
    /// Multi video
    /// </summary>
    public partial class WorkMultiVideo : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// Fixed at construction; it drives which ribbon buttons are enabled, whether the tree
        /// allows drag and drop, and the suffix added to the tab header.
        /// </summary>
        private readonly bool _isReadOnly;
        private string _controlId;
        /// <summary>
        /// Its Path is used as the job folder: part editors receive it, the preview copy is written
        /// there, and closing deletes it recursively.
        /// </summary>
        private readonly MultiVideoWorkDto _workDto;

        /// <summary>
        /// Built once in CreateTab and returned by TabControl; the three groups below are added to
        /// it in the order work, work part, general.
        /// </summary>
        private readonly RadRibbonTab _tab = new RadRibbonTab();
        private readonly RadRibbonGroup _workGroup = new RadRibbonGroup();
        private readonly RadRibbonGroup _workItemGroup = new RadRibbonGroup();
        private readonly RadRibbonGroup _generalGroup = new RadRibbonGroup();

        private readonly CustomControls.NsRadRibbonButton _addWorkBtn = new CustomControls.NsRadRibbonButton();
        private readonly CustomControls.NsRadRibbonButton _deleteWorkBtn = new CustomControls.NsRadRibbonButton();

        private readonly CustomControls.NsRadRibbonButton _addWorkItemBtn = new CustomControls.NsRadRibbonButton();
        private readonly CustomControls.NsRadRibbonButton _deleteWorkItemBtn = new CustomControls.NsRadRibbonButton();

        private readonly CustomControls.NsRadRibbonButton _previewItemBtn = new CustomControls.NsRadRibbonButton();

        private readonly CustomControls.NsRadRibbonButton _closeItemBtn = new CustomControls.NsRadRibbonButton();

        /// <summary>        /// Inicializuoja klasę <see cref="WorkMultiVideo" />.        /// </summary>
        public WorkMultiVideo(MultiVideoWorkDto data, bool isReadOnly)
        {
            // Setting DataContext to this makes the XAML bindings resolve against this control's
            // own members.
            this.InitializeComponent();
            this.DataContext = this;
            this._workDto = data;
            this._isReadOnly = isReadOnly;
            // CreateTab attaches the click handlers; InitWorkTree then fills WorkData, which every
            // click and drag handler relies on.
            this.CreateTab();
            this.SetPartReadonly(this._isReadOnly);
            this.InitWorkTree(this._isReadOnly);
        }

        /// <summary>Gauna/nustato control id.</summary>/// <value>Id.</value>
        public string ControlId { get { return this._controlId; } set { this._controlId = value; this._tab.Tag = value; } }

        /// <summary>        /// Gauna lapą. </summary>        /// <value>Rodyklė į lapą.</value>
        public RadRibbonTab TabControl
        {
            get
            {
                // The header is recomputed on every read, so a changed Title appears the next time
                // the tab is fetched; a null DTO gives a placeholder title, and read-only mode
                // appends a suffix.
                this._tab.Header = (this._workDto != null) ? this._workDto.Title : "[Naujas darbas]"; if (this._isReadOnly) { this._tab.Header += "(tik skaitymas)"; }
                return this._tab;
            }
        }

        private bool _needToSave = false;

        /// <summary>Gauna arba nustato paženklinimą kad reikia išsaugoti duomenis.</summary>/// <value>Požymis.</value>
        public bool NeedToSave { get { return this._needToSave; } private set => this._needToSave = value; }

        public void DoSave()
        {
        }

        /// <summary>
        /// Each button gets a hover image and one normal image used for both its large and small
        /// forms, then its Click handler; each group is added to the tab only after it is filled.
        /// </summary>
        private void CreateTab()
        {
            #region Work ---------------------------------------------------------------
            this._workGroup.Header = "Darbų veiksmai";

            this._addWorkBtn.Text = "Prodėti darbą";
            this._addWorkBtn.ToolTip = "";
            this._addWorkBtn.HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti.png", UriKind.Relative));
            this._addWorkBtn.LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti_.png", UriKind.Relative));
            this._addWorkBtn.SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti_.png", UriKind.Relative));
            this._addWorkBtn.Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
            this._addWorkBtn.Click += this.addWorkBtn_Click;
            this._workGroup.Items.Add(this._addWorkBtn);

            this._deleteWorkBtn.Text = "Ištrinti darbą";
            this._deleteWorkBtn.ToolTip = "";
            this._deleteWorkBtn.HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti.png", UriKind.Relative));
            this._deleteWorkBtn.LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti_.png", UriKind.Relative));
            this._deleteWorkBtn.SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti_.png", UriKind.Relative));
            this._deleteWorkBtn.Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
            this._deleteWorkBtn.Click += this.deleteWorkBtn_Click;
            this._workGroup.Items.Add(this._deleteWorkBtn);
            #endregion

            #region Work item ---------------------------------------------------------------

            this._workItemGroup.Header = "Darbų dalių veiksmai";

            this._addWorkItemBtn.Text = "Prodėti darbo dalį";
            this._addWorkItemBtn.ToolTip = "";
            this._addWorkItemBtn.HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti.png", UriKind.Relative));
            this._addWorkItemBtn.LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti_.png", UriKind.Relative));
            this._addWorkItemBtn.SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/ikelti_.png", UriKind.Relative));
            this._addWorkItemBtn.Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
            this._addWorkItemBtn.Click += this.addWorkItemBtn_Click;
            this._workItemGroup.Items.Add(this._addWorkItemBtn);

            this._deleteWorkItemBtn.Text = "Ištrinti darbo dalį";
            this._deleteWorkItemBtn.ToolTip = "";
            this._deleteWorkItemBtn.HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti.png", UriKind.Relative));
            this._deleteWorkItemBtn.LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti_.png", UriKind.Relative));
            this._deleteWorkItemBtn.SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/istrinti_.png", UriKind.Relative));
            this._deleteWorkItemBtn.Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
            this._deleteWorkItemBtn.Click += this.deleteWorkItemBtn_Click;
            this._workItemGroup.Items.Add(this._deleteWorkItemBtn);

            #endregion

            #region Common -------------------------------------------------------
            this._generalGroup.Header = "Bendri veiksmai";

            this._previewItemBtn.Text = "WEB peržiūra";
            this._previewItemBtn.ToolTip = "Generuoti dokumento WEB peržiūrą";
            this._previewItemBtn.HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkDoc/web_preview.png", UriKind.Relative));
            this._previewItemBtn.LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkDoc/web_preview_.png", UriKind.Relative));
            this._previewItemBtn.SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkDoc/web_preview_.png", UriKind.Relative));
            this._previewItemBtn.Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
            this._previewItemBtn.Click += this.webPreviewBtn_Click;
            this._generalGroup.Items.Add(this._previewItemBtn);

            this._closeItemBtn.Text = "Uždaryti";
            this._closeItemBtn.ToolTip = "";
            this._closeItemBtn.HoverLargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti.png", UriKind.Relative));
            this._closeItemBtn.LargeImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti_.png", UriKind.Relative));
            this._closeItemBtn.SmallImage = new BitmapImage(new Uri("/BrireVia;component/Images/Theme/Media/uzdaryti_.png", UriKind.Relative));
            this._closeItemBtn.Size = Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
            this._closeItemBtn.Click += this.closeBtn_Click;
            this._generalGroup.Items.Add(this._closeItemBtn);
            #endregion

            // The order of these three calls sets the left-to-right order of the groups on the
            // ribbon.
            this._tab.Items.Add(this._workGroup);
            this._tab.Items.Add(this._workItemGroup);
            this._tab.Items.Add(this._generalGroup);
        }

        /// <summary>Nustato visas dalis kaip tik skaitymui.</summary>
        /// <param name="isReadonly">Požymis</param>
        private void SetPartReadonly(bool isReadonly)
        {
            // Only the four editing buttons are switched; preview and close stay enabled in
            // read-only mode so the user can still view the job and leave it.
            this._addWorkBtn.IsEnabled = !isReadonly;
            this._deleteWorkBtn.IsEnabled = !isReadonly;
            this._addWorkItemBtn.IsEnabled = !isReadonly;
            this._deleteWorkItemBtn.IsEnabled = !isReadonly;
        }

        private void addWorkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The new work is appended to the end of WorkData, so it appears as the last top-level
            // node; its constructor gets two random 10-character strings and Guid.Empty.
            this.WorkData.Add(new MultiVideoWorkListDto(RandomValueGenerator.RandomString(10), RandomValueGenerator.RandomString(10), Guid.Empty));
        }

        private void deleteWorkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The first check catches an empty selection, the second catches a selected part; both
            // show the same message and stop before the confirmation dialog.
            if (this.WorkTree.SelectedItem == null) { MessageBox.Show("Nepasirinktas darbas kurį būtų galima ištrinti."); return; }
            if (this.WorkTree.SelectedItem as MultiVideoWorkListDto == null) { MessageBox.Show("Nepasirinktas darbas kurį būtų galima ištrinti."); return; }

            MessageBoxResult result = MessageBox.Show("Are you sure?",
                                                      "Delete Confirmation", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                // The parts of the removed work are in its Items collection, so they leave the
                // tree together with it.
                this.WorkData.Remove(this.WorkTree.SelectedItem as MultiVideoWorkListDto);
            }
        }

        private void addWorkItemBtn_Click(object sender, RoutedEventArgs e)
        {
            // Either a work or one of its parts may be selected; a selected part means the new
            // part goes into that part's work.
            if (this.WorkTree.SelectedItem == null) { MessageBox.Show("Nepasirinktas darbas kur pridėti naują kortelę."); return; }
            MultiVideoWorkListDto work = this.WorkTree.SelectedItem as MultiVideoWorkListDto;
            if (work == null)
            {
                // When the selection is a part, its owning work is found by searching WorkData.
                MultiVideoWorkItemListDto workItem = this.WorkTree.SelectedItem as MultiVideoWorkItemListDto;
                work = this.GetWorkContainingItem(workItem);
            }

            // If the selection is neither type or no owner is found, nothing is added and no
            // message is shown.
            if (work != null)
            {
                work.Items.Add(new MultiVideoWorkItemListDto(RandomValueGenerator.RandomString(10), RandomValueGenerator.RandomString(10), Guid.Empty));
                // Expanding the work makes the newly appended part visible in the tree.
                work.IsExpanded = true;
            }
        }

        private void deleteWorkItemBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.WorkTree.SelectedItem == null) { MessageBox.Show("Nepasirinktas darbas kurį būtų galima ištrinti."); return; }
            // Only parts pass this check; selecting a work here shows the message, since works are
            // deleted with the other button.
            if (this.WorkTree.SelectedItem as MultiVideoWorkItemListDto == null) { MessageBox.Show("Nepasirinktas darbas kurį būtų galima ištrinti."); return; }

            MessageBoxResult result = MessageBox.Show("Are you sure?",
                                                      "Delete Confirmation", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                MultiVideoWorkItemListDto workItem = this.WorkTree.SelectedItem as MultiVideoWorkItemListDto;
                // The owning work is looked up only after the user confirms, using the current
                // contents of WorkData.
                MultiVideoWorkListDto work = this.GetWorkContainingItem(workItem);
                work.Items.Remove(workItem);
            }
        }

        private void webPreviewBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SmartDbContext context = new SmartDbContext(false);

                // The current tree is stored into the DTO before serializing, so the DTO carries
                // the user's edits.
                this._workDto.Data = this.WorkData;
                // The JSON text is what replaces the content placeholder in the HTML template.
                this.OpenPreviewHtmlFile(Newtonsoft.Json.JsonConvert.SerializeObject(this._workDto.Data));
            }
            catch (Exception ex)
            {
                // Any failure, including from GetPreviewUrl or the file reads and writes, is only
                // logged; the user gets no message.
                Log.WriteLog(LogLevel.Error, "WorkMultiVideo.webPreviewBtn_Click()", "Klaida generuojant multi video WEB peržiūrą.", ex);
            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The view is removed from the global list and closed before the folder is deleted, so
            // a failed deletion does not keep the view open.
            Global.RemoveDocFromList(this._controlId);
            Global.CloseViewControl(this._controlId);
            try
            {
                // Deletes the whole job folder recursively, including any preview copy written
                // there; an error is logged with its message only.
                Directory.Delete(this._workDto.Path, true);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "WorkMultiVideo.closeBtn_Click()", $"{ex.Message}", null);
            }
        }

        #region Tree

        private void InitWorkTree(bool isReadOnly)
        {
            // Passing true registers the handlers for events the tree has already marked handled,
            // so they still run during the tree's own drag logic.
            DragDropManager.AddDragOverHandler(this.WorkTree, OnDragOver, true);
            DragDropManager.AddDragDropCompletedHandler(this.WorkTree, OnDropCompleted, true);
            this.WorkData = this.GetTreeData();
            this.WorkTree.ItemsSource = this.WorkData;
            this.WorkTree.IsDragPreviewEnabled = true;
            this.WorkTree.IsDropPreviewLineEnabled = true;
            this.WorkTree.IsDragTooltipEnabled = false;
            // In read-only mode nodes can still be selected and viewed but not moved.
            this.WorkTree.IsDragDropEnabled = !isReadOnly;
        }

        private void OnDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            // Get the drag and drop options. 
            TreeViewDragDropOptions options = DragDropPayloadManager.GetDataFromObject(e.Data,
                TreeViewDragDropOptions.Key) as TreeViewDragDropOptions;

            // The options are absent when the drag data did not come from a tree node, and a
            // source or target can be missing, for example over empty space; such drags are left
            // unchanged.
            if (options == null || options.DragSourceItem == null || options.DropTargetItem == null)
                return;

            // A work dropped inside another work is moved after it, keeping both as top-level
            // siblings.
            if (options.DragSourceItem.Item is MultiVideoWorkListDto          // Dragging Work list item
                && options.DropTargetItem.Item is MultiVideoWorkListDto       // Dropping on a Work list item
                && options.DropPosition == DropPosition.Inside)             // Trying to drop inside
            {
                options.DropPosition = DropPosition.After;
                // UpdateDragVisual redraws the drag preview so it shows the corrected position
                // instead of the original one.
                options.UpdateDragVisual();
            }
            else if (options.DragSourceItem.Item is MultiVideoWorkItemListDto          // Dragging Work item
               && options.DropTargetItem.Item is MultiVideoWorkItemListDto       // Dropping on a Work item
               && options.DropPosition == DropPosition.Inside)             // Trying to drop inside
            {
                // A part dropped inside another part is placed after it, so it ends up as a
                // sibling in the same work.
                options.DropPosition = DropPosition.After;
                options.UpdateDragVisual();
            }
            else if (options.DragSourceItem.Item is MultiVideoWorkItemListDto          // Dragging Work item
                && options.DropTargetItem.Item is MultiVideoWorkListDto       // Dropping on a Work list item
                && (options.DropPosition == DropPosition.After || options.DropPosition == DropPosition.Before))
            {
                // A part dropped just before or after a work is turned into a drop inside that
                // work, so it joins that work's Items.
                options.DropPosition = DropPosition.Inside;
                options.UpdateDragVisual();
            }
            else if (options.DragSourceItem.Item is MultiVideoWorkListDto          // Dragging Work list item
                && options.DropTargetItem.Item is MultiVideoWorkItemListDto)       // Dropping on a Work item
            {
                // Setting DropAction to None makes the preview show the drop of a work onto a part
                // as refused.
                options.DropAction = DropAction.None;
                options.UpdateDragVisual();
            }
        }

        /// <summary>
        /// The drag-over hook changes the preview and blocks a work dropped onto a part. The drop position is corrected again here,
        /// with the same three rules, so the drop itself agrees with what was shown. Works stay
        /// top-level siblings. A part never nests inside another part. A part dropped just before
        /// or after a work goes inside that work.
        /// </summary>
        private void OnDropCompleted(object sender, DragDropCompletedEventArgs e)
        {
            TreeViewDragDropOptions options = DragDropPayloadManager.GetDataFromObject(e.Data,
                TreeViewDragDropOptions.Key) as TreeViewDragDropOptions;

            if (options == null || options.DragSourceItem == null || options.DropTargetItem == null)
                return;

            if (options.DragSourceItem.Item is MultiVideoWorkListDto          // Dragging Work list item
                && options.DropTargetItem.Item is MultiVideoWorkListDto       // Dropping on a Work list item
                && options.DropPosition == DropPosition.Inside)             // Trying to drop inside
            {
                options.DropPosition = DropPosition.After;
            }
            else if (options.DragSourceItem.Item is MultiVideoWorkItemListDto          // Dragging Work item
               && options.DropTargetItem.Item is MultiVideoWorkItemListDto       // Dropping on a Work item
               && options.DropPosition == DropPosition.Inside)             // Trying to drop inside
            {
                options.DropPosition = DropPosition.After;
            }
            else if (options.DragSourceItem.Item is MultiVideoWorkItemListDto          // Dragging Work item
                && options.DropTargetItem.Item is MultiVideoWorkListDto       // Dropping on a Work list item
                && (options.DropPosition == DropPosition.After || options.DropPosition == DropPosition.Before))
            {
                options.DropPosition = DropPosition.Inside;
            }
            else if (options.DragSourceItem.Item is MultiVideoWorkListDto          // Dragging Work list item
                && options.DropTargetItem.Item is MultiVideoWorkItemListDto)       // Dropping on a Work item
            {
                // For a work dropped onto a part the position is not changed here; the event is
                // only marked handled.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds two works, the first with two parts and the second with three; every work and
        /// part gets a fresh Guid, and the part titles begin with a space.
        /// </summary>
        private MultiVideoWorkCollection GetTreeData()
        {
            return new MultiVideoWorkCollection(
                    new List<MultiVideoWorkListDto>()
            {
                new MultiVideoWorkListDto
                {
                    Guid= Guid.NewGuid(), Title = "Pirma",Description= "Pirmas aprasymas",
                    Items=new System.Collections.ObjectModel.ObservableCollection<MultiVideoWorkItemListDto>()
                    {
                        new MultiVideoWorkItemListDto {Guid= Guid.NewGuid(), Title = " Vid1",Description= "Vid1 descr"},
                        new MultiVideoWorkItemListDto {Guid= Guid.NewGuid(), Title = " Vid2",Description= "Vid2 descr"},
                    }
                },
                new MultiVideoWorkListDto
                {
                    Guid= Guid.NewGuid(), Title = "Antra",Description= "Antras aprasymas",
                    Items=new System.Collections.ObjectModel.ObservableCollection<MultiVideoWorkItemListDto>()
                    {
                        new MultiVideoWorkItemListDto {Guid= Guid.NewGuid(), Title = " Vid1",Description= "Vid1 descr"},
                        new MultiVideoWorkItemListDto {Guid= Guid.NewGuid(), Title = " Vid2",Description= "Vid2 descr"},
                        new MultiVideoWorkItemListDto {Guid= Guid.NewGuid(), Title = " Vid3",Description= "Vid3 descr"},
                    }
                },
            });
        }

        /// <summary>
        /// Bound as the tree's ItemsSource; the button and drag handlers change it directly, and
        /// the preview serializes it.
        /// </summary>
        public MultiVideoWorkCollection WorkData;

        /// <summary>
        /// Searches the works in order and returns the first whose Items contains the part, using
        /// the DTO's equality; works with null Items are skipped.
        /// </summary>
        private MultiVideoWorkListDto GetWorkContainingItem(MultiVideoWorkItemListDto item)
        {

            // A null part or a part found in no work gives null, which callers treat as "no
            // owner".
            if (item != null)
                return this.WorkData.FirstOrDefault(work => work.Items != null && work.Items.Contains(item));
            else
                return null;
        }

        private void WorkTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Starts true and is cleared whenever the selection is not a work.
            bool isWorkNode = true;
            MultiVideoWorkListDto worklistSel = null;
            MultiVideoWorkItemListDto workItemListSel = null;

            worklistSel = this.WorkTree.SelectedItem as MultiVideoWorkListDto;
            if (worklistSel == null)
            {
                // When the selection is cleared, both variables stay null, so the else branch
                // creates a part editor with a null part.
                workItemListSel = this.WorkTree.SelectedItem as MultiVideoWorkItemListDto;
                worklistSel = this.GetWorkContainingItem(workItemListSel);
                isWorkNode = false;
            }

            // The panel holds one editor at a time; the previous editor is removed before the new
            // one is added.
            WorkAreaPanel.Children.Clear();
            if (isWorkNode)
            {
                this.WorkAreaPanel.Children.Add(new SubViews.MultiVideo.MultiVideoWorkControl(worklistSel));
            }
            else
            {
                // The part editor receives the job folder path together with the selected part.
                this.WorkAreaPanel.Children.Add(new SubViews.MultiVideo.MultiVideoWorkItemControl(this._workDto.Path, workItemListSel));
            }
        }
        #endregion

        #region HTML
        /// <summary>
        /// Copies the preview template into the job folder, replacing the URL, content and GUID
        /// placeholders on each line, then opens the copy.
        /// </summary>
        private void OpenPreviewHtmlFile(string contentData)
        {
            string url = this.GetPreviewUrl();
            string previewHtml = Global.GetMultiVideoPreviewHtmlPath();
            // The copy keeps the template's file name and is placed in the job folder; the
            // StreamWriter overwrites any earlier copy of the same name.
            string copyDestFileName = $"{this._workDto.Path}\\{Path.GetFileName(previewHtml)}";

            StreamReader reader = new StreamReader(previewHtml);
            StreamWriter toFile = new StreamWriter(copyDestFileName);

            string line;
            // One GUID is generated per preview, and the same value fills every GUID placeholder
            // in the file.
            string guidid = Guid.NewGuid().ToString();

            // Placeholders are replaced line by line, so a placeholder split across two lines is
            // not matched; Write rather than WriteLine joins the template's lines without line
            // breaks in the copy.
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Replace("[_url_]", url);
                line = line.Replace("[_contentData_]", contentData);
                line = line.Replace("[_guid_]", guidid);
                toFile.Write(line);
            }

            // Both streams are closed before Process.Start, so the copy is fully written and
            // released when it is opened.
            reader.Close();
            toFile.Close();

            // The written file path is handed to Process.Start so the copy opens outside the
            // application.
            System.Diagnostics.Process.Start(copyDestFileName);
        }

        /// <summary>Gauna dokumento peržiūros url</summary>
        /// <returns>URL</returns>
        private string GetPreviewUrl()
        {
            VcDbContext context = new VcDbContext(false);
            // Previews are first taken for the current client; rows with a null ClientId are used
            // only when the client has none of its own.
            var previews = context.ClientPreviews.Where(p => p.ClientId == NsUserInfo.VcClientId).ToList();
            previews = previews.Any() ? previews : context.ClientPreviews.Where(p => p.ClientId == null).ToList();
            // An internal preview is preferred when connections are allowed and its server IP is a
            // LAN address according to IpHelper.IsLanIp.
            ClientPreview curPreview = previews.FirstOrDefault(p => p.IsInternal);
            // IPAddress.Parse throws for text that is not an address; the exception reaches the
            // catch in webPreviewBtn_Click and is logged.
            if (curPreview != null &&
                curPreview.AllowConnection &&
                IpHelper.IsLanIp(System.Net.IPAddress.Parse($"{curPreview.ServerIp}")))
                return curPreview.Url;
            else
            {
                // Otherwise the first non-internal preview is used. For example, an internal
                // preview with AllowConnection false and an allowed external one gives the
                // external Url.
                ClientPreview curPreview2 = previews.FirstOrDefault(p => p.IsInternal == false);
                // An empty string is returned when no allowed non-internal preview exists, and it
                // is then written into the template as the URL.
                return curPreview2 != null && curPreview2.AllowConnection
                    ? curPreview2.Url
                    : "";
            }
        }

        #endregion
    }
}
