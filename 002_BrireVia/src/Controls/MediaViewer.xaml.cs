/*
 * Shows a collection of media items in a list box by binding a PhotoCollection as the grid's
 * DataContext. LoadData swaps in a new collection, a double-click raises
 * MediaItemDoubleClickedEvent with the clicked item, and the remaining methods expose or set the
 * selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelvoNex.Helpers.Base;
using BrireVia.Classes;
using TelvoNex;
using SOLVALIN.MediaWork;
using System.Collections.Generic;

namespace BrireVia.Controls
{
    public delegate void MediaItemDoubleClickedHandler(MediaItem item);

    /// <summary>
    /// Interaction logic for MediaViewer.xaml
    /// </summary>
    public partial class MediaViewer : NsUserControlBase
    {
        // Create the event using the delegate.
        public event MediaItemDoubleClickedHandler MediaItemDoubleClickedEvent;

        /// <summary>
        /// Starts as an empty collection so the bindings have a valid source before the first
        /// LoadData.
        /// </summary>
        private PhotoCollection _photos;

        public MediaViewer()
        {
            InitializeComponent();
            List<ViewMediaData> gd = new List<ViewMediaData>();
            _photos = new PhotoCollection(gd);
            mainGrid.DataContext = _photos;
        }

        public void LoadData(IEnumerable<ViewMediaData> data)
        {
            // References to the old collection and binding are dropped before a forced collection,
            // so the previous items can be reclaimed before the new set is built.
            _photos = null;
            mainGrid.DataContext = null;
            GC.Collect();
            _photos = new PhotoCollection(data);
            mainGrid.DataContext = _photos;
        }

        private void MediaViewListBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MediaItem selected = ((ListBox)sender).SelectedItem as MediaItem;

            if (selected != null)
            {
                // Checked so a double-click with no subscribers does nothing.
                if (MediaItemDoubleClickedEvent != null)
                    MediaItemDoubleClickedEvent(selected);
            }
        }

        public void SetSelectedItem(int index)
        {
            MediaViewListBox.SelectedIndex = index;
        }

        public MediaItem SelectedItem()
        {
            var retItem = MediaViewListBox.SelectedItem as MediaItem;
            return retItem;
        }

        public IList<MediaItem> SelectedItems()
        {
            // Reads the items' own IsSelected flags rather than the list box selection, so the
            // result can differ from SelectedItem.
            var retItems = _photos.Where(p => p.IsSelected).ToList();
            return retItems;
        }
     
    }
}
