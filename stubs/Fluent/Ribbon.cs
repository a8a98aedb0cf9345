// Stand-in for the outside Fluent ribbon library, written from the project's callers
// (002_FantasticModeler's XAML and code): the ribbon, its tabs and groups, and the backstage menu.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Fluent
{
    /// <summary>
    /// A tab control whose tabs are RibbonTabItems; the Menu (a Backstage) is shown on a first
    /// "File" tab.
    /// </summary>
    public class Ribbon : TabControl
    {
        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register(nameof(Menu), typeof(UIElement), typeof(Ribbon), new PropertyMetadata(null, OnMenuChanged));

        private readonly TabItem menuTab = new TabItem { Header = "File" };

        public UIElement Menu
        {
            get => (UIElement)GetValue(MenuProperty);
            set => SetValue(MenuProperty, value);
        }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Ribbon ribbon = (Ribbon)d;
            ribbon.menuTab.Content = e.NewValue;
            if (e.NewValue == null)
            {
                ribbon.Items.Remove(ribbon.menuTab);
            }
            else if (!ribbon.Items.Contains(ribbon.menuTab))
            {
                ribbon.Items.Insert(0, ribbon.menuTab);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The first ribbon tab, not the menu, is open at the start.
            if (Items.Contains(menuTab) && Items.Count > 1)
            {
                SelectedIndex = 1;
            }
        }
    }

    /// <summary>
    /// The ribbon's file menu; its content is a BackstageTabControl.
    /// </summary>
    public class Backstage : ContentControl
    {
    }

    /// <summary>
    /// Lists the backstage's buttons one under another.
    /// </summary>
    public class BackstageTabControl : ItemsControl
    {
    }

    /// <summary>
    /// One ribbon tab; its groups are laid out side by side.
    /// </summary>
    [ContentProperty(nameof(Groups))]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTabItem()
        {
            Content = panel;
        }

        public UIElementCollection Groups => panel.Children;
    }

    /// <summary>
    /// A titled group of ribbon controls, filled in columns of up to three rows.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class RibbonGroupBox : GroupBox
    {
        private readonly WrapPanel panel = new WrapPanel { Orientation = Orientation.Vertical, MaxHeight = 80 };

        public RibbonGroupBox()
        {
            Content = panel;
        }

        public UIElementCollection Items => panel.Children;
    }
}
