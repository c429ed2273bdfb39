/*
 * Wraps one ViewMediaData record as a bindable item for a WPF picture list, loading its bitmap
 * from the record's path as soon as it is constructed. The constructor copies the record's fields
 * and builds the BitmapImage; any failure is logged and leaves a partly filled item rather than
 * throwing. Selection and the image raise PropertyChanged, but title, type and the usage flags do
 * not, so a view only refreshes for the first two.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace BrireVia.Classes
{
    public class MediaItem : INotifyPropertyChanged
    {
        private readonly int _id;
        private bool _isSelected;
        private readonly string _path;
        private readonly Uri _source;
        private string _title = string.Empty;
        private BitmapImage _image;
        /// <summary>
        /// Default kept when the record cannot be read, e.g. a null data argument throws on
        /// data.Id, leaving type Image and title empty.
        /// </summary>
        private SOLVALIN.MediaWork.ViewMediaDataType _type = SOLVALIN.MediaWork.ViewMediaDataType.Image;
        private bool _isUsed;
        private bool _isUsedInOlderVersion;

        /// <summary>
        /// Never throws: id, path, title and type are kept first; a failure after them is logged
        /// and leaves the picture unloaded.
        /// </summary>
        public MediaItem(ViewMediaData data)
        {
            try
            {
                _id = data.Id;
                _path = data.ImagePath;
                _title = data.ImageTitle;
                _type = data.Type;
                // new Uri throws on a null or relative path; the usage flags then stay false and
                // _image stays null.
                _source = new Uri(_path);

                _isUsed = data.IsUsed;
                _isUsedInOlderVersion = data.IsUsedInOlderVersion;

                _image = new BitmapImage();
                _image.BeginInit();
                _image.CacheOption = BitmapCacheOption.None;
                // BypassCache with IgnoreImageCache makes a repeat load of the same path read the
                // file again, so a replaced file shows its new content.
                _image.UriCachePolicy =
                    new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                // OnLoad reads the whole file during EndInit, so the file is not held open
                // afterwards.
                _image.CacheOption = BitmapCacheOption.OnLoad;
                _image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                _image.UriSource = _source;
                _image.EndInit();
            }
            catch (Exception ex)
            {
                // Only reached when the image object was created before the failure; it is left
                // without a source.
                if (_image != null)
                {
                    _image.UriSource = null;
                }
                TelvoNex.Log.WriteLog(TelvoNex.LogLevel.Error, "MediaItem.MediaItem()",
                    "Klaida inicijuojant media item.", ex);
            }
        }

        public int Id
        {
            get { return _id; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Returns the raw path string, not the parsed Uri.
        /// </summary>
        public string Source
        {
            get { return _path; }
        }

        public BitmapImage Image
        {
            get { return _image; }
            set
            {
                _image = value;
                OnPropertyChanged("Image");
            }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public SOLVALIN.MediaWork.ViewMediaDataType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public bool IsUsed
        {
            get { return _isUsed; }
            set { _isUsed = value; }
        }

        public bool IsUsedInOlderVersion
        {
            get { return _isUsedInOlderVersion; }
            set { _isUsedInOlderVersion = value; }
        }

        public override String ToString()
        {
            // Falls back from the Uri text to the raw path, then to empty: a relative path such as
            // "a.png" fails Uri parsing, so this returns "a.png".
            return _source != null ? _source.ToString() : (_path ?? string.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed between the check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
