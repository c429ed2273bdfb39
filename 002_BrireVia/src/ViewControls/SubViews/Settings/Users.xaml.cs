/*
 * Shows the users that are not deleted in a grid and handles the add, edit and delete commands
 * raised through Global events. Each change is written both to the SmartDbContext user table and
 * to the matching user in VcDbContext. The constructor fills the grid and then subscribes to the
 * events. Each command opens new contexts, updates the VC store, saves the main store and calls
 * Global.RefreshUsersRoles, whose event reloads the grid. VC users are matched by user name and
 * password, not by id.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using BrireVia.Forms;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using TelvoNex.SystemInfo;
using NSVCDAL;
using User = SYVORA.User;


#endregion

namespace BrireVia.ViewControls.SubViews.Settings
{
    /// <summary>
    /// Interaction logic for Users.xaml
    /// </summary>
    public partial class Users : NsUserControlBase
    {
        private RibbonButtonsStates _ribbonBtnsState;

        public Users(RibbonButtonsStates ribbonBtnsState)
        {
            InitializeComponent();
            _ribbonBtnsState = ribbonBtnsState;
            // Loads the grid before the event subscriptions, so the list is filled as soon as the
            // control is built.
            RefreshData();

            Global.RefreshUsersSettingsEvent += Global_RefreshUsersSettingsEvent;
            Global.RefreshUsersRolesEvent += Global_RefreshUsersRolesEvent;

            Global.SettingsAddNewUserEvent += Global_SettingsAddNewUserEvent;
            Global.SettingsEditUserEvent += Global_SettingsEditUserEvent;
            Global.SettingsDeleteUserEvent += Global_SettingsDeleteUserEvent;
        }

        private void Global_SettingsDeleteUserEvent()
        {
            
            // Deletion is soft: the user row is flagged IsDeleted rather than removed, and nothing
            // happens without a selected row or a Yes answer.
            UserRoleItem item = usersGridView.SelectedItem as UserRoleItem;
            if (item == null) { return; }
            if (MessageBox.Show(string.Format("Ar tikrai norite pašalinti vartotoją {0}", item.FullName), "Dėmesio",
                   MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                var db = new SmartDbContext();
                var vcdb = new VcDbContext();
                var usr = db.Users.FirstOrDefault(t => t.ID == item.Id);
                // The flag must be set before the VC call, because DeleteUserFromVersionControl
                // copies IsDeleted from this object onto the VC record.
                usr.IsDeleted = true;
                DeleteUserFromVersionControl(usr, vcdb);
                db.SaveChanges();
                Global.RefreshUsersRoles();
            }
        }

        private void Global_SettingsEditUserEvent()
        {
            UserRoleItem item = usersGridView.SelectedItem as UserRoleItem;
            if (item == null) { return; }
            var db = new SmartDbContext();
            var vcdb = new VcDbContext();
            var usr = db.Users.FirstOrDefault(t => t.ID == item.Id);
            // Keeps the name and password from before the dialog, because AddEditUser gets usr by
            // ref and may change them, while the VC record can only be found by the old pair.
            var usrOld = new User { User_Name = usr.User_Name, User_Pass = usr.User_Pass };
            var addEditUser = new AddEditUser(ref usr, ref db, ref vcdb);
            addEditUser.ShowDialog();
            if (addEditUser.NeedToSave)
            {
                // If the edited user is the one signed in, the cached session name and full name
                // are updated to match.
                if (NsUserInfo.Id == usr.ID)
                { 
                    NsUserInfo.UserName = usr.User_Name;
                    NsUserInfo.UserFullName = usr.Full_name; 
                }

                EditUserInVersionControl(usrOld, usr, vcdb);
                db.SaveChanges();
                Global.RefreshUsersRoles();
            }
        }

        private void Global_SettingsAddNewUserEvent()
        {
            var db = new SmartDbContext();
            var vcdb = new VcDbContext();
            var usr = new User();
            var addEditUser = new AddEditUser(ref usr, ref db, ref vcdb);
            addEditUser.ShowDialog();
            if (addEditUser.NeedToSave)
            {
                // The VC record is created and saved before the new user is added and saved in the
                // main store.
                CreateUserInVersionControl(usr, vcdb);
                db.Users.Add(usr);
                db.SaveChanges();
                Global.RefreshUsersRoles();
            }
        }

        private void DeleteUserFromVersionControl(User user, VcDbContext vcdb)
        {
            // Matches on both user name and password. If no record matches, the VC store is left
            // unchanged and only an error is logged.
            var vcuser =
                vcdb.Users.FirstOrDefault(p => p.Username == user.User_Name && p.Password == user.User_Pass);
            if (vcuser != null)
            {
                vcuser.IsDeleted = user.IsDeleted;
                vcdb.SaveChanges();
            }
            else
            {
                Log.WriteLog(LogLevel.Error, "Users.DeleteUserFromVersionControl()", "User not found in VC");
            }
        }
        private void EditUserInVersionControl(User usrOld, User user, VcDbContext vcdb)
        {
            var vcuser =
                vcdb.Users.FirstOrDefault(p => p.Username == usrOld.User_Name && p.Password == usrOld.User_Pass);
            if (vcuser != null)
            {
                vcuser.Username = user.User_Name;
                vcuser.Password = user.User_Pass;
                vcuser.FullName = user.Full_name;
                vcdb.SaveChanges();
            }
            else
            {
                // When the old name and password match no VC record, a new one is created from the
                // edited values instead, and this is logged at Info level.
                CreateUserInVersionControl(user, vcdb);

                Log.WriteLog(LogLevel.Info, "Users.EditUserInVersionControl()",
                    String.Format("User [{0}] not found in VC", user.User_Name));
            }
        }

        private void CreateUserInVersionControl(User user, VcDbContext vcdb)
        {
            var vcUser = new NSVCDAL.User { Username = user.User_Name, Password = user.User_Pass, FullName = user.Full_name };
            // The VC user is added through a ClientUser link to the current VC client id with
            // connections allowed, so saving the link also inserts the user it references.
            var clientUser = new NSVCDAL.ClientUser{ClientId = NsUserInfo.VcClientId,  User = vcUser, AllowConnection = true};

            vcdb.ClientUsers.Add(clientUser);
            vcdb.SaveChanges();
        }

        private void Global_RefreshUsersRolesEvent()
        {
            RefreshData();
        }

        private void Global_RefreshUsersSettingsEvent()
        {
            RefreshData();
        }

        public void RefreshData()
        {
            var db = new SmartDbContext();

            // Sorted by full name, so the Nr values below follow alphabetical order.
            var users = db.Users.Where(t => !t.IsDeleted).Select(p => new { p.ID, p.Full_name, p.AccessRights }).OrderBy(t => t.Full_name).ToList();


            var uris = new List<UserRoleItem>();

            // Nr is a 1-based row number. For users sorted as "Ann" and "Bob", Ann gets 1 and Bob
            // gets 2.
            var nr = 0;
            foreach (var user in users)
            {
                ++nr;
                var uri = new UserRoleItem
                {
                    Id = user.ID,
                    FullName = user.Full_name,
                    Nr = nr
                };
                // Only roles that are not deleted are listed. For example, Admin and Viewer become
                // "Admin, Viewer".
                var roles = user.AccessRights.Where(t => !t.IsDeleted).Select(t => t.Title).ToList();
                uri.RolesString = String.Join(", ", roles.ToArray());
                uris.Add(uri);
            }


            // Setting the source to null first makes the grid rebind even when the new list
            // replaces an earlier one.
            usersGridView.ItemsSource = null;
            usersGridView.ItemsSource = uris;
        }

        public User SelectedUser
        {
            get
            {
                return null;
            }
        }
        #region Events


        private void usersGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // Edit and delete buttons are enabled only while a row is selected, matching the
            // selection checks in the edit and delete handlers.
            if (usersGridView.SelectedItem != null)
            {
                Global.SettingsUsersEditBtnState(true);
                Global.SettingsUsersDeleteBtnState(true);
            }
            else
            {
                Global.SettingsUsersEditBtnState(false);
                Global.SettingsUsersDeleteBtnState(false);
            }
        }


        #endregion
    }
}
