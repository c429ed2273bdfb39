/*
 * Shows the signed-in user's full name and login and lets them edit their own record. On the first
 * Loaded event, the user whose id is NsUserInfo.Id and who is not deleted is read from
 * SmartDbContext, and the two labels are filled. The edit button loads that user, opens
 * EditCurrentUser, and if the dialog sets NeedToSave, copies login, password and full name to the
 * version-control user matched by NsUserInfo.VcUserId and saves both databases. It then updates
 * the session names and the labels, and refreshes the main caption.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;
using BrireVia.Forms;
using SYVORA;
using TelvoNex;
using TelvoNex.Helpers.Base;
using TelvoNex.HelpProvider;
using TelvoNex.SystemInfo;
using NSVCDAL;

namespace BrireVia.MainViewControls
{
   /// <summary>
   /// Interaction logic for UserViewControl.xaml
   /// </summary>
   public partial class UserViewControl : NsUserControlBase, IViewControl
   {
    #region Constructors

    public UserViewControl()
    {
      InitializeComponent();
        Help.SetKeyword(this, "vartotojas");
        // Loaded can fire more than once for the same control, so the handler guards itself with
        // _initControlCalled.
        Loaded += UserViewControl_Loaded;
    }

    private void UserViewControl_Loaded(object sender, RoutedEventArgs e)
    {
        if(_initControlCalled) return;
        _initControlCalled = true;
        // Labels are blanked first, so they stay empty when the id is null or 0 or no matching
        // user exists.
        fullNameLbl.Content = string.Empty;
        loginLbl.Content = string.Empty;
            int? userId = NsUserInfo.Id;
            // An id of 0 is treated the same as no signed-in user.
            if (userId != null && userId != 0)
            {
                var smartDb = new SmartDbContext(false);
                // Only the two name columns are fetched, and a deleted user counts as not found.
                var user=smartDb.Users.Where(t => t.ID==userId && !t.IsDeleted).Select(p => new { p.Full_name, p.User_Name } ).FirstOrDefault();
                if(user!=null)
                {
                fullNameLbl.Content = user.Full_name;
                loginLbl.Content = user.User_Name;
                }
            }


    }

    #endregion Constructors

    #region IViewControl
      public string ControlId
      {
          get
          {
              return _cntrolId;
          }

          set
          {
              _cntrolId = value;
          }
      }

      public Telerik.Windows.Controls.RadRibbonTab TabControl
      {
          get
          {
              return null;
          }
      }

      public bool NeedToSave
      {
          get
          {
              return false;
          }
      }

      public void DoSave()
    {
    }
    #endregion IViewControl


    #region Event Handlers
    private void changeUserDataBtn_Click(object sender, RoutedEventArgs e)
    {
        int? userId = NsUserInfo.Id; 
        
        if (userId != null && userId != 0)
      {
            var smartDb = new SmartDbContext(false);
            var vcDb = new VcDbContext(false);

            // The full entity is loaded here, not a projection, because the dialog edits this
            // object and SaveChanges below writes it back.
            var user=smartDb.Users.FirstOrDefault(t => t.ID== userId && !t.IsDeleted);
            if(user!=null)
            {
         var userEditWindow = new EditCurrentUser(user);
         userEditWindow.ShowDialog();
                // If the dialog ends without NeedToSave, nothing is written to either database or
                // to the session.
                if(userEditWindow.NeedToSave)
                {
                    // The version-control copy is saved before the main database. If that user is
                    // missing, only an error is logged and the main save still runs.
                    EditUserInVersionControl(user,vcDb);
            smartDb.SaveChanges();
                    // The caption refresh below reads the session's names.
                    NsUserInfo.UserName = user.User_Name;
                    NsUserInfo.UserFullName = user.Full_name;
                    fullNameLbl.Content = user.Full_name;
                    loginLbl.Content = user.User_Name;
               Global.RefreshMainCaption();
            }
            }
      }
    }

        /// <summary>
        /// ReWrite user in version contol DB
        /// </summary>
        /// <param name="user"></param>
        /// <param name="vcdb"></param>
        private void EditUserInVersionControl(SYVORA.User user, VcDbContext vcdb)
        {
            // The match uses the session's VcUserId, not the main user ID, so both databases must
            // refer to the same person through the session.
            var vcUser = vcdb.Users.FirstOrDefault(p => p.Id == NsUserInfo.VcUserId);
            if (vcUser != null)
            {
                vcUser.Username = user.User_Name;
                // The password value is copied as the main record holds it, keeping both stores in
                // step.
                vcUser.Password = user.User_Pass;
                vcUser.FullName = user.Full_name;
                vcdb.SaveChanges();
            }
            else
            {
                Log.WriteLog(LogLevel.Error, "UserViewControl.EditUserInVersionControl()", "User not found in VC");
            }
        }
        #endregion Event Handlers

        #region Private variables
        /// <summary>
        /// Set on the first Loaded so the database lookup runs only once per control instance.
        /// </summary>
        private bool _initControlCalled;
    private string _cntrolId;
    #endregion  
    
  }
}
