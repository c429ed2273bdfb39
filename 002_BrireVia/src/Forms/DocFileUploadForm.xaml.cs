/*
 * Shows a progress window while SqlFsHelper writes the doc file at path for a part id and version,
 * with the track-changes option, on a BackgroundWorker. Activating the window starts the worker,
 * but only the first time. The helper's progress and completion callbacks are pushed onto the UI
 * thread to move the bar and close the window. The shared busy flag is set when the worker starts
 * and reset in the Closed handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TelvoNex;
using TelvoNex.Helpers.Base;

namespace BrireVia.Forms
{
  public partial class DocFileUploadForm : NsWindowBase
  {
    private readonly string _path = string.Empty;
    private readonly int _partId;
    private readonly int _version;
    private readonly bool _trackChanges;
    /// <summary>
    /// Set on the first activation so later activations do not start a second write or attach
    /// duplicate handlers.
    /// </summary>
    private bool _working = false;
    private readonly System.ComponentModel.BackgroundWorker _bw = new System.ComponentModel.BackgroundWorker
    {
      WorkerSupportsCancellation = true
    };
    private readonly SqlFsHelper _helper = new SqlFsHelper();
    public bool Success = false;

    public DocFileUploadForm(string path, int partId, int version, bool trackChanges)
    {
      InitializeComponent();
      form.Closed += form_Closed;
      _path = path;
      _partId = partId;
      _version = version;
      _trackChanges = trackChanges;
    }

    private async Task UploadDoc()
    {
      _helper.ProgressEvent += helper_ProgressEvent;
      _helper.CompleteSuccessEvent += helper_CompleteSuccessEvent;
      await _helper.WriteDocFile(_path, _partId, _version, _trackChanges);
    }

    private void helper_CompleteSuccessEvent(bool success)
    {
      if (success)
        Success = true;
      // Runs on the helper's thread, so closing must go through the Dispatcher; a false result
      // leaves Success false.
      ThreadStart ts = new ThreadStart(delegate { Close(); });
      Dispatcher.Invoke(ts);
    }

    private void helper_ProgressEvent(int progress, string fileName)
    {
      ThreadStart ts = new ThreadStart(delegate
      {
        pBar.Value = progress;
        pBarTotalLabel.Content = $"Įkeliama rinkmena {fileName} ({progress} %)";
      });
      Dispatcher.Invoke(ts);
    }

    private void Window_Activated(object sender, EventArgs e)
    {
      form.Topmost = true;
      RunBackgroundWorker();
    }

    private void RunBackgroundWorker()
    {
      if (_working)
        return;
      _working = true;
      _bw.DoWork += (s, args) => UploadDoc();
      _bw.RunWorkerCompleted += (s, args) =>
      {
        if (args.Error != null)
        {

        }
        else
        {

        }
      };
      Global.IsMediaDownloadUploadWorking = true;
      _bw.RunWorkerAsync();
    }

    private void form_Closed(object sender, EventArgs e)
    {
      Global.IsMediaDownloadUploadWorking = false;
    }

    private void cancel_Click(object sender, RoutedEventArgs e)
    {
      // Requests cancellation from both the worker and the helper, then closes, which triggers
      // form_Closed to clear the busy flag.
      _bw.CancelAsync();
      _helper.Cancel();
      form.Close();
    }
  }
}
