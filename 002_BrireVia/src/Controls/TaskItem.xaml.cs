/*
 * Shows a text label and holds the task object passed in when it is created.
 */
using System.Windows;
using System.Windows.Controls;
using SOLVALIN;
using TelvoNex.Helpers.Base;

namespace BrireVia.Controls
{
    /// <summary>
    /// Interaction logic for TaskItem.xaml
    /// </summary>
    public partial class TaskItem : NsUserControlBase
    {
        ITaskWork _task;
        public TaskItem(string label, ITaskWork task)
        {
            InitializeComponent();
            taskLbl.Content = label;
            _task = task;
        }
        public void StartTask()
        {
            
        }
    }
}
