// Stand-in for the DynamicDataDisplay chart library, which is not available here: a part of the
// plotter (keyboard navigation, context menu, legend) that sits in its Children until removed.
namespace Microsoft.Research.DynamicDataDisplay
{
    public class PlotterElement
    {
        private ChartPlotter _plotter;

        public PlotterElement(ChartPlotter plotter)
        {
            _plotter = plotter;
            _plotter.Children.Add(this);
        }

        public void Remove()
        {
            _plotter.Children.Remove(this);
        }
    }
}
