/*
 * Shows a progress window while SqlFsHelper reads the doc file given by path and id on a
 * BackgroundWorker. The first activation starts the worker. The helper's progress and completion
 * events are marshalled onto the UI thread through Dispatcher.Invoke to update the bar and close
 * the window. A global busy flag is raised when the worker starts and cleared when the window
 * closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TelvoNex;
using TelvoNex.Helpers.Base;

namespace BrireVia.Forms
{
  public partial class DocFileDownloadForm : NsWindowBase
  {
    private readonly string _path = string.Empty;
    private readonly int _id;
    /// <summary>
    /// Guards RunBackgroundWorker because Activated fires on every focus, so the read and the
    /// handler subscriptions happen only once.
    /// </summary>
    private bool _working = false;
    private readonly System.ComponentModel.BackgroundWorker _bw = new System.ComponentModel.BackgroundWorker
    {
      WorkerSupportsCancellation = true
    };
    private readonly SqlFsHelper _helper = new SqlFsHelper();
    public bool Success = false;

    public DocFileDownloadForm(string path, int id)
    {
      InitializeComponent();
      form.Closed += form_Closed;
      _path = path;
      _id = id;
    }

    private async Task DownloadMedia()
    {
      _helper.ProgressEvent += helper_ProgressEvent;
      _helper.CompleteSuccessEvent += helper_CompleteSuccessEvent;
      await _helper.ReadDocFile(_path, _id);
    }

    private void helper_CompleteSuccessEvent(bool success)
    {
      if (success)
        Success = true;
      // The helper raises this event off the UI thread, so Close is marshalled through the
      // Dispatcher; Success stays false unless the helper reports true.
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
      _bw.DoWork += (s, args) => DownloadMedia();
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
      // Closed fires on every close path, including cancel, so the flag is cleared once the window
      // goes.
      Global.IsMediaDownloadUploadWorking = false;
    }

    private void cancel_Click(object sender, RoutedEventArgs e)
    {
      _bw.CancelAsync();
      _helper.Cancel();
      form.Close();
    }
  }
}
