/*
 * A WPF window that downloads a set of media files for a part, or for a list of media IDs, into a
 * folder, then exposes the local file paths to the caller. Showing the window triggers
 * Window_Activated, which starts a BackgroundWorker exactly once. The worker queries the media
 * rows, then awaits DownloadMedia for each row. Each call saves the full file, the thumbnail or
 * both, according to the download type. Progress events from the SqlFsHelper and per-file counters
 * are marshalled to the UI through Dispatcher.Invoke, and the window closes itself when the loop
 * ends.
 */
using BrireVia.Classes;
using BrireVia.Controls;
using BrireVia.CustomControls;
using SYVORA;
using TelvoNex;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Galvetix.Base.Utils;
using SOLVALIN.MediaWork;
using TelvoNex.Helpers;
using TelvoNex.Helpers.Base;
using System.Data.Common;
using System.IO;
using System.ComponentModel;

namespace BrireVia.Forms
{
    public partial class MultipleMediaDownloadForm : NsWindowBase
    {
        #region global variables

        readonly int _partId;
        readonly List<int> _partMediaIds = new List<int>();
        readonly string _mediaType = String.Empty;
        readonly string _savePath = String.Empty;

        /// <summary>
        /// Decides in DownloadMedia whether the full file, the thumbnail or both are fetched for
        /// each media row.
        /// </summary>
        readonly MediaDataDownloadTypeEnum _downloadType;
        /// <summary>
        /// Each constructor sets exactly one of these two flags, and the flag picks which query the
        /// worker runs.
        /// </summary>
        readonly bool _downloadByPartId;
        readonly bool _downloadByIds = false;

        /// <summary>
        /// Set by the helper's completion event, and forced to false if the worker ends with an
        /// exception; callers read it after the window closes.
        /// </summary>
        public bool Success = false;
        public bool Cancel = false;

        /// <summary>
        /// Cancellation support only lets CancelAsync set the pending flag; the transfer itself is
        /// stopped through _helper.Cancel.
        /// </summary>
        readonly BackgroundWorker _bw = new BackgroundWorker { WorkerSupportsCancellation = true };
        /// <summary>
        /// Guards RunBackgroundWorker so repeated window activations do not start the download
        /// again.
        /// </summary>
        private bool _working = false;
        
        readonly SqlFsHelper _helper = new SqlFsHelper();

        /// <summary>
        /// Filled by DownloadMedia with one entry per saved file, and returned to the caller
        /// through GeneratedData.
        /// </summary>
        private List<ViewMediaData> _data = new List<ViewMediaData>();

        #endregion

        #region constructor

