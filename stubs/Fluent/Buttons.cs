// Stand-in for the outside Fluent ribbon library, written from the project's callers
// (002_FantasticModeler's XAML and code): ribbon buttons, grouped toggles, the drop-down
// button with its gallery and menu items.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Fluent
{
    /// <summary>
    /// Builds a ribbon button's face: the header, under the large icon when that is an image.
    /// </summary>
    internal static class RibbonContent
    {
        public static object Make(object largeIcon, object header)
        {
            ImageSource image = largeIcon as ImageSource;
            if (image == null)
            {
                return header;
            }
            StackPanel face = new StackPanel();
            face.Children.Add(new Image { Source = image, Width = 32, Height = 32 });
            face.Children.Add(new ContentPresenter { Content = header, HorizontalAlignment = HorizontalAlignment.Center });
            return face;
        }
    }

    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(Button), new PropertyMetadata(null, OnFaceChanged));

        public static readonly DependencyProperty LargeIconProperty =
            DependencyProperty.Register(nameof(LargeIcon), typeof(object), typeof(Button), new PropertyMetadata(null, OnFaceChanged));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public object LargeIcon
        {
            get => GetValue(LargeIconProperty);
            set => SetValue(LargeIconProperty, value);
        }

        private static void OnFaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Button button = (Button)d;
            button.Content = RibbonContent.Make(button.LargeIcon, button.Header);
        }
    }

    /// <summary>
    /// A toggle button; the toggles that share a GroupName in one window are mutually exclusive,
    /// like radio buttons, also when they sit on ribbon tabs that are not shown.
    /// </summary>
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        private static readonly Dictionary<string, List<WeakReference<ToggleButton>>> groups = new Dictionary<string, List<WeakReference<ToggleButton>>>();

        public static readonly DependencyProperty HeaderProperty =
            Button.HeaderProperty.AddOwner(typeof(ToggleButton), new PropertyMetadata(null, OnFaceChanged));

        public static readonly DependencyProperty LargeIconProperty =
            Button.LargeIconProperty.AddOwner(typeof(ToggleButton), new PropertyMetadata(null, OnFaceChanged));

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register(nameof(GroupName), typeof(string), typeof(ToggleButton), new PropertyMetadata(null, OnGroupNameChanged));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public object LargeIcon
        {
            get => GetValue(LargeIconProperty);
            set => SetValue(LargeIconProperty, value);
        }

        public string GroupName
        {
            get => (string)GetValue(GroupNameProperty);
            set => SetValue(GroupNameProperty, value);
        }

        private static void OnFaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButton button = (ToggleButton)d;
            button.Content = RibbonContent.Make(button.LargeIcon, button.Header);
        }

        private static void OnGroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButton button = (ToggleButton)d;
            List<WeakReference<ToggleButton>> members;
            if (e.OldValue is string oldName && groups.TryGetValue(oldName, out members))
            {
                members.RemoveAll(m => !m.TryGetTarget(out ToggleButton other) || other == button);
            }
            if (e.NewValue is string newName)
            {
                if (!groups.TryGetValue(newName, out members))
                {
                    members = new List<WeakReference<ToggleButton>>();
                    groups[newName] = members;
                }
                members.RemoveAll(m => !m.TryGetTarget(out ToggleButton other));
                members.Add(new WeakReference<ToggleButton>(button));
            }
        }

        /// <summary>
        /// A checked toggle of a group stays checked when clicked again.
        /// </summary>
        protected override void OnToggle()
        {
            if (!string.IsNullOrEmpty(GroupName) && IsChecked == true)
            {
                return;
            }
            base.OnToggle();
        }

        /// <summary>
        /// Unchecks the other checked toggles of the group (raising their Unchecked) before this
        /// one raises Checked.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            List<WeakReference<ToggleButton>> members;
            if (!string.IsNullOrEmpty(GroupName) && groups.TryGetValue(GroupName, out members))
            {
                DependencyObject root = Root(this);
                foreach (WeakReference<ToggleButton> member in members.ToArray())
                {
                    if (member.TryGetTarget(out ToggleButton other) && other != this && other.IsChecked == true && Root(other) == root)
                    {
                        other.IsChecked = false;
                    }
                }
            }
            base.OnChecked(e);
        }

        private static DependencyObject Root(DependencyObject element)
        {
            while (true)
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(element);
                if (parent == null && element is Visual)
                {
                    parent = VisualTreeHelper.GetParent(element);
                }
                if (parent == null)
                {
                    return element;
                }
                element = parent;
            }
        }
    }

    /// <summary>
    /// A toggle button that opens a drop-down holding its items (a gallery, text boxes, menu items).
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class DropDownButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public static readonly DependencyProperty HeaderProperty =
            Button.HeaderProperty.AddOwner(typeof(DropDownButton), new PropertyMetadata(null, OnFaceChanged));

        public static readonly DependencyProperty LargeIconProperty =
            Button.LargeIconProperty.AddOwner(typeof(DropDownButton), new PropertyMetadata(null, OnFaceChanged));

        private readonly ItemsControl list = new ItemsControl();

        private readonly Popup popup;

        /// <summary>
        /// Here IsChecked is the open state, kept in step with the popup both ways. Fluent's
        /// DropDownButton is an ItemsControl that opens through IsDropDownOpen.
        /// </summary>
        public DropDownButton()
        {
            popup = new Popup
            {
                Child = new Border
                {
                    Child = list,
                    Background = SystemColors.ControlBrush,
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(2),
                },
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
            };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public object LargeIcon
        {
            get => GetValue(LargeIconProperty);
            set => SetValue(LargeIconProperty, value);
        }

        public ItemCollection Items => list.Items;

        private static void OnFaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownButton button = (DropDownButton)d;
            button.Content = RibbonContent.Make(button.LargeIcon, button.Header);
        }
    }

    /// <summary>
    /// A list of ribbon buttons to pick from.
    /// </summary>
    public class Gallery : ListBox
    {
    }

    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }
}
