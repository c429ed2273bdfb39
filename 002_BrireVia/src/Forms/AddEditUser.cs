/*
 * A dialog for creating or editing a user bound to mainGrid, with three checkboxes for access
 * rights with IDs 1, 2 and 3. Save first copies a non-empty password, then checks full name, login
 * name, login uniqueness and password in that order. The first check that fails shows an error and
 * keeps the dialog open. It then makes the user's AccessRights match the checkboxes using entities
 * fetched from _db. It never writes to a database itself; the caller acts on NeedToSave after the
 * window closes.
 */
using SYVORA;
using NSVCDAL;
using User = SYVORA.User;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for AddEditUser.xaml
    /// </summary>
    public partial class AddEditUser
    {
        private bool _needToSave = false;
        private readonly User _user;
        private readonly SmartDbContext _db;
        private readonly VcDbContext _vcdb;

        /// <summary>
        /// The user, context and vcdb references are only stored, so bound edits and right changes
        /// land on the caller's user object.
        /// </summary>
        public AddEditUser(ref User user, ref SmartDbContext db, ref VcDbContext vcdb)
        {
            InitializeComponent();
            this._user = user;
            this._db = db;
            this._vcdb = vcdb;
            mainGrid.DataContext = this._user;

            // Each checkbox starts checked when the user already holds the right with that ID.
            if (_user.AccessRights.Count(t => t.ID == 1) != 0)
                adminChk.IsChecked = true;

            if (_user.AccessRights.Count(t => t.ID == 2) != 0)
                pmChk.IsChecked = true;

            if (_user.AccessRights.Count(t => t.ID == 3) != 0)
                authorChk.IsChecked = true;
        }

        public bool NeedToSave
        {
            get { return _needToSave; }
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            // An empty password box keeps the current User_Pass. An existing user can therefore
            // save without retyping, but a new user with no stored password fails the check
            // further down.
            if (pwdBox.Password != string.Empty) _user.User_Pass = pwdBox.Password;

            if (string.IsNullOrWhiteSpace(_user.Full_name))
            {
                MessageBox.Show("Pilnas vardas yra privalomas laukas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                // Returning without closing lets the user correct the field and press save again.
                return;
            }

            if (string.IsNullOrWhiteSpace(_user.User_Name))
            {
                MessageBox.Show("Prisijungimo vardas yra privalomas laukas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Non-deleted users with the same login count as a clash, except the row with this
            // user's own ID. A new user has ID 0, so every other non-deleted user is compared.
            if (_db.Users.Any(t => t.User_Name == _user.User_Name && t.ID != _user.ID && t.IsDeleted == false))
            {
                MessageBox.Show("Prisijungino vardas užimtas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (string.IsNullOrWhiteSpace(_user.User_Pass))
            {
                MessageBox.Show("Slaptažodis yra privalomas laukas", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The rights are taken from the same _db the user list is read from, so the added
            // objects are that context's entities.
            var adminFlag = _db.AccessRights.FirstOrDefault(t => t.ID == 1);
            var pmFlag    = _db.AccessRights.FirstOrDefault(t => t.ID == 2);
            var authFlag  = _db.AccessRights.FirstOrDefault(t => t.ID == 3);

            // ID 0 is handled as a new user: checked rights are added and nothing is removed.
            if (_user.ID == 0)
            {
                if (adminChk.IsChecked == true) _user.AccessRights.Add(adminFlag);
                if (pmChk.IsChecked == true)    _user.AccessRights.Add(pmFlag);
                if (authorChk.IsChecked == true)_user.AccessRights.Add(authFlag);
            }
            else
            {
                // For an existing user, a right is added only when absent to avoid duplicates.
                // When its box is cleared, it is removed only if present.
                if (adminChk.IsChecked == true)
                {
                    if (_user.AccessRights.All(t => t.ID != 1))
                        _user.AccessRights.Add(adminFlag);
                }
                else
                {
                    if (_user.AccessRights.Count(t => t.ID == 1) != 0)
                        _user.AccessRights.Remove(adminFlag);
                }

                if (pmChk.IsChecked == true)
                {
                    if (_user.AccessRights.All(t => t.ID != 2))
                        _user.AccessRights.Add(pmFlag);
                }
                else
                {
                    if (_user.AccessRights.Count(t => t.ID == 2) != 0)
                        _user.AccessRights.Remove(pmFlag);
                }

                if (authorChk.IsChecked == true)
                {
                    if (_user.AccessRights.All(t => t.ID != 3))
                        _user.AccessRights.Add(authFlag);
                }
                else
                {
                    if (_user.AccessRights.Count(t => t.ID == 3) != 0)
                        _user.AccessRights.Remove(authFlag);
                }
            }

            // Only this path reports true, and only after every validation has passed.
            _needToSave = true;
            this.Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _needToSave = false;
            this.Close();
        }
    }
}