        /// <summary>
        /// Builds the form for every non-deleted media of one part whose media type matches
        /// mediaType.
        /// </summary>
        public MultipleMediaDownloadForm(int partId, string mediaType, string savePath, MediaDataDownloadTypeEnum type)
        {
            InitializeComponent();

            _partId = partId;
            _mediaType = mediaType;
            _savePath = savePath;

            _downloadByPartId = true;
            _downloadByIds = false;
            _downloadType = type;

            form.Closed += form_Closed;
            workInBackground.IsEnabled = false;
        }
        /// <summary>
        /// Builds the form for an explicit list of media IDs, with no media-type filter.
        /// </summary>
        public MultipleMediaDownloadForm(List<int> partMediaIds, string savePath, MediaDataDownloadTypeEnum type)
        {
            InitializeComponent();

            _partMediaIds = partMediaIds;
            _savePath = savePath;
            _downloadByPartId = false;
            _downloadByIds = true;
            _downloadType = type;

            form.Closed += form_Closed;
            workInBackground.IsEnabled = false;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Called from the worker thread, so the bar and label updates are pushed onto the UI
        /// thread with a blocking Dispatcher.Invoke.
        /// </summary>
        private void SetFilesProgress(int progress, int currentFileNum, int totalFilesCount)
        {
            ThreadStart update = delegate
            {
                pBarTotal.Value = progress;
                pBarTotalLabel.Content = $"Parsiųsta {currentFileNum} rinkmenų iš {totalFilesCount}";
            };
            Dispatcher.Invoke(update);
        }
        #endregion

        #region async tasks

        /// <summary>
        /// Runs on the BackgroundWorker thread. It reloads the matching rows, downloads them one by
        /// one in order, then closes the window on the UI thread.
        /// </summary>
        private async Task DownloadMediasByPartId()
        {
            _data = new List<ViewMediaData>();
            using (SmartDbContext context = new SmartDbContext())
            {
                _helper.ProgressEvent += helper_ProgressEvent;
                _helper.CompleteSuccessEvent += helper_CompleteSuccessEvent;

                // Projects into MediaDownloadDto so the query returns only the five columns the
                // download needs.
                var medias = context.PartsMedias.Where(t => t.PartID == _partId && !t.IsDeleted && t.MediaType == _mediaType).Select(p =>
                        new MediaDownloadDto
                        {
                            Id = p.ID,
                            Guid = p.GUID,
                            FileName = p.FileName,
                            MediaType = p.MediaType,
                            Title = p.MediaName
                        }).ToList();

                var i = 1;
                foreach (var media in medias)
                {
                    // Progress is reported before and after each file with integer division. For 4
                    // files and i = 3, it shows 50 before and 75 after. If no rows match, the loop
                    // never runs and the window closes at once.
                    SetFilesProgress((i - 1) * 100 / medias.Count(), i - 1, medias.Count());
                    await DownloadMedia(media);
                    SetFilesProgress(i * 100 / medias.Count(), i, medias.Count());
                    i++;
                }

                ThreadStart ts = Close;
                Dispatcher.Invoke(ts);
            }
        }

        /// <summary>
        /// Same flow as DownloadMediasByPartId, but the rows are selected by ID from _partMediaIds.
        /// </summary>
        private async Task DownloadFullMediasByIds()
        {
            _data = new List<ViewMediaData>();
            using (SmartDbContext context = new SmartDbContext())
            {
                _helper.ProgressEvent += helper_ProgressEvent;
                _helper.CompleteSuccessEvent += helper_CompleteSuccessEvent;

                var medias = context.PartsMedias.Where(t => _partMediaIds.Contains(t.ID) && !t.IsDeleted).Select(p =>
                        new MediaDownloadDto
                        {
                            Id = p.ID,
                            Guid = p.GUID,
                            FileName = p.FileName,
                            MediaType = p.MediaType,
                            Title = p.MediaName
                        }).ToList();

                var i = 1;
                foreach (var media in medias)
                {
                    SetFilesProgress((i - 1) * 100 / medias.Count(), i - 1, medias.Count());
                    await DownloadMedia(media);
                    SetFilesProgress(i * 100 / medias.Count(), i, medias.Count());
                    i++;
                }

                ThreadStart ts = Close;
                Dispatcher.Invoke(ts);
            }
        }


        /// <summary>
        /// Full files are saved as the GUID plus the original extension, and thumbnails as the GUID
        /// plus "_thmb.png", both under _savePath. FullOnly fetches only the full file and
        /// ThumbnailOnly only the thumbnail. ForPreview fetches both. ForDocument and ThumbAndFull
        /// fetch the thumbnail always, and the full file only for images.
        /// </summary>
        private async Task DownloadMedia(MediaDownloadDto media)
        {
            var pathThumb = $"{_savePath}\\{media.Guid}{"_thmb"}{".png"}";
            var pathFull = $"{_savePath}\\{media.Guid}{System.IO.Path.GetExtension(media.FileName)}";

            if (_downloadType.In(MediaDataDownloadTypeEnum.FullOnly, MediaDataDownloadTypeEnum.ForPreview)
                || (_downloadType == MediaDataDownloadTypeEnum.ForDocument && media.MediaType == MediaType.Image)
                || (_downloadType == MediaDataDownloadTypeEnum.ThumbAndFull && media.MediaType == MediaType.Image))
            {
                // A file already on disk is not downloaded again, but it is still added to _data
                // so the caller gets its path.
                if (!File.Exists(pathFull))
                {
                    await _helper.ReadMediaFile(pathFull, media.Id);
                }

                _data.Add(new ViewMediaData { Id = media.Id, ImagePath = pathFull, ImageTitle = media.Title, Type = GetViewMediaDataType(media.MediaType) });
            }


            if (_downloadType.In(MediaDataDownloadTypeEnum.ThumbnailOnly, MediaDataDownloadTypeEnum.ForPreview)
                || _downloadType == MediaDataDownloadTypeEnum.ForDocument
                || _downloadType == MediaDataDownloadTypeEnum.ThumbAndFull)
            {
                if (!File.Exists(pathThumb))
                {
                    await _helper.ReadMediaThumbFile(media.FileName, pathThumb, media.Id);
                }

                _data.Add(new ViewMediaData { Id = media.Id, ImagePath = pathThumb, ImageTitle = media.Title, Type = GetViewMediaDataType(media.MediaType) });
            }

        }

        /// <summary>
        /// Any media type other than audio or video, including null, is treated as an image.
        /// </summary>
        private ViewMediaDataType GetViewMediaDataType(string mediaType)
        {
            switch (mediaType)
            {
                case SOLVALIN.MediaWork.MediaType.Image:
                    return ViewMediaDataType.Image;
                case SOLVALIN.MediaWork.MediaType.Audio:
                    return ViewMediaDataType.Audio;
                case SOLVALIN.MediaWork.MediaType.Video:
                    return ViewMediaDataType.Video;
                default:
                    return ViewMediaDataType.Image;
            }
        }
        /// <summary>
        /// Reports whether the helper's transfer succeeded; the value ends up in Success.
        /// </summary>
        void helper_CompleteSuccessEvent(bool success)
        {
            ThreadStart ts = delegate
            {
            };
            Dispatcher.Invoke(ts);

            Success = success;
        }

        /// <summary>
        /// Raised by the helper during a transfer, from a thread other than the UI thread, so the
        /// per-file bar is updated through the dispatcher.
        /// </summary>
        void helper_ProgressEvent(int progress, string fileName)
        {
            ThreadStart ts = delegate
            {
                pBarFile.Value = progress;
                pBarFileLabel.Content = $"Įkeliama rinkmena {fileName} ({progress} %)";
            };
            Dispatcher.Invoke(ts);
        }

        #endregion

        /// <summary>
        /// Activation can happen many times; the window stays on top only while the background
        /// button is enabled, and RunBackgroundWorker ignores every call after the first.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        { 
            form.Topmost = workInBackground.IsEnabled;
            RunBackgroundWorker();
           
        }

