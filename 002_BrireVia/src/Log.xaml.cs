/*
 * Login window: the constructor applies the Telerik theme and a fixed Lithuanian culture, builds
 * the UI, subscribes to Global.AuthResultEvent and fills the username box from the saved usernames
 * file. Login starts from the button or from Return in the username, password or offline fields;
 * DoLogin disables the inputs and calls either Global.Authorize or Global.WorkOffline. The result
 * comes back through Global_AuthResultEvent, which uses Dispatcher.Invoke so that UI changes run
 * on the window's thread. Success opens MainWindow and closes this window; wrong credentials or a
 * connection failure show an error and re-enable the inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using TelvoNex;
using TelvoNex.Helpers;
using BrireVia.Localization.AppLocalization;
using BrireVia;
using System.IO;
using System.Threading;
using TelvoNex.Helpers.Base;
using Galvetix.Telerik.Extensions;
using System.Windows.Media.Animation;

namespace BrireVia
{
    public partial class Login : TelvoNex.Helpers.Base.NsWindowBase
    {
        /// <summary>
        /// Gets version of the application
        /// </summary>
        private Version _version
        {
            // Reads the executing assembly's version afresh on each access rather than caching it.
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public Login()
        {
            // The theme is set before InitializeComponent so that the controls it creates pick up
            // the Windows8 theme.
            Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Telerik.Windows.Controls.Windows8Theme();
            // Runs before InitializeComponent and before AppResource.Version is read on the next
            // lines, so text resolved during construction uses the lt-LT culture.
            SetCulture();
            InitializeComponent();

            // Produces the localized "Version" label, a colon and the four-part assembly version.
            VersionLabel.Content = String.Format("{0}: {1}", AppResource.Version, _version);

            //The event handler shall be subscribed before the login attempt
            Global.AuthResultEvent += Global_AuthResultEvent;

            //Set password labels to the default label text color, so they stay readable with the theme
            UsrPwd.Foreground = App.GlobalStyles.DefaultLabelTextColorBrush;
            UsrPwd_Txt.Foreground = App.GlobalStyles.DefaultLabelTextColorBrush;

            //Get previously typed usernames
            Usernames = GetPreviousUsernames();

            // Binds the loaded list as the box's items; FirstOrDefault gives null when the file
            // was missing or empty, leaving nothing selected.
            UsrTxt.ItemsSource = Usernames;
            UsrTxt.SelectedItem = Usernames.FirstOrDefault();
        }

        private void SetCulture()
        {
            // Formatting and UI resource cultures are both forced to lt-LT, whatever the operating
            // system's settings are.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("lt-lt");
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("lt-lt");
            // Swaps in the application's own Telerik localization manager so Telerik controls take
            // their strings from it.
            Telerik.Windows.Controls.LocalizationManager.Manager = new Localization.TelerikLocalization.TelerikLocalizationManager();
        }
        
        /// <summary>
        /// Keeps a reference to the main window opened after a successful login.
        /// </summary>
        private MainWindow _window;
        private void Global_AuthResultEvent(bool? authState)
        {
            // The three states of the bool? are handled separately: true is success, false leads
            // to the wrong-login message, and null leads to the cannot-connect message.
            if (authState == true)
            {
                Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    // When an update download is required, the login window closes without opening
                    // MainWindow, and the handler stays subscribed on this path.
                    if (Global.NewVersionDownloadRequired) { Close(); return; }
                    _window = new MainWindow();
                    _window.Show();
                    // Unsubscribing before Close stops later auth events from reaching a closed
                    // window.
                    Global.AuthResultEvent -= Global_AuthResultEvent;
                    Close();
                }));
            }
            else if (authState == false)
            {
                Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    ErrorsLabel.Visibility = System.Windows.Visibility.Visible;
                    ErrorsBlock.Text = AppResource.LoginWrongLogin;
                    SetAllControlsEnDisAble(true);
                    // Focus returns to the password box so the user can retype the password
                    // straight away.
                    UsrPwd.Focus();
                 }));
            }
            else if (authState == null)
            {
                Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                {
                    ErrorsLabel.Visibility = System.Windows.Visibility.Visible;
                    ErrorsBlock.Text = AppResource.LoginCantConnect;
                    SetAllControlsEnDisAble(true);
                }));
            }
        }

        /// <summary>
        /// Enables or disables all of the controls on login form
        /// </summary>
        /// <param name="val">If true - enables; if false - disables</param>
        public void SetAllControlsEnDisAble(bool val)
        {
            // Only the inputs are toggled; the error label and the minimize and close buttons are
            // left as they are.
            ConnectBtn.IsEnabled = val;
            IsOfflineCheckBox.IsEnabled = val;
            UsrTxt.IsEnabled = val;
            UsrPwd.IsEnabled = val;
            PassPreviewButton.IsEnabled = val;
        }

        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            DoLogin();
        }

        private string GetUsername()
        {
            // SearchText is used instead of SelectedItem, so a name typed in the box counts even
            // when it is not one of the saved entries.
            return UsrTxt.SearchText;
        }

        /// <summary>
        /// Login process
        /// </summary>
        private void DoLogin()
        {
            // Disabling the inputs first blocks repeated submissions. In this file, only the false
            // and null branches of Global_AuthResultEvent turn them back on.
            SetAllControlsEnDisAble(false);
            if (!Global.IsOffline)
            {
                Global.Authorize(GetUsername(), UsrPwd.Password, this);
                // Checked again after Authorize returns, so the window also closes here if an
                // update became required during the call.
                if (Global.NewVersionDownloadRequired) { Close(); }
            }
            else
            {
                Global.WorkOffline();
            }
        }

        /// <summary>
        /// Returns list of previously typed users from Usernames.dat file
        /// </summary>
        /// <returns></returns>
        private List<PreviousUsernameDto> GetPreviousUsernames()
        {
            try
            {
                List<PreviousUsernameDto> result = new List<PreviousUsernameDto>();

                // Each line of the file is one username. A missing or unreadable file throws and
                // ends up in the catch below.
                string[] arr = File.ReadAllLines(Global.UsernamesFilePath);
                int num = 0;

                foreach (string username in arr)
                {
                    // Ids start at 1 in file order, so lines "a" and "b" become (1, a) and (2, b).
                    // Blank lines also become entries.
                    num++;
                    result.Add(new PreviousUsernameDto(num, username));
                }
                return result;
            }
            catch (Exception ex)
            {
                // Failures are logged and replaced by an empty list, so a bad file never stops the
                // window from opening.
                Log.WriteLog(LogLevel.Error, "BrireVia.GetPreviousUsernames()", String.Format("{0}", ex.Message));
                return new List<PreviousUsernameDto>();
            }
        }

        /// <summary>
        /// DTO for separate username
        /// </summary>
        public class PreviousUsernameDto
        {
            /// <summary>
            /// Leaves Id at 0 and Name at null.
            /// </summary>
            public PreviousUsernameDto()
            {

            }

            public PreviousUsernameDto(int id, string name)
            {
                Id = id;
                Name = name;
            }
            public int Id { get; set; }

            public string Name { get; set; }
        }

        /// <summary>
        /// Holds the list bound as UsrTxt.ItemsSource.
        /// </summary>
        private List<PreviousUsernameDto> Usernames { get; set; }

        /// <summary>
        /// Minimizes login window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void minBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// closes login window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Starts login on Return key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UsrPwd_KeyDown(object sender, KeyEventArgs e)
        {
            // Return in this field, the username box or the offline checkbox all run the same
            // DoLogin.
            if (e.Key == Key.Return)
            {
                DoLogin();
            }
        }

        private void UsrBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DoLogin();
            }
        }

        private void IsOfflineCheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DoLogin();
            }
        }

        /// <summary>
        /// Shows user entered password
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void passPreview_MouseDown(object sender, RoutedEventArgs e)
        {
            // While the button is held, the password is copied into a plain TextBox that takes the
            // PasswordBox's place.
            UsrPwd_Txt.Visibility = System.Windows.Visibility.Visible;
            UsrPwd_Txt.Text = UsrPwd.Password;
            UsrPwd.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Hides user entered password
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void passPreview_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UsrPwd_Txt.Visibility = System.Windows.Visibility.Collapsed;
            // The copy is cleared on release so the password text does not remain in the hidden
            // TextBox.
            UsrPwd_Txt.Text = "";
            UsrPwd.Visibility = System.Windows.Visibility.Visible;
            UsrPwd.Focus();
        }

        private void UsrPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any edit to the password hides the previous error message.
            ErrorsLabel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void UsrBox_TextChanged(object sender, EventArgs e)
        {
            ErrorsLabel.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
