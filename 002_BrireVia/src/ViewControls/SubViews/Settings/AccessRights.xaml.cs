/*
 * Loads the non-deleted access-right records from the control's own SmartDbContext into
 * accessRightsGridView, both on construction and whenever RefreshData is called.
 */
using System.Linq;
using System.Windows.Controls;
using TelvoNex.Helpers.Base;

namespace BrireVia.ViewControls.SubViews.Settings
{
    /// <summary>
    ///     Interaction logic for AccessRights.xaml
    /// </summary>
    public partial class AccessRights : NsUserControlBase
    {
        private readonly SYVORA.SmartDbContext _db = new SYVORA.SmartDbContext(false);

        public AccessRights()
        {
            InitializeComponent();
            RefreshData();
        }

        public void RefreshData()
        {
            var ar = _db.AccessRights.Where(t => t.IsDeleted == false).ToList();
            // Clearing first forces the grid to rebind even when the list contents look the same.
            accessRightsGridView.DataContext = null;
            accessRightsGridView.DataContext = ar;
        }
    }
}
