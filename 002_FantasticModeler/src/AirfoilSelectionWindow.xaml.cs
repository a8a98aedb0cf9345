/*
 * Lets the user pick an airfoil outline from the .dat files in an Airfoil folder, previews it in a
 * plot series, and returns it as scaled 3D points. The file list is filled once in the
 * constructor. Each selection change re-reads and parses the chosen file into the plot's
 * ItemsSource, which is the only place the parsed points are kept. SelectedProfile reads that same
 * ItemsSource, and Select_Click returns a true DialogResult only once an item is selected.
 */
using FantasticMesh;
using Geometry;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FantasticModeler
{
    /// <summary>
    /// Interaction logic for AirfoilSelectionWindow.xaml
    /// </summary>
    public partial class AirfoilSelectionWindow : Window
    {
        public AirfoilSelectionWindow()
        {
            InitializeComponent();
            LoadAirfoilsNames();
        }

        private void LoadAirfoilsNames()
        {
            // The relative path resolves against the process's current directory; if the folder is
            // missing the list simply stays empty.
            DirectoryInfo ai = new DirectoryInfo("Airfoil");
            if (ai.Exists)
            {
                foreach (FileInfo file in ai.EnumerateFiles("*.dat"))
                {
                    AirFoilListBox.Items.Add(file);
                }
            }
        }

        private void AirFoilListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FileInfo currentFile = (FileInfo)AirFoilListBox.SelectedItem;
            List<OxyPlot.DataPoint> points = new List<OxyPlot.DataPoint>();
            using (StreamReader sr = new StreamReader(currentFile.FullName))
            {
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine().Trim();
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Only the first and last tokens are used, so runs of spaces that leave
                        // empty tokens between them do not matter; e.g. '(0.5  0.02)' gives '(0.5'
                        // and '0.02)', trimmed to 0.5 and 0.02.
                        var tmp = line.Split(' ', '\t');
                        tmp[0] = tmp[0].Trim().TrimStart('(').TrimEnd(')');
                        tmp[tmp.Length - 1] = tmp[tmp.Length - 1].Trim().TrimStart('(').TrimEnd(')');
                        double x, y;
                        // A line is skipped unless both tokens parse, so a header line holding a
                        // name is dropped; the invariant culture keeps '.' as the decimal
                        // separator whatever the system locale.
                        if (double.TryParse(tmp[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                        {
                            if (double.TryParse(tmp[tmp.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                            {
                                points.Add(new OxyPlot.DataPoint(x, y));
                            }
                        }
                    }
                }
            }
            this.AirFoilLineSeries.ItemsSource = points;
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            if (AirFoilListBox.SelectedItem == null)
            {
                MessageBox.Show("No Airfoil has been selected .. please select one");
            }
            else
            {
                DialogResult = true;
                this.Close();
            }
        }

        public GeneralVector[] SelectedProfile
        {
            get
            {
                List<OxyPlot.DataPoint> points = (List<OxyPlot.DataPoint>)this.AirFoilLineSeries.ItemsSource;
                // Each point becomes (x*100, y*100, 0); e.g. (0.5, 0.02) gives (50, 2, 0).
                var res = points.Select(dp => GeneralVector.Cartesian(dp.X, dp.Y, 0) * 100);
                return res.ToArray();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
