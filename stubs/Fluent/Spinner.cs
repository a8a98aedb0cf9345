// Stand-in for the outside Fluent ribbon library, written from the project's callers
// (002_FantasticModeler's XAML and code): the ribbon's number box.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Fluent
{
    /// <summary>
    /// A number between Minimum and Maximum, shown as its Text (the value written with Format,
    /// e.g. Format "0.##&lt;mm&gt;" shows 10 as "10&lt;mm&gt;"), typed in or stepped by one with
    /// the arrow buttons. Typed text is read from its first number on Enter or on leaving the box.
    /// </summary>
    public class Spinner : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(Spinner), new PropertyMetadata(null, (d, e) => ((Spinner)d).header.Content = e.NewValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(Spinner), new PropertyMetadata(double.MinValue, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(Spinner), new PropertyMetadata(double.MaxValue, OnLimitChanged));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(Spinner),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register(nameof(Format), typeof(string), typeof(Spinner), new PropertyMetadata("F2", (d, e) => ((Spinner)d).ShowText()));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(Spinner));

        private readonly ContentPresenter header = new ContentPresenter { Margin = new Thickness(2, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };

        private readonly System.Windows.Controls.TextBox box = new System.Windows.Controls.TextBox { MinWidth = 50, VerticalContentAlignment = VerticalAlignment.Center };

        public Spinner()
        {
            StackPanel arrows = new StackPanel();
            arrows.Children.Add(Arrow("\u25B2", 1));
            arrows.Children.Add(Arrow("\u25BC", -1));
            DockPanel.SetDock(header, Dock.Left);
            DockPanel.SetDock(arrows, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(header);
            panel.Children.Add(arrows);
            panel.Children.Add(box);
            Content = panel;
            box.LostKeyboardFocus += (s, e) => ReadText();
            box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    ReadText();
                }
            };
            ShowText();
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Format
        {
            get => (string)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        /// <summary>
        /// The value written with Format in the current culture.
        /// </summary>
        public string Text => Value.ToString(Format, CultureInfo.CurrentCulture);

        private RepeatButton Arrow(string glyph, double step)
        {
            RepeatButton arrow = new RepeatButton { Content = glyph, FontSize = 6, Padding = new Thickness(2, 0, 2, 0) };
            // Steps by a fixed 1, whereas Fluent's Spinner steps by its Increment property.
            arrow.Click += (s, e) => Value += step;
            return arrow;
        }

        private void ShowText()
        {
            box.Text = Text;
        }

        private void ReadText()
        {
            Match number = Regex.Match(box.Text, @"[-+]?[0-9.,]+([eE][-+]?[0-9]+)?");
            double value;
            if (number.Success && double.TryParse(number.Value, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
                Value = value;
            }
            ShowText();
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            Spinner spinner = (Spinner)d;
            return Math.Max(spinner.Minimum, Math.Min(spinner.Maximum, (double)value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Spinner spinner = (Spinner)d;
            spinner.ShowText();
            spinner.RaiseEvent(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue, ValueChangedEvent));
        }
    }
}
