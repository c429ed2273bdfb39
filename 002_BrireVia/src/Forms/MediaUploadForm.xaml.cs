/*
 * Uploads a list of files through a SqlFsHelper, shows per-file and overall progress, then closes
 * itself. Activating the window starts a BackgroundWorker whose work runs UploadMedias. Helper
 * events update the file bar and Success, and the loop updates the total bar. Each UI change goes
 * through the Dispatcher because these callbacks run off the UI thread.
 * Global.IsMediaDownloadUploadWorking is set when the worker starts and cleared when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TelvoNex;
using TelvoNex.Helpers.Base;
using SOLVALIN;

namespace BrireVia.Forms
{
    public delegate void MediaUploadSuccessHandler();

    public partial class MediaUploadForm : NsWindowBase
    {
        public event MediaUploadSuccessHandler MediaUploadSuccessEvent;
        private readonly List<UploadFileData> _items = new List<UploadFileData>();
        private readonly BackgroundWorker _bw = new BackgroundWorker() { WorkerSupportsCancellation = true };
        private readonly SqlFsHelper _helper = new SqlFsHelper();
        public Boolean Success = false;
        private Boolean _working = false;

        public MediaUploadForm(List<UploadFileData> items)
        {
            InitializeComponent();
            form.Closed += form_Closed;
            _items = items;
            pBarFileLabel.Content = String.Empty;
            pBarTotalLabel.Content = String.Empty;
        }

        async Task UploadMedias()
        {
            _helper.ProgressEvent += helper_ProgressEvent;
            _helper.CompleteSuccessEvent += helper_CompleteSuccessEvent;

            var i = 1;
            foreach (var item in _items)
            {
                // Integer division gives the total percent before and after each file; with 4
                // items, item 1 moves the bar from 0 to 25 and item 4 from 75 to 100.
                SetFilesProgress(((i - 1) * 100) / _items.Count(), i - 1, _items.Count());
                await _helper.WriteMediaFile(item.FileName, item.MediaType, item.PartId, item.FileToUploadPath);
                SetFilesProgress((i * 100) / _items.Count(), i, _items.Count());
                i++;
            }

            SetFilesProgress(100, _items.Count(), _items.Count());
            // Short pause so the finished 100% state stays visible before the window closes.
            Thread.Sleep(500);

            // Close must run on the UI thread; closing also fires form_Closed, which clears the
            // global working flag.
            ThreadStart start = delegate { Close(); };
            Dispatcher.Invoke(start);
        }

        void SetFilesProgress(Int32 progress, Int32 currentFileNum, Int32 totalFilesCount)
        {
            ThreadStart start = delegate
            {
                pBarTotal.Value = progress;
                pBarTotalLabel.Content = $"Įkelta {currentFileNum} rinkmenų iš {totalFilesCount}";
            };
            Dispatcher.Invoke(start);
        }

        private void helper_CompleteSuccessEvent(bool success)
        {
            ThreadStart start = delegate { };
            Dispatcher.Invoke(start);
            // Set on each helper completion, so with several files the last reported result wins.
            Success = success;
        }

        private void helper_ProgressEvent(Int32 progress, String fileName)
        {
            ThreadStart start = delegate
            {
                pBarFile.Value = progress;
                pBarFileLabel.Content = $"Įkeliama rinkmena {fileName} ({progress} %)";
            };
            Dispatcher.Invoke(start);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            form.Topmost = true;
            RunBackgroundWorker();
        }

        void RunBackgroundWorker()
        {
            // Activated fires every time the window regains focus; this guard stops the handlers
            // being attached again and the worker being restarted.
            if (_working) return;
            _working = true;

            _bw.DoWork += (s, args) => UploadMedias();
            _bw.RunWorkerCompleted += (s, args) =>
            {
                if (args.Error != null) { }
                else { }
            };
            Global.IsMediaDownloadUploadWorking = true;
            _bw.RunWorkerAsync();
        }

        private void form_Closed(object sender, EventArgs e)
        {
            Global.IsMediaDownloadUploadWorking = false;
        }

        private void workInBackground_Click(object sender, RoutedEventArgs e)
        {
            if (_working)
            {
                // Clearing Topmost lets other windows cover the minimized form.
                form.WindowState = WindowState.Minimized;
                form.Topmost = false;
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Stops both the worker and the helper's current write before closing; form_Closed
            // then clears the global flag.
            _bw.CancelAsync();
            _helper.Cancel();
            form.Close();
        }
    }
}
