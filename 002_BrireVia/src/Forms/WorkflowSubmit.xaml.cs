/*
 * Confirms one workflow step for a part. The window shows the source and target role titles.
 * Submit rewrites the part's owner roles, optionally marks it ready to publish, and appends a
 * WorkflowHistories row with the entered comment, all in one SaveChanges. NeedToRefresh tells the
 * caller whether anything was stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SOLVALIN.Workflow;
using SYVORA;
using TelvoNex;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for WorkflowSubmit.xaml. Moves a part from InRole to ToRole: the part's
    /// owner roles (and the ready-to-publish flag) change, and a WorkflowHistories row records the
    /// step with the user's comment.
    /// </summary>
    public partial class WorkflowSubmit
    {
        private readonly WorkFlowChangeState _state;
        private bool _needToRefresh = false;

        public WorkflowSubmit(WorkFlowChangeState state)
        {
            InitializeComponent();
            _state = state;

            // Role titles come from OwnerRoles; a code with no matching row is shown as the code
            // itself.
            var db = new SmartDbContext(false);
            var roles = db.OwnerRoles.ToList();
            fromRoleLbl.Content = RoleTitle(roles, state.InRole);
            toRoleLbl.Content = RoleTitle(roles, state.ToRole);
            Title = state.Approve ? "Darbo perdavimas" : "Darbo grąžinimas";
        }

        /// <summary>
        /// True once the change is saved, so the works list must be reloaded.
        /// </summary>
        public bool NeedToRefresh
        {
            get { return _needToRefresh; }
        }

        private static string RoleTitle(List<OwnerRole> roles, string code)
        {
            var role = roles.FirstOrDefault(t => t.Code == code);
            return role != null ? role.TitleLT : code;
        }

        private void submitBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var db = new SmartDbContext(false);
                // If no part has this id, nothing is saved, NeedToRefresh stays false and the
                // window still closes.
                var part = db.PriemoneParts.FirstOrDefault(t => t.ID == _state.PartId);
                if (part != null)
                {
                    // The role the part leaves becomes PastOwnerRole, so the previous owner stays
                    // recorded on the part itself.
                    part.PastOwnerRole = _state.InRole;
                    part.CurrentOwnerRole = _state.ToRole;
                    // This step can only set the flag; a step without SetToPublish leaves an
                    // earlier true value in place.
                    if (_state.SetToPublish)
                        part.ReadyToPublish = true;

                    db.WorkflowHistories.Add(new WorkflowHistory
                    {
                        PartID = part.ID,
                        UserID = _state.UserId,
                        InRole = _state.InRole,
                        ToRole = _state.ToRole,
                        Comments = commentTxt.Text,
                        ActionDateTime = DateTime.Now,
                        Approve = _state.Approve
                    });
                    db.SaveChanges();
                    _needToRefresh = true;
                }
            }
            catch (Exception ex)
            {
                // On error the window stays open because the return skips Close, so the user can
                // retry with the same comment.
                Log.WriteLog(LogLevel.Error, "WorkflowSubmit.submitBtn_Click(...)", "Error changing work state", ex);
                MessageBox.Show("Klaida keičiant darbo būseną. Bandykite dar kartą.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _needToRefresh = false;
            Close();
        }
    }
}
