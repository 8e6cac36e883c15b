/*
 * A WPF user control that wraps a plotter and shows one point series in one of four display
 * setups. The constructor styles the plotter, removes its keyboard navigation and default context
 * menu, builds the shared point source and a horizontal axis title, and hooks double-click to
 * refit the view. Each Init method swaps the current line graph for a new one bound to that same
 * source, then sets the Y restriction and the axis titles for its mode. DataUpdate replaces the
 * whole series by running four steps on the UI dispatcher.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Research.DynamicDataDisplay.DataSources;

using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Thickness = System.Windows.Thickness;

namespace Atsc3Xpert
{
    /// <summary>
    /// Interaction logic for DynamicChart.xaml
    /// </summary>
    public partial class DynamicChart : UserControl
    {
        /// <summary>
        /// Only one series is drawn at a time because every Init method removes this graph before
        /// adding its replacement.
        /// </summary>
        private LineGraph _lineGraph;
        /// <summary>
        /// Created once and reused, so Init methods add it only when it is absent and never put two
        /// copies in the plotter's children.
        /// </summary>
        private HorizontalAxisTitle _horAxisTitle;

        public DynamicChart()
        {
            InitializeComponent();
            // The `as` cast yields null when the resource is missing or is not a Brush.
            _plotter.CentralGrid.Background = Application.Current.Resources["brushGraph"] as Brush;
            _plotter.KeyboardNavigation.Remove();
            _plotter.DefaultContextMenu.Remove();

            PointDataSource = new ObservableDataSource<Point>();
            // The identity mapping plots each Point's X and Y unchanged.
            PointDataSource.SetXYMapping(p => p);
            _horAxisTitle = new HorizontalAxisTitle();
            _horAxisTitle.FontSize = 10;
            
            _plotter.MouseDoubleClick += new MouseButtonEventHandler(PlotterMouseDoubleClick);
        }

        private ObservableDataSource<Point> PointDataSource { get; set; }

        /// <summary>
        /// Draws points as size 2 circle markers with no connecting pen; unlike the other modes it
        /// leaves the viewport restrictions as they are, so a Y range set by an earlier Init call
        /// stays in force.
        /// </summary>
        public void InitQam()
        {
            if (_lineGraph != null)
            {
                _plotter.Children.Remove(_lineGraph);
            }

            _lineGraph = _plotter.AddLineGraph(PointDataSource, (Pen)null,
                        new CirclePointMarker { Size = 2.0, Fill = Brushes.DarkBlue }, (Description)null);

            if (_plotter.Legend != null)
            {
                _plotter.Children.Remove(_plotter.Legend);
            }

            if (_plotter.Children.Contains(_horAxisTitle))
            {
                _plotter.Children.Remove(_horAxisTitle);
            }            

            _verAxisTitle.Content = "";
        }

        public void InitMer()
        {
            // The refit runs before the old restriction is cleared and the new one added below.
            _plotter.FitToView();
            
            if (_lineGraph != null)
            {
                _plotter.Children.Remove(_lineGraph);
            }
            _lineGraph = _plotter.AddLineGraph(PointDataSource, Color.FromRgb(25, 25, 112), 1);

            var range = new AxisRestriction();
            range.StartPointYAxis = -5;
            range.EndPointYAxis = 49;
            // Clearing first keeps exactly one AxisRestriction active; adding alone would stack it
            // on the one from an earlier mode.
            _plotter.Viewport.Restrictions.Clear();
            _plotter.Viewport.Restrictions.Add(range);         

            if (_plotter.Legend != null)
            {
                _plotter.Children.Remove(_plotter.Legend);
            }

            if (_plotter.Children.Contains(_horAxisTitle))
            {
                _plotter.Children.Remove(_horAxisTitle);
            }            

            _verAxisTitle.Content = "[dB]";            
        }

        public void InitTransfer()
        {
            _plotter.FitToView();

            if (_lineGraph != null)
            {
                _plotter.Children.Remove(_lineGraph);
            }

            _lineGraph = _plotter.AddLineGraph(PointDataSource, Color.FromRgb(25, 25, 112), 1);

            var range = new AxisRestriction();
            // Fixes Y from -10.5 to 0.5 dB, a height of 11, and shows MHz on the horizontal axis.
            range.StartPointYAxis = -10.5;
            range.EndPointYAxis = 0.5;
            _plotter.Viewport.Restrictions.Clear();
            _plotter.Viewport.Restrictions.Add(range);

            if (_plotter.Legend != null)
            {
                _plotter.Children.Remove(_plotter.Legend);
            }

            _horAxisTitle.Content = "[MHz]";
            if (!_plotter.Children.Contains(_horAxisTitle))
            {
                _plotter.Children.Add(_horAxisTitle);
            }
            _verAxisTitle.Content = "[dB]";
        }

        /// <summary>
        /// Unlike InitMer and InitTransfer, this mode does not call FitToView; Y is fixed from -45
        /// to 5, a height of 50.
        /// </summary>
        public void InitIr()
        {
            if (_lineGraph != null)
            {
                _plotter.Children.Remove(_lineGraph);
            }
            _lineGraph = _plotter.AddLineGraph(PointDataSource, Color.FromRgb(25, 25, 112), 1);

            var range = new AxisRestriction();
            range.StartPointYAxis = -45;
            range.EndPointYAxis = 5;
            _plotter.Viewport.Restrictions.Clear();
            _plotter.Viewport.Restrictions.Add(range);

            if (_plotter.Legend != null)
            {
                _plotter.Children.Remove(_plotter.Legend);
            }            

            _horAxisTitle.Content = "[us]";
            if (!_plotter.Children.Contains(_horAxisTitle))
            {
                _plotter.Children.Add(_horAxisTitle);
            }
            _verAxisTitle.Content = "[dB]";            
        }

        public void DataUpdate(List<Point> items)
        {
            // Returns early only when both the new list and the shown data are empty, so an empty
            // list still clears a plot that has points.
            if (items.Count == 0 && PointDataSource.Collection.Count == 0)
            {
                return;
            }

            // Each Invoke blocks the caller until its step has run on the UI thread, so items is
            // read there while the caller waits, and SuspendUpdate here pairs with ResumeUpdate in
            // the last step around the clear and append.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                PointDataSource.SuspendUpdate();
            }));

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                PointDataSource.Collection.Clear();
            }));

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                PointDataSource.AppendMany(items);
            }));

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                PointDataSource.ResumeUpdate();
            }));
        }

        private void PlotterMouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            _plotter.FitToView();
        }
    }
}
