/*
 * Lets the signed-in user edit their own User record in a bound dialog. On save it checks the
 * required names and that the login is free, and only then sets NeedToSave for the caller.
 */
using System.Linq;
using System.Windows;
using SYVORA;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for EditCurrentUser.xaml. The signed-in user changes their own full name,
    /// login and password on the tracked entity; the caller saves when NeedToSave is set.
    /// </summary>
    public partial class EditCurrentUser
    {
        private bool _needToSave = false;
        private readonly User _user;

        public EditCurrentUser(User user)
        {
            InitializeComponent();
            _user = user;
            mainGrid.DataContext = _user;
        }

        public bool NeedToSave
        {
            get { return _needToSave; }
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Full name is checked first and the login second; the first failure shows its message
            // and stops the save.
            if (string.IsNullOrWhiteSpace(_user.Full_name))
            {
                MessageBox.Show("Pilnas vardas yra privalomas laukas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (string.IsNullOrWhiteSpace(_user.User_Name))
            {
                MessageBox.Show("Prisijungimo vardas yra privalomas laukas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The check reads a fresh context and excludes deleted users and the user's own row,
            // so keeping one's current login, or taking the login of a deleted account, passes.
            var db = new SmartDbContext(false);
            if (db.Users.Any(t => t.User_Name == _user.User_Name && t.ID != _user.ID && t.IsDeleted == false))
            {
                MessageBox.Show("Prisijungino vardas užimtas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // An empty password box keeps the stored password; only typed text replaces it.
            if (pwdBox.Password != string.Empty) _user.User_Pass = pwdBox.Password;

            _needToSave = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _needToSave = false;
            Close();
        }
    }
}
