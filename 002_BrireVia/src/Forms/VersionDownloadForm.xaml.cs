/*
 * Downloads an installer version through VcSqlFsHelper on a BackgroundWorker started at the first
 * activation and shows progress. On completion it either launches the file or reports the failure,
 * then closes.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using TelvoNex;
using TelvoNex.Helpers.Base;

namespace BrireVia.Forms
{
  /// <summary>
  /// Downloads the new program version from the version-control database into the given file and
  /// starts it when the download succeeds.
  /// </summary>
  public partial class VersionDownloadForm : NsWindowBase
  {
    private readonly string _path = string.Empty;
    private readonly int _versionId;
    private bool _working = false;
    /// <summary>
    /// Set by cancel; a failed completion then closes the window without showing the failure
    /// message.
    /// </summary>
    private bool _cancelled = false;
    private readonly System.ComponentModel.BackgroundWorker _bw = new System.ComponentModel.BackgroundWorker
    {
      WorkerSupportsCancellation = true
    };
    private readonly VcSqlFsHelper _helper = new VcSqlFsHelper();
    public bool Success = false;

    public VersionDownloadForm(string path, int versionId)
    {
      InitializeComponent();
      _path = path;
      _versionId = versionId;
    }

    /// <summary>
    /// Attaches the handlers and starts the read on the worker thread; from then on, progress and
    /// completion drive the window.
    /// </summary>
    private void DownloadVersion()
    {
      _helper.ProgressEvent += helper_ProgressEvent;
      _helper.CompleteSuccessEvent += helper_CompleteSuccessEvent;
      _helper.ReadMediaFile(_path, _versionId);
    }

    private void helper_CompleteSuccessEvent(bool success)
    {
      // Unlike SingleMediaDownloadForm, Success takes the reported value, and the window closes in
      // every outcome, after either launching the file or showing the message.
      Success = success;
      ThreadStart ts = new ThreadStart(delegate
      {
        if (Success)
        {
          try
          {
            Process.Start(_path);
          }
          catch (Exception ex)
          {
            Log.WriteLog(LogLevel.Error, "VersionDownloadForm.helper_CompleteSuccessEvent()", "Nepavyko paleisti naujos versijos diegimo", ex);
          }
        }
        else if (!_cancelled)
        {
          MessageBox.Show("Nepavyko atsisiųsti naujos programos versijos.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        Close();
      });
      Dispatcher.Invoke(ts);
    }

    private void helper_ProgressEvent(int progress, string fileName)
    {
      ThreadStart ts = new ThreadStart(delegate
      {
        pBar.Value = progress;
        pBarTotalLabel.Content = $"Atsisiunčiama nauja versija ({progress} %)";
      });
      Dispatcher.Invoke(ts);
    }

    private void Window_Activated(object sender, EventArgs e)
    {
      // The window is kept on top on every activation, but the download itself starts only on the
      // first one.
      form.Topmost = true;
      if (_working)
        return;
      _working = true;
      _bw.DoWork += (s, args) => DownloadVersion();
      _bw.RunWorkerAsync();
    }

    /// <summary>
    /// Unlike the media form, cancel does not close the window; the only Close here is in the
    /// completion handler.
    /// </summary>
    private void cancel_Click(object sender, RoutedEventArgs e)
    {
      _cancelled = true;
      _bw.CancelAsync();
      _helper.Cancel();
    }
  }
}
