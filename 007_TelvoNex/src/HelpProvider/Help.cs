/*
 * Attaches help-file and help-topic settings to WPF elements and answers the Help command for
 * every FrameworkElement. The command is enabled only when a Filename is found on the element or
 * one of its ancestors. Running it finds a Keyword the same way, adds ".html" and opens that topic
 * through Windows Forms Help.ShowHelp. Without a keyword it tries the active NsWindowBase, then
 * that window's first visible NsUserControlBase, and finally opens the file with no topic.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TelvoNex.Helpers.Base;

namespace TelvoNex.HelpProvider
{
    public static class Help
    {

        /// <summary>
        /// These attached values are read by FindFilename and FindKeyword. Setting one on a
        /// container covers every descendant that has no value of its own.
        /// </summary>
        public static readonly DependencyProperty FilenameProperty = DependencyProperty.RegisterAttached(
                "Filename",
                typeof(String),
                typeof(Help));

        public static readonly DependencyProperty KeywordProperty = DependencyProperty.RegisterAttached(
                "Keyword",
                typeof(String),
                typeof(Help));

        static Help()
        {
            // Runs once, the first time the Help type is used, so the class-wide binding exists
            // only after something touches Help, such as its attached properties in markup.
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(ApplicationCommands.Help, Executed, CanExecute));
        }

        /// <summary>
        /// Public entry for event handlers. It skips CanExecute and starts the lookup at sender.
        /// </summary>
        public static void Execute(object sender, RoutedEventArgs args)
        {
            ExecutedInternal(sender);
        }

        /// <summary>
        /// Plain static value. FindFilename reads only the attached property, never this.
        /// </summary>
        public static string Filename { get; set; }

        public static string GetFilename(DependencyObject d)
        {
            return (string)d.GetValue(FilenameProperty);
        }

        public static void SetFilename(DependencyObject d, string value)
        {
            d.SetValue(FilenameProperty, value);
        }

        private static string _keyword { get; set; }

        public static string Keyword
        {
            get
            {
                return _keyword;
            }
            set
            {
                _keyword = value;
            }
        }

        public static string GetKeyword(DependencyObject d)
        {
            return (string)d.GetValue(KeywordProperty);
        }
        public static void SetKeyword(DependencyObject d, string value)
        {
            d.SetValue(KeywordProperty, value);
        }

        private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Starts the search at sender, while Executed starts it at OriginalSource.
            var element = sender as FrameworkElement;
            if (element != null)
            {
                var helpFileLocation = FindFilename(element);
                if (!string.IsNullOrEmpty(helpFileLocation))
                    args.CanExecute = true;
            }
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs args)
        {
            var element = args.OriginalSource as DependencyObject;
            ExecutedInternal(element);
        }

        private static void ExecutedInternal(object sender)
        {
            var element = sender as DependencyObject;
            var keyword = FindKeyword(element);
            if (!string.IsNullOrEmpty(keyword))
            {
                // "intro" becomes "intro.html", while "intro.html#top" already contains the text
                // and passes unchanged.
                if (!keyword.Contains(".html"))
                    keyword += ".html";
                System.Windows.Forms.Help.ShowHelp(null, FindFilename(element), keyword);
            }
            else
            {
                ShowDefaultWindowHelp(element);
            }
        }

        private static void ShowDefaultWindowHelp(DependencyObject parent)
        {
            // SingleOrDefault throws when more than one NsWindowBase reports IsActive and gives
            // null when none does.
            var activeWindow = Application.Current.Windows.OfType<NsWindowBase>().SingleOrDefault(x => x.IsActive);
            var keyword = FindKeyword(activeWindow);
            if (string.IsNullOrEmpty(keyword))
            {
                // Only the first visible NsUserControlBase, in visual-tree order, is tried, and
                // FindKeyword also climbs its ancestors.
                var activeControl = VisualTreeHelpers.FindVisualChildren<NsUserControlBase>(activeWindow).FirstOrDefault(p => p.IsVisible);
                keyword = FindKeyword(activeControl);
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                if (!keyword.Contains(".html"))
                    keyword += ".html";
                System.Windows.Forms.Help.ShowHelp(null, FindFilename(parent), keyword);
            }
            else
            {
                // With no keyword anywhere, the file opens at its default page.
                System.Windows.Forms.Help.ShowHelp(null, FindFilename(parent));
            }
        }

        private static string FindKeyword(DependencyObject sender)
        {
            if (sender != null)
            {
                var keyword = GetKeyword(sender);
                if (!string.IsNullOrEmpty(keyword))
                    return keyword;
                // Climbs one parent per call until a non-empty value turns up or the root's null
                // parent ends the search.
                return FindKeyword(GetParentElement(sender));
            }
            return null;
        }

        private static string FindFilename(DependencyObject sender)
        {
            if (sender != null)
            {
                var helpFileLocation = GetFilename(sender);
                if (!string.IsNullOrEmpty(helpFileLocation))
                    return helpFileLocation;
                return FindFilename(GetParentElement(sender));
            }
            return null;
        }

        private static DependencyObject GetParentElement(DependencyObject d)
        {
            // Visual and Visual3D objects use their visual parent, while other objects, such as
            // content elements inside text, have only a logical parent.
            if (d is Visual || d is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(d);
            return LogicalTreeHelper.GetParent(d);
        }
    }
}
