// Stand-in for the DynamicDataDisplay chart library, which is not available here: the marker
// drawn at each point of a graph.
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    public class CirclePointMarker
    {
        private double _size;
        private Brush _fill;

        public double Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public Brush Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }
    }
}
