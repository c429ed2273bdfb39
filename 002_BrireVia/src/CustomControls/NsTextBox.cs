using System.Windows.Controls;

namespace BrireVia.CustomControls
{
    /// <summary>
    /// The program's text box.
    /// </summary>
    public class NsTextBox : TextBox
    {
    }
}
