/*
 * Downloads one media file through SqlFsHelper on a BackgroundWorker, shows progress, and opens
 * the file when the helper reports success. Helper events update the controls through the
 * Dispatcher. Unless parallel downloads are allowed, Global.IsMediaDownloadUploadWorking is raised
 * when the download starts and lowered when the window closes.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TelvoNex;
using TelvoNex.Helpers.Base;

namespace BrireVia.Forms
{
  /// <summary>
  /// Downloads one PartsMedia item's file to the given path and opens it with the program the
  /// system assigns to its type. With allowParallel set (callers that open several files at once),
  /// the download does not take the one-transfer-at-a-time flag Global.IsMediaDownloadUploadWorking.
  /// </summary>
  public partial class SingleMediaDownloadForm : NsWindowBase
  {
    private readonly string _path = string.Empty;
    private readonly int _id;
    private readonly bool _allowParallel;
    private bool _working = false;
    private readonly System.ComponentModel.BackgroundWorker _bw = new System.ComponentModel.BackgroundWorker
    {
      WorkerSupportsCancellation = true
    };
    private readonly SqlFsHelper _helper = new SqlFsHelper();
    /// <summary>
    /// Starts false and is set only when the helper reports success.
    /// </summary>
    public bool Success = false;

    public SingleMediaDownloadForm(string path, int id, bool allowParallel)
    {
      InitializeComponent();
      form.Closed += form_Closed;
      _path = path;
      _id = id;
      _allowParallel = allowParallel;
    }

    private async Task DownloadMedia()
    {
      _helper.ProgressEvent += helper_ProgressEvent;
      _helper.CompleteSuccessEvent += helper_CompleteSuccessEvent;
      await _helper.ReadMediaFile(_path, _id);
    }

    private void helper_CompleteSuccessEvent(bool success)
    {
      if (success)
        Success = true;
      // The window closes before the file is launched, so form_Closed lowers the transfer flag
      // even if opening fails; a failure to open is only logged.
      ThreadStart ts = new ThreadStart(delegate
      {
        Close();
        if (Success)
        {
          try
          {
            Process.Start(_path);
          }
          catch (Exception ex)
          {
            Log.WriteLog(LogLevel.Error, "SingleMediaDownloadForm.helper_CompleteSuccessEvent()", "Klaida atidarant media.", ex);
          }
        }
      });
      Dispatcher.Invoke(ts);
    }

    private void helper_ProgressEvent(int progress, string fileName)
    {
      ThreadStart ts = new ThreadStart(delegate
      {
        pBar.Value = progress;
        pBarTotalLabel.Content = $"Siunčiama rinkmena {fileName} ({progress} %)";
      });
      Dispatcher.Invoke(ts);
    }

    private void Window_Activated(object sender, EventArgs e)
    {
      RunBackgroundWorker();
    }

    private void RunBackgroundWorker()
    {
      // Window_Activated fires on every activation; this guard keeps the worker from being
      // started, and the handlers from being attached, more than once.
      if (_working)
        return;
      _working = true;
      _bw.DoWork += (s, args) => DownloadMedia();
      if (!_allowParallel)
        Global.IsMediaDownloadUploadWorking = true;
      _bw.RunWorkerAsync();
    }

    private void form_Closed(object sender, EventArgs e)
    {
      if (!_allowParallel)
        Global.IsMediaDownloadUploadWorking = false;
    }

    /// <summary>
    /// Cancel asks both the worker and the helper to stop, then closes the window, which releases
    /// the transfer flag through form_Closed.
    /// </summary>
    private void cancel_Click(object sender, RoutedEventArgs e)
    {
      _bw.CancelAsync();
      _helper.Cancel();
      form.Close();
    }
  }
}
