/*
 * Plain UserControl base that Help searches for within active windows.
 */
using System.Windows.Controls;

namespace TelvoNex.Helpers.Base
{
    public class NsUserControlBase:UserControl
    {
        public NsUserControlBase() : base()
        {
        }
    }
}
