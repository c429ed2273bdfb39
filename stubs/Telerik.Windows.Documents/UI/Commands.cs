// Stand-in for Telerik UI for WPF (rich text editor commands), written from this program's callers:
// only the members 002 uses; not the vendor's code.
using System;
using System.ComponentModel;

namespace Telerik.Windows.Documents.RichTextBoxCommands
{
    public class PasteCommand
    {
    }

    public class IncrementFontSizeCommand
    {
    }

    public class DecrementFontSizeCommand
    {
    }

    /// <summary>Would be raised before the editor runs a command; the stand-in runs no commands, so it never is.</summary>
    public class CommandExecutingEventArgs : CancelEventArgs
    {
        public object Command { get; }
    }

    public class CommandExecutedEventArgs : EventArgs
    {
        public object Command { get; }
    }
}
