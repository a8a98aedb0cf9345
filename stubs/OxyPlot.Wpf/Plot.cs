// Stand-in for the outside OxyPlot WPF library, written from the project's callers
// (002_FantasticModeler's XAML and code): a canvas drawing its line series, each stretched with
// the others over the whole plot area.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class Plot : Canvas
    {
        private const double Inset = 10;

        public Plot()
        {
            Series = new ObservableCollection<LineSeries>();
            Series.CollectionChanged += (s, e) =>
            {
                foreach (LineSeries series in e.NewItems ?? new LineSeries[0])
                {
                    series.Plot = this;
                }
                Redraw();
            };
            SizeChanged += (s, e) => Redraw();
            Background = Brushes.White;
            ClipToBounds = true;
        }

        public ObservableCollection<LineSeries> Series { get; }

        internal void Redraw()
        {
            Children.Clear();
            List<List<DataPoint>> lines = Series.Where(s => s.ItemsSource != null).Select(s => s.ItemsSource.OfType<DataPoint>().ToList()).ToList();
            List<DataPoint> all = lines.SelectMany(l => l).ToList();
            if (all.Count == 0)
            {
                return;
            }
            double minX = all.Min(p => p.X);
            double minY = all.Min(p => p.Y);
            double spanX = Math.Max(all.Max(p => p.X) - minX, 1e-12);
            double spanY = Math.Max(all.Max(p => p.Y) - minY, 1e-12);
            double width = Math.Max(ActualWidth - 2 * Inset, 0);
            double height = Math.Max(ActualHeight - 2 * Inset, 0);
            foreach (List<DataPoint> line in lines)
            {
                // Every series is drawn in SteelBlue here, whereas OxyPlot gives series without a
                // set Color different automatic colours.
                Polyline polyline = new Polyline { Stroke = Brushes.SteelBlue, StrokeThickness = 1.5 };
                foreach (DataPoint p in line)
                {
                    polyline.Points.Add(new Point(Inset + (p.X - minX) / spanX * width, Inset + height - (p.Y - minY) / spanY * height));
                }
                Children.Add(polyline);
            }
        }
    }

    /// <summary>
    /// A line through the DataPoints of ItemsSource; its plot redraws when they are replaced.
    /// </summary>
    public class LineSeries : ItemsControl
    {
        internal Plot Plot { get; set; }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            Plot?.Redraw();
        }
    }
}
