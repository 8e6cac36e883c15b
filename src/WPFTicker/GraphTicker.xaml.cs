/*
 * Wraps the inner graph control and forwards its own DataValues dependency property to that
 * control, so callers can bind a collection here and have the inner graph draw it. Its DataContext
 * is the inner graph.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFTicker
{
    /// <summary>
    /// Interaction logic for GraphTicker.xaml
    /// </summary>
    public partial class GraphTicker : UserControl
    {
        public GraphTicker()
        {
            InitializeComponent();
            this.DataContext = graph;
        }



        #region Dependency Properties

        public ThreadSafeObservableCollection<GraphDataItem> DataValues
        {
            get { return (ThreadSafeObservableCollection<GraphDataItem>)GetValue(DataValuesProperty); }
            set { SetValue(DataValuesProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DataValues.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataValuesProperty =
            DependencyProperty.Register("DataValues", typeof(ThreadSafeObservableCollection<GraphDataItem>), typeof(GraphTicker), new FrameworkPropertyMetadata(null, OnDataValuesChanged));

        private static void OnDataValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphTicker gTicker = (GraphTicker)d;
            // A null assignment is not forwarded, so the inner graph keeps drawing, and stays
            // subscribed to, the previous collection.
            if (e.NewValue != null)
            {
                gTicker.graph.DataValues = (ThreadSafeObservableCollection<GraphDataItem>)e.NewValue;
            }
        }

        #endregion


    }
}
