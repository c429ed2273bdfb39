/*
 * Lets the user browse the images, audio and video of a part and of related parts. LoadData fills
 * a tree side menu, and selecting one of its media-kind nodes stores the part id and media kind in
 * shared fields, then UpdateData runs a modal download form for thumbnails of that kind and hands
 * the result to the viewer panel. Because that state lives in fields, UpdateData can be called
 * again from outside to refresh the current view. Double-clicking a viewer item looks up its file
 * record and opens a separate non-modal download form for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using TelvoNex.Helpers.Base;
using TelvoNex;
using Telerik.Windows.Controls;
using SYVORA;
using NSVCDAL;
using BrireVia.Classes;
using BrireVia.Forms;
using SOLVALIN.MediaWork;
using System.Windows.Controls.Primitives;

namespace BrireVia.Controls
{
    /// <summary>
    /// Interaction logic for MediaSelection.xaml
    /// </summary>
    public partial class MediaSelection : NsUserControlBase
    {
        /// <summary>
        /// Part id of the last chosen media-kind node; stays 0 until a selection is made.
        /// </summary>
        private int _selecttedPartId = 0;

        /// <summary>
        /// Media kind of the last selection; while it is Nothing, UpdateData loads nothing.
        /// </summary>
        private UpdateType _updateType = UpdateType.Nothing; 
        
        /// <summary>
        /// Carried as the DataContext of each media-kind node so the selection handler can recover
        /// both the part id and the media kind from the clicked node.
        /// </summary>
        class SelectionInfo
        {
            public SelectionInfo() { }

            public SelectionInfo(int id, string title, int type)
            {
                this.ID = id;
                this.Title = title;
                this.Type = type;
            }
            public int ID { get; set; }
            public string Title { get; set; }
            /// <summary>
            /// For tree nodes this holds an UpdateType cast to int; the part list built in LoadData
            /// uses 0 here and never reads it.
            /// </summary>
            public int Type { get; set; }
        }

        public MediaSelection()
        {
            InitializeComponent();
            mediaViewPanel.MediaItemDoubleClickedEvent += mediaViewPanel_MediaItemDoubleClickedEvent;
        }

        void mediaViewPanel_MediaItemDoubleClickedEvent(MediaItem item)
        {
            var db = new SmartDbContext(false);
            var dbPart = db.PartsMedias.Where(t => t.ID == item.Id).Select(p => new { p.ID, p.FileName, p.MediaType }).FirstOrDefault();

            if (dbPart == null)
                return;

            // Only the "i" media type may start while another media transfer is running; any other
            // type is refused with a warning box and nothing is opened.
            if (dbPart.MediaType != "i" && Global.IsMediaDownloadUploadWorking)
            {
                MessageBox.Show("Vienu metu galima užsakyti tik vieną siuntimo procesą.", "Siuntimas negalimas.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string tempFolder = Global.GetSubTmpFolder();
            string fullFileName = string.Format("{0}\\{1}", tempFolder, dbPart.FileName);

            // Shown non-modally, so the user can keep working in this control while the file
            // downloads into the temporary subfolder.
            var downForm = new SingleMediaDownloadForm(fullFileName, dbPart.ID, false) { ShowActivated = true };
            downForm.Show();
        }

        private void UpdateImages(int partId)
        {
            try
            {
                List<ViewMediaData> gd = new List<ViewMediaData>();

                // Falls back to a temporary subfolder when no last media path exists, and stores
                // it so later loads reuse the same folder.
                if (String.IsNullOrWhiteSpace(Global.LastMediaPath))
                    Global.LastMediaPath = Global.GetSubTmpFolder();

                MultipleMediaDownloadForm mediaForm = new MultipleMediaDownloadForm(partId, "i", Global.LastMediaPath, MediaDataDownloadTypeEnum.ThumbnailOnly);
                // ShowDialog blocks until the form closes, so GeneratedData is read only after the
                // download is done; if anything throws, the message is logged and the viewer keeps
                // its previous contents.
                mediaForm.ShowDialog();
                gd = mediaForm.GeneratedData;

                mediaViewPanel.LoadData(gd);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "MediaSelection.UpdateImages()", string.Format("{0}", ex.Message), null);
            }
        }

        /// <summary>
        /// Same flow as UpdateImages, but requests the "a" media type.
        /// </summary>
        private void UpdateAudio(int partId)
        {
            try
            {
                List<ViewMediaData> gd = new List<ViewMediaData>();

                if (String.IsNullOrWhiteSpace(Global.LastMediaPath))
                    Global.LastMediaPath = Global.GetSubTmpFolder();

                MultipleMediaDownloadForm mediaForm = new MultipleMediaDownloadForm(partId, "a", Global.LastMediaPath, MediaDataDownloadTypeEnum.ThumbnailOnly);
                mediaForm.ShowDialog();
                gd = mediaForm.GeneratedData;

                mediaViewPanel.LoadData(gd);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "MediaSelection.UpdateAudio()", string.Format("{0}", ex.Message), null);
            }
        }

        /// <summary>
        /// Same flow as UpdateImages, but requests the "v" media type.
        /// </summary>
        private void UpdateVideo(int partId)
        {
            try
            {
                List<ViewMediaData> gd = new List<ViewMediaData>();

                if (String.IsNullOrWhiteSpace(Global.LastMediaPath))
                    Global.LastMediaPath = Global.GetSubTmpFolder();

                MultipleMediaDownloadForm mediaForm = new MultipleMediaDownloadForm(partId, "v", Global.LastMediaPath, MediaDataDownloadTypeEnum.ThumbnailOnly);
                mediaForm.ShowDialog();
                gd = mediaForm.GeneratedData;

                mediaViewPanel.LoadData(gd);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "MediaSelection.UpdateVideo()", string.Format("{0}", ex.Message), null);
            }
        }

        /// <summary>
        /// Fills the side menu with the part and the media works of its group. Each gets an
        /// images, audio and video entry; every entry carries the part id in its Tag (where uploads
        /// go) and its SelectionInfo, so choosing one loads that kind of media.
        /// </summary>
        public void LoadData(int partId)
        {
            // The menu is cleared first, so an unknown partId leaves it empty rather than showing
            // stale entries.
            sideMenu.Items.Clear();
            var db = new SmartDbContext(false);
            var part = db.PriemoneParts.Where(t => t.ID == partId).Select(p => new { p.ID, p.part_title, p.grupe_ID }).FirstOrDefault();
            if (part == null)
                return;

            var parts = new List<SelectionInfo> { new SelectionInfo(part.ID, part.part_title, 0) };
            // Takes other non-deleted parts in the same group with tipasID 3, excluding the part
            // itself so it is not listed twice.
            var mediaWorks = db.PriemoneParts.Where(t => t.grupe_ID == part.grupe_ID && t.tipasID == 3 && t.ID != part.ID && !t.IsDeleted)
                               .Select(p => new { p.ID, p.part_title }).ToList();
            parts.AddRange(mediaWorks.Select(p => new SelectionInfo(p.ID, p.part_title, 0)));

            foreach (var p in parts)
            {
                var partItem = new RadTreeViewItem { Header = p.Title, Tag = p.ID, IsExpanded = true };
                // Parent and child nodes both carry the part id in Tag, so SelectedPartId gives
                // the same id whichever level is selected.
                partItem.Items.Add(new RadTreeViewItem { Header = "Paveikslai", Tag = p.ID, DataContext = new SelectionInfo(p.ID, p.Title, (int)UpdateType.Images) });
                partItem.Items.Add(new RadTreeViewItem { Header = "Audio", Tag = p.ID, DataContext = new SelectionInfo(p.ID, p.Title, (int)UpdateType.Audio) });
                partItem.Items.Add(new RadTreeViewItem { Header = "Video", Tag = p.ID, DataContext = new SelectionInfo(p.ID, p.Title, (int)UpdateType.Video) });
                sideMenu.Items.Add(partItem);
            }
        }

        /// <summary>
        /// Selecting a parent part node yields no SelectionInfo, so the handler returns and the
        /// previous part and media kind stay in effect.
        /// </summary>
        private void sideMenu_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var item = sideMenu.SelectedItem as RadTreeViewItem;
            var info = item != null ? item.DataContext as SelectionInfo : null;
            if (info == null)
                return;
            _selecttedPartId = info.ID;
            _updateType = (UpdateType)info.Type;
            UpdateData();
        }

        public MediaItem SelectedMedia()
        {
            var retMedia = mediaViewPanel.SelectedItem();
            return retMedia;
        }

        /// <summary>
        /// Returns null when nothing is selected or the node has no Tag; the unboxing cast relies
        /// on LoadData storing an int in every Tag.
        /// </summary>
        public int? SelectedPartId()
        {
            if (sideMenu.SelectedItem is RadTreeViewItem)
            {
                var item = (RadTreeViewItem)sideMenu.SelectedItem;
                if (item.Tag != null)
                {
                    int retVal = (int)item.Tag;
                    return retVal;
                }
            }
            return null;
        }

        /// <summary>
        /// The three media kinds are distinct values, so at most one load runs per call.
        /// </summary>
        public void UpdateData()
        {
            if (_updateType == UpdateType.Images)
                UpdateImages(_selecttedPartId);
            if (_updateType == UpdateType.Audio)
                UpdateAudio(_selecttedPartId);
            if (_updateType == UpdateType.Video)
                UpdateVideo(_selecttedPartId);
        }

    }
}
