using Telerik.Windows.Controls;

namespace BrireVia.CustomControls
{
    /// <summary>
    /// The program's dialog button.
    /// </summary>
    public class NsRadButton : RadButton
    {
    }
}
