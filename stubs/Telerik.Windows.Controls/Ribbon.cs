// Stand-in for Telerik UI for WPF (ribbon): only the members this program uses; not the vendor's code.
// The ribbon shows a strip of tab headers over the selected tab's groups. Selecting a tab, by a
// click or through IsSelected, sets SelectedItem and raises SelectionChanged.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls.RibbonView;

namespace Telerik.Windows.Controls.RibbonView
{
    public enum ButtonSize
    {
        /// <summary>
        /// Telerik's ButtonSize also has Small, which this stub lacks.
        /// </summary>
        Medium,
        Large
    }
}

namespace Telerik.Windows.Controls
{
    public class RadSelectionChangedEventArgs : EventArgs
    {
    }

    public class RadRibbonView : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(RadRibbonView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public RadRibbonView()
        {
            // Tab headers on top (the item containers), the selected tab itself below them.
            var items = new FrameworkElementFactory(typeof(ItemsPresenter));
            items.SetValue(DockPanel.DockProperty, Dock.Top);
            var selected = new FrameworkElementFactory(typeof(ContentPresenter));
            selected.SetBinding(ContentPresenter.ContentProperty,
                new Binding("SelectedItem") { RelativeSource = RelativeSource.TemplatedParent });
            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(items);
            root.AppendChild(selected);
            Template = new ControlTemplate(typeof(RadRibbonView)) { VisualTree = root };
            ItemsPanel = RibbonLook.HorizontalPanel;
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event EventHandler<RadSelectionChangedEventArgs> SelectionChanged;

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TabHeader();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // The header shows the tab's Header and follows its IsSelected and Visibility; the tab
            // itself is shown only below, when selected.
            var header = (TabHeader)element;
            header.Tab = item as RadRibbonTab;
            header.SetBinding(ContentControl.ContentProperty, new Binding("Header") { Source = item });
            header.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Source = item, Mode = BindingMode.OneWay });
            header.SetBinding(VisibilityProperty, new Binding("Visibility") { Source = item });
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // A tab marked IsSelected before it joined the ribbon (as XAML does) is selected now;
            // a removed selected tab leaves nothing selected.
            var marked = Items.OfType<RadRibbonTab>().LastOrDefault(t => t.IsSelected);
            // With no tab marked IsSelected, nothing is selected and the area below the headers
            // stays empty, whereas Telerik's ribbon opens on its first tab.
            if (marked != null)
                SelectedItem = marked;
            else if (SelectedItem != null && !Items.Contains(SelectedItem))
                SelectedItem = null;
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (RadRibbonView)d;
            if (e.OldValue is RadRibbonTab oldTab)
                oldTab.IsSelected = false;
            if (e.NewValue is RadRibbonTab newTab)
                newTab.IsSelected = true;
            view.SelectionChanged?.Invoke(view, new RadSelectionChangedEventArgs());
        }

        private class TabHeader : ToggleButton
        {
            public RadRibbonTab Tab;

            protected override void OnToggle()
            {
                // A click selects the tab; it never unselects it.
                if (Tab != null)
                    Tab.IsSelected = true;
            }
        }
    }

    /// <summary>
    /// Adds nothing to the ribbon view here; the command wiring to a rich text box that Telerik's
    /// class provides is absent.
    /// </summary>
    public class RadRichTextBoxRibbonUI : RadRibbonView
    {
    }

    public class RadRibbonTab : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(RadRibbonTab),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSelectedChanged));

        public RadRibbonTab()
        {
            Template = RibbonLook.ItemsOnly;
            ItemsPanel = RibbonLook.HorizontalPanel;
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tab = (RadRibbonTab)d;
            // Only a tab whose logical parent is the ribbon, such as one placed in its Items,
            // reaches it; elsewhere IsSelected just stays on the tab.
            if (tab.Parent is RadRibbonView view)
            {
                if ((bool)e.NewValue)
                    view.SelectedItem = tab;
                else if (view.SelectedItem == tab)
                    view.SelectedItem = null;
            }
        }
    }

    public class RadRibbonGroup : HeaderedItemsControl
    {
        public RadRibbonGroup()
        {
            // Buttons side by side, the group's header under them.
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(DockPanel.DockProperty, Dock.Bottom);
            header.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(header);
            dock.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 0));
            border.SetValue(Border.PaddingProperty, new Thickness(3, 0, 3, 0));
            border.AppendChild(dock);
            Template = new ControlTemplate(typeof(RadRibbonGroup)) { VisualTree = border };
            ItemsPanel = RibbonLook.HorizontalPanel;
        }

        /// <summary>
        /// Stored only: groups never collapse here, so the icon Telerik shows for a collapsed group
        /// is never drawn.
        /// </summary>
        public ImageSource Icon { get; set; }
    }

    public class RadButton : Button
    {
    }

    public class RadRibbonButton : RadButton
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(RadRibbonButton));

        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            "Size", typeof(ButtonSize), typeof(RadRibbonButton), new PropertyMetadata(ButtonSize.Medium));

        public static readonly DependencyProperty LargeImageProperty = DependencyProperty.Register(
            "LargeImage", typeof(ImageSource), typeof(RadRibbonButton));

        public static readonly DependencyProperty SmallImageProperty = DependencyProperty.Register(
            "SmallImage", typeof(ImageSource), typeof(RadRibbonButton));

        public RadRibbonButton()
        {
            Template = RibbonLook.Button;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ButtonSize Size
        {
            get { return (ButtonSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public ImageSource LargeImage
        {
            get { return (ImageSource)GetValue(LargeImageProperty); }
            set { SetValue(LargeImageProperty, value); }
        }

        public ImageSource SmallImage
        {
            get { return (ImageSource)GetValue(SmallImageProperty); }
            set { SetValue(SmallImageProperty, value); }
        }

        /// <summary>
        /// Stored only; the text is never split over two lines as Telerik's large buttons can do.
        /// </summary>
        public bool SplitText { get; set; }
    }

    public class RadRibbonToggleButton : ToggleButton
    {
        public static readonly DependencyProperty TextProperty = RadRibbonButton.TextProperty.AddOwner(typeof(RadRibbonToggleButton));
        /// <summary>
        /// No SmallImage or LargeImage here, so the shared template's image bindings find nothing
        /// and the toggle button shows text only. Telerik's toggle button takes both images.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = RadRibbonButton.SizeProperty.AddOwner(typeof(RadRibbonToggleButton));

        public RadRibbonToggleButton()
        {
            Template = RibbonLook.Button;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ButtonSize Size
        {
            get { return (ButtonSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
    }

    public class RadRibbonComboBox : ComboBox
    {
    }

    public class RadRibbonComboBoxItem : ComboBoxItem
    {
    }

    /// <summary>
    /// A plain stack panel: it never collapses the groups in it as Telerik's collapsible panel does
    /// when space runs short.
    /// </summary>
    public class RadCollapsiblePanel : StackPanel
    {
    }

    /// <summary>
    /// Plain looks for the ribbon pieces, built once.
    /// </summary>
    internal static class RibbonLook
    {
        public static readonly ItemsPanelTemplate HorizontalPanel = CreateHorizontalPanel();
        public static readonly ControlTemplate ItemsOnly = CreateItemsOnly();
        public static readonly ControlTemplate Button = CreateButton();

        private static ItemsPanelTemplate CreateHorizontalPanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ItemsPanelTemplate(panel);
        }

        private static ControlTemplate CreateItemsOnly()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.PaddingProperty, new Thickness(2));
            border.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            return new ControlTemplate(typeof(ItemsControl)) { VisualTree = border };
        }

        /// <summary>
        /// Image and text side by side; a large button stacks its large image over the text.
        /// </summary>
        private static ControlTemplate CreateButton()
        {
            // Both images stay in the template at every size, so a button with both set shows
            // both; Telerik's button shows only the one matching its Size.
            var smallImage = new FrameworkElementFactory(typeof(Image), "small");
            smallImage.SetBinding(Image.SourceProperty, FromButton("SmallImage"));
            smallImage.SetValue(FrameworkElement.MaxHeightProperty, 16.0);
            var largeImage = new FrameworkElementFactory(typeof(Image), "large");
            largeImage.SetBinding(Image.SourceProperty, FromButton("LargeImage"));
            largeImage.SetValue(FrameworkElement.MaxHeightProperty, 16.0);
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, FromButton("Text"));
            text.SetValue(FrameworkElement.MarginProperty, new Thickness(3, 0, 3, 0));
            text.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            var panel = new FrameworkElementFactory(typeof(StackPanel), "panel");
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(smallImage);
            panel.AppendChild(largeImage);
            panel.AppendChild(text);
            panel.AppendChild(content);
            var border = new FrameworkElementFactory(typeof(Border), "border");
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            border.SetValue(Border.PaddingProperty, new Thickness(3));
            border.AppendChild(panel);

            var template = new ControlTemplate(typeof(ButtonBase)) { VisualTree = border };
            var large = new Trigger { Property = RadRibbonButton.SizeProperty, Value = ButtonSize.Large };
            large.Setters.Add(new Setter(StackPanel.OrientationProperty, Orientation.Vertical, "panel"));
            large.Setters.Add(new Setter(FrameworkElement.MaxHeightProperty, 32.0, "large"));
            template.Triggers.Add(large);
            var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            hover.Setters.Add(new Setter(Border.BackgroundProperty, Brushes.LightBlue, "border"));
            template.Triggers.Add(hover);
            var isChecked = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
            isChecked.Setters.Add(new Setter(Border.BackgroundProperty, Brushes.LightSteelBlue, "border"));
            template.Triggers.Add(isChecked);
            var disabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
            disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.5));
            template.Triggers.Add(disabled);
            return template;
        }

        private static Binding FromButton(string path)
        {
            return new Binding(path) { RelativeSource = RelativeSource.TemplatedParent };
        }
    }
}
