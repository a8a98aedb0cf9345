// Stand-in for the outside Xceed AvalonDock library, written from the project's callers
// (002_FantasticModeler's XAML and code): a fixed layout of panes side by side, each pane a tab
// control whose tabs are the anchorables or documents. Panes neither float nor move.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutRoot : Decorator
    {
    }

    /// <summary>
    /// Lays its panes out in a row (Horizontal) or a column: anchorable panes take their own size,
    /// the others share the rest.
    /// </summary>
    public class LayoutPanel : Grid
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(LayoutPanel),
                new PropertyMetadata(Orientation.Horizontal, (d, e) => ((LayoutPanel)d).PlacePanes()));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            PlacePanes();
        }

        private void PlacePanes()
        {
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            for (int i = 0; i < Children.Count; i++)
            {
                UIElement pane = Children[i];
                GridLength size = pane is LayoutAnchorablePane ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
                bool horizontal = Orientation == Orientation.Horizontal;
                if (horizontal)
                {
                    ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                }
                else
                {
                    RowDefinitions.Add(new RowDefinition { Height = size });
                }
                SetColumn(pane, horizontal ? i : 0);
                SetRow(pane, horizontal ? 0 : i);
            }
        }
    }

    /// <summary>
    /// Tabs of anchorables, DockWidth wide; it is hidden while all of them are auto-hidden.
    /// </summary>
    public class LayoutAnchorablePane : TabControl
    {
        public static readonly DependencyProperty DockWidthProperty =
            DependencyProperty.Register(nameof(DockWidth), typeof(GridLength), typeof(LayoutAnchorablePane),
                new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnDockWidthChanged));

        public GridLength DockWidth
        {
            get => (GridLength)GetValue(DockWidthProperty);
            set => SetValue(DockWidthProperty, value);
        }

        private static void OnDockWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridLength width = (GridLength)e.NewValue;
            ((LayoutAnchorablePane)d).Width = width.IsAbsolute ? width.Value : double.NaN;
        }

        internal void ShowVisibleAnchorables()
        {
            UIElement shown = Items.OfType<UIElement>().FirstOrDefault(a => a.Visibility == Visibility.Visible);
            Visibility = shown == null ? Visibility.Collapsed : Visibility.Visible;
            if (SelectedItem is UIElement selected && selected.Visibility != Visibility.Visible)
            {
                SelectedItem = shown;
            }
        }
    }

    public class LayoutDocumentPane : TabControl
    {
    }

    /// <summary>
    /// One tab of a pane: Title is its header, its content is the tab's content.
    /// </summary>
    public abstract class LayoutContent : TabItem
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(LayoutContent), new PropertyMetadata(null, (d, e) => ((LayoutContent)d).Header = e.NewValue));

        public static readonly DependencyProperty CanCloseProperty =
            DependencyProperty.Register(nameof(CanClose), typeof(bool), typeof(LayoutContent), new PropertyMetadata(true));

        public event EventHandler IsSelectedChanged;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Kept as set; no tab here offers closing.
        /// </summary>
        public bool CanClose
        {
            get => (bool)GetValue(CanCloseProperty);
            set => SetValue(CanCloseProperty, value);
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            IsSelectedChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            IsSelectedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class LayoutAnchorable : LayoutContent
    {
        private bool autoHidden;

        /// <summary>
        /// Hides the anchorable (or shows it again); its pane is hidden while all its anchorables are.
        /// </summary>
        public void ToggleAutoHide()
        {
            autoHidden = !autoHidden;
            Visibility = autoHidden ? Visibility.Collapsed : Visibility.Visible;
            (Parent as LayoutAnchorablePane)?.ShowVisibleAnchorables();
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }
}
