// Stand-in for the DynamicDataDisplay chart library, which is not available here: a graph keeps
// its data source, pen, marker and description, and draws nothing.
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class LineGraph
    {
        private ObservableDataSource<Point> _dataSource;
        private Pen _linePen;
        private CirclePointMarker _marker;
        private Description _description;

        public LineGraph(ObservableDataSource<Point> dataSource, Pen linePen, CirclePointMarker marker, Description description)
        {
            _dataSource = dataSource;
            _linePen = linePen;
            _marker = marker;
            _description = description;
        }
    }
}