        private void RunBackgroundWorker()
        {
            if (_working)
                return;

            _working = true;
            // DoWork blocks the worker thread on the async download with GetResult, so any
            // exception thrown inside it reaches RunWorkerCompleted as args.Error.
            _bw.DoWork += (s, args) =>
            {
                if (_downloadByPartId)
                    DownloadMediasByPartId().GetAwaiter().GetResult();
                if (_downloadByIds)
                    DownloadFullMediasByIds().GetAwaiter().GetResult();
            };
            _bw.RunWorkerCompleted += (s, args) =>
            {
                // On failure the window closes with Success false, and the caller sees the outcome
                // through that field.
                if (args.Error != null)
                {
                    Success = false;
                    Close();
                }
                else
                {
                }
            };

            if (_downloadByIds)
            {
                // The global busy flag is raised only for ID-based downloads, and form_Closed
                // clears it again.
                Global.IsMediaDownloadUploadWorking = true;
            }

            _bw.RunWorkerAsync();
        }

        public List<ViewMediaData> GeneratedData => _data;

        private void form_Closed(object sender, EventArgs e)
        {
            if (Global.IsMediaDownloadUploadWorking)
            {
                Global.IsMediaDownloadUploadWorking = false;
            }
        }

        /// <summary>
        /// Has an effect only once the download has started: it minimises the window and drops
        /// Topmost, while the worker keeps going.
        /// </summary>
        private void workInBackground_Click(object sender, RoutedEventArgs e)
        {
            if (_working)
            {
                form.WindowState = WindowState.Minimized;
                form.Topmost = false;
            }
        }

        /// <summary>
        /// Asks both the worker and the helper to stop, closes the window, and then marks the
        /// result as cancelled for the caller.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            _bw.CancelAsync();
            _helper.Cancel();
            form.Close();
            Cancel = true;
        }


        /// <summary>
        /// Holds the query projection, so the download loop works on plain objects after the
        /// context has loaded them.
        /// </summary>
        private class MediaDownloadDto
        {
            public int Id { get; set; }

            public Guid Guid { get; set; }

            public string FileName { get; set; }

            public string MediaType { get; set; }

            public string Title { get; set; }
        }
    }
}
