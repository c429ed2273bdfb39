/*
 * Contract for a view exposing an id, a ribbon tab and save support.
 */
using Telerik.Windows.Controls;

namespace TelvoNex.Helpers.Base
{
    public interface IViewControl
    {
        string ControlId { get; set; }
        RadRibbonTab TabControl { get; }
        bool NeedToSave { get; }
        void DoSave();
    }
}
