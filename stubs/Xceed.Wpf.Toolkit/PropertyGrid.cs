// Stand-in for the outside Xceed WPF toolkit, written from the project's callers
// (002_FantasticModeler's XAML and code): a two-column grid of the selected object's browsable
// properties, each value shown and edited as text through the property's type converter.
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyGrid : DataGrid
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, OnSelectedObjectChanged));

        public PropertyGrid()
        {
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            HeadersVisibility = DataGridHeadersVisibility.Column;
        }

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            object selected = e.NewValue;
            ((PropertyGrid)d).ItemsSource = selected == null ? null :
                TypeDescriptor.GetProperties(selected, new System.Attribute[] { BrowsableAttribute.Yes })
                    .Cast<PropertyDescriptor>()
                    .OrderBy(p => p.DisplayName)
                    .Select(p => new PropertyItem(selected, p))
                    .ToList();
        }

        /// <summary>
        /// Only values that can be written back from text are edited.
        /// </summary>
        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            if (e.Row.Item is PropertyItem item && !item.CanEdit)
            {
                e.Cancel = true;
            }
            base.OnBeginningEdit(e);
        }
    }

    /// <summary>
    /// One row of the grid: a property's name and its value as text.
    /// </summary>
    public class PropertyItem
    {
        private readonly object owner;

        private readonly PropertyDescriptor descriptor;

        internal PropertyItem(object owner, PropertyDescriptor descriptor)
        {
            this.owner = owner;
            this.descriptor = descriptor;
        }

        public string Name => descriptor.DisplayName;

        public string Value
        {
            get => descriptor.Converter.ConvertToString(descriptor.GetValue(owner));
            set => descriptor.SetValue(owner, descriptor.Converter.ConvertFromString(value));
        }

        internal bool CanEdit => !descriptor.IsReadOnly && descriptor.Converter.CanConvertFrom(typeof(string));
    }
}
