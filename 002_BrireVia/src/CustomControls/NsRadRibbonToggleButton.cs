using Telerik.Windows.Controls;

namespace BrireVia.CustomControls
{
    /// <summary>
    /// The program's ribbon toggle button.
    /// </summary>
    public class NsRadRibbonToggleButton : RadRibbonToggleButton
    {
    }
}
