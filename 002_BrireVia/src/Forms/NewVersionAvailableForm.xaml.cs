/*
 * Shows a notice that a newer program version exists and lets the user either close it or start
 * the update. Updating opens a modal download window for the version's file in the temp folder,
 * and this notice closes once that window closes.
 */
using System;
using System.IO;
using System.Windows;
using TelvoNex;
using NSVCDAL;

namespace BrireVia.Forms
{
    /// <summary>
    ///     Interaction logic for NewVersionAvailableForm.xaml
    /// </summary>
    public partial class NewVersionAvailableForm
    {
        private readonly Login _senderWindow;
        private readonly ProgramVersion _version;

        public NewVersionAvailableForm(Login sender, ProgramVersion version)
        {
            this.InitializeComponent();
            this._senderWindow = sender;
            this._version = version;
            this.DescriptionTextBlock.Text = string.Format("Išleista nauja programos versija. \nKad galėtumėte toliau dirbti ir naudotis naujausiais patobulinimais ir klaidų pataisymais, programą turite atsinaujinti.");
            this.CancelButton.Click += this.CancelButton_Click;
            this.UpdateButton.Click += this.UpdateButton_Click;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            NewVersionForm.Topmost = true;
        }

        /// <summary>
        /// The target path joins the user's temp directory with the version's file name, and the
        /// download form receives it together with the version id.
        /// </summary>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            var windowCaption = Path.GetTempPath();
            var tempFile = string.Format("{0}\\{1}", windowCaption, _version.FileName);
            var form = new VersionDownloadForm(tempFile, _version.Id) {ShowActivated = true};
            // Subscribed before ShowDialog so that closing the download window also closes this
            // notice, ending the update path here.
            form.Closed += this.VersionDownloadForm_Closed;
            form.ShowDialog();
        }

        private void VersionDownloadForm_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
