// Stand-in for the DynamicDataDisplay chart library, which is not available here: the plotter.
// It keeps its elements in Children and draws nothing.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay
{
    [ContentProperty("Children")]
    public class ChartPlotter : Control
    {
        private Collection<object> _children = new Collection<object>();
        private Grid _centralGrid = new Grid();
        private Viewport2D _viewport = new Viewport2D();
        private PlotterElement _keyboardNavigation;
        private PlotterElement _defaultContextMenu;
        private PlotterElement _legend;

        /// <summary>
        /// The library's plotter puts its keyboard navigation, context menu and legend in Children.
        /// This stub keeps them out, so removing one of them from Children finds nothing there.
        /// </summary>
        public ChartPlotter()
        {
            _keyboardNavigation = new PlotterElement(this);
            _defaultContextMenu = new PlotterElement(this);
            _legend = new PlotterElement(this);
        }

        public Collection<object> Children
        {
            get { return _children; }
        }

        public Grid CentralGrid
        {
            get { return _centralGrid; }
        }

        public Viewport2D Viewport
        {
            get { return _viewport; }
        }

        public PlotterElement KeyboardNavigation
        {
            get { return _keyboardNavigation; }
        }

        public PlotterElement DefaultContextMenu
        {
            get { return _defaultContextMenu; }
        }

        public PlotterElement Legend
        {
            get { return _legend; }
        }

        /// <summary>
        /// Nothing is drawn, so there is no view to fit.
        /// </summary>
        public void FitToView()
        {
        }

        public LineGraph AddLineGraph(ObservableDataSource<System.Windows.Point> dataSource, Color color, double thickness)
        {
            return AddLineGraph(dataSource, new Pen(new SolidColorBrush(color), thickness), null, null);
        }

        public LineGraph AddLineGraph(ObservableDataSource<System.Windows.Point> dataSource, Pen linePen, CirclePointMarker marker, Description description)
        {
            LineGraph graph = new LineGraph(dataSource, linePen, marker, description);
            _children.Add(graph);
            return graph;
        }
    }
}
