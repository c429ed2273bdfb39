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

    /// <summary>Raised before the editor runs a command; setting Cancel stops it.</summary>
    public class CommandExecutingEventArgs : CancelEventArgs
    {
        public CommandExecutingEventArgs(object command)
        {
            Command = command;
        }

        public object Command { get; }
    }

    public class CommandExecutedEventArgs : EventArgs
    {
        public CommandExecutedEventArgs(object command)
        {
            Command = command;
        }

        public object Command { get; }
    }
}
