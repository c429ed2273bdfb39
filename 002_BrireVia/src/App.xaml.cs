using System.Windows;
using System.Windows.Media;

namespace BrireVia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static class GlobalStyles
        {
            /// <summary>
            /// Text colour of the labels that sit on the themed window background.
            /// </summary>
            public static readonly Brush DefaultLabelTextColorBrush = CreateFrozenBrush(Color.FromRgb(0x25, 0x25, 0x25));

            private static Brush CreateFrozenBrush(Color color)
            {
                var brush = new SolidColorBrush(color);
                brush.Freeze();
                return brush;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // log4net reads its settings from the log4net section of the application config
            log4net.Config.XmlConfigurator.Configure();
            base.OnStartup(e);
        }
    }
}
