/*
 * Draws a scrolling chart of two series from a collection of GraphDataItem: average values
 * (DataValue) and maximum values (DataValueMax), on a logarithmic vertical scale from 1 to 50.
 * When the control is loaded, GraphLoaded draws the fixed horizontal grid, eight vertical time
 * lines and six time labels on five-minute marks. After that, each change to the bound collection,
 * except a removal, runs ObtainPointsForValues. It rebuilds both point lists with the newest
 * sample at the right edge and slides the time lines and labels left by one sample step. The
 * labels roll forward once five minutes have passed. The fields below carry this scrolling state
 * from one redraw to the next, and GraphLoaded must run first because it fills _timeLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Specialized;

namespace WPFTicker
{
    /// <summary>
    /// Interaction logic for Graph.xaml
    /// </summary>
    public partial class Graph : UserControl
    {
        #region Private members

        /// <summary>
        /// Minutes between adjacent time labels; label times are rounded down to a multiple of
        /// this.
        /// </summary>
        private const int TIME_ITV = 5;
        /// <summary>
        /// Position of the newest sample within the current grid interval, counting from 1 up to
        /// the points per interval, then wrapping back to 1.
        /// </summary>
        private int _timePoint;
        /// <summary>
        /// Pixels by which every time label is moved left of its base Canvas position; reset to 0
        /// when the labels roll forward.
        /// </summary>
        private double _timeLabelOffset;
        /// <summary>
        /// Time shown by lblTimeSeries4, already rounded down to a TIME_ITV boundary.
        /// </summary>
        private DateTime _initalTime;
        /// <summary>
        /// Time of the last label roll-forward; once more than TIME_ITV minutes have passed since
        /// it, the labels roll again.
        /// </summary>
        private DateTime _lastLabelTimeUpdate;
        
        /// <summary>
        /// True until the first redraw, and set again when the collection holds exactly one sample,
        /// so that the time axis is re-anchored to the clock.
        /// </summary>
        private bool _isFirstSample = true;
        /// <summary>
        /// The eight vertical grid lines created in GraphLoaded; ObtainPointsForValues moves them
        /// rather than creating new ones.
        /// </summary>
        private List<Line> _timeLines=new List<Line>();


        #endregion
        
        #region Constructor and event handlers


        /// <summary>
        /// Sets DataContext to the control itself so the XAML bindings resolve against its own
        /// dependency properties. The grid is drawn in Loaded because ActualWidth and ActualHeight
        /// are still zero before layout has run.
        /// </summary>
        public Graph()
        {
            InitializeComponent();
            DataItemXYPointsMax = new PointCollection();
            DataItemXYPointsAvg = new PointCollection();
            
            this.DataContext = this;
            this.Loaded += new RoutedEventHandler(GraphLoaded);
        }

        private void GraphLoaded(object sender, RoutedEventArgs e)
        {

            //  draw the initial grid lines for log scale
            Line horizLine;
            // Grid values; each maps to y = H − H·ln(v)/ln(50). With H = 100, v = 1 gives 100 (the
            // bottom), v = 5 gives about 58.9, and v = 50 gives 0 (the top).
            double[] horizLinePos = new double[] { 1, 2, 5, 10, 20, 50 };

            //  draw the lines covering from 1 to 50
            for (int i = 0; i < 6; i++)
            {
                horizLine = new Line();
                horizLine.X1 = 0;
                horizLine.Y1 = this.container.ActualHeight - this.container.ActualHeight * (Math.Log(horizLinePos[i]) / Math.Log(50.0));
                horizLine.X2 = this.container.ActualWidth;
                horizLine.Y2 = this.container.ActualHeight - this.container.ActualHeight * (Math.Log(horizLinePos[i]) / Math.Log(50.0));

                if (i == 5)
                {
                    // The 50 line would fall at y = 0, exactly on the top edge; this moves it 2
                    // pixels down, inside the container.
                    horizLine.Y1 += 2;
                    horizLine.Y2 += 2;
                }

                horizLine.Stroke = System.Windows.Media.Brushes.LightGray;
                horizLine.StrokeThickness = 1;
                this.container.Children.Add(horizLine);
            }

            //  draw grid lines for historic time lines
            double timeItvWidth = this.container.ActualWidth / 8;
            double timeItvDist = 0;
            for (int i = 0; i < 8; i++)
            {
                horizLine = new Line();
                // Lines are placed from the right edge leftwards, one eighth of the width apart: x
                // = W, W − W/8, …, W − 7W/8.
                horizLine.X1 = this.container.ActualWidth - timeItvDist;
                horizLine.Y1 = 0;
                horizLine.X2 = this.container.ActualWidth - timeItvDist;
                horizLine.Y2 = this.container.ActualHeight;
                horizLine.Stroke = System.Windows.Media.Brushes.LightGray;
                horizLine.StrokeThickness = 1;

                this.container.Children.Add(horizLine);

                _timeLines.Add(horizLine);
                timeItvDist += timeItvWidth;
            }

            _initalTime = DateTime.Now;

            // start the approximate time series
            _initalTime = new DateTime(_initalTime.Year, _initalTime.Month, _initalTime.Day, _initalTime.Hour, (_initalTime.Minute / TIME_ITV) * TIME_ITV, 0);

            // With 10:37:22 as the current time, _initalTime becomes 10:35, so the labels read
            // 10:15, 10:20, 10:25, 10:30, 10:35 and 10:40.
            lblTimeSeries0.Content = _initalTime.AddMinutes(TIME_ITV * -4).ToShortTimeString();
            lblTimeSeries1.Content = _initalTime.AddMinutes(TIME_ITV * -3).ToShortTimeString();
            lblTimeSeries2.Content = _initalTime.AddMinutes(TIME_ITV * -2).ToShortTimeString();
            lblTimeSeries3.Content = _initalTime.AddMinutes(TIME_ITV * -1).ToShortTimeString();
            lblTimeSeries4.Content = _initalTime.ToShortTimeString();
            lblTimeSeries5.Content = _initalTime.AddMinutes(TIME_ITV).ToShortTimeString();

            overallContainer.Visibility = Visibility.Visible;
        }


        #endregion

        #region Utilities

        /// <summary>
        /// Rebuilds the average and maximum point lists from DataValues, then moves the time grid
        /// and labels to match the sample count and the clock. Does nothing beyond clearing the
        /// lists when DataValues is null.
        /// </summary>
        public void ObtainPointsForValues()
        {
            if (DataItemXYPointsMax != null)
            {
                DataItemXYPointsMax.Clear();
            }
            if (DataItemXYPointsAvg != null)
            {
                DataItemXYPointsAvg.Clear();
            }

            if (DataValues != null)
            {
                // One sample step is 1/120 of the width, so 120 samples fill the chart. With W =
                // 300 each step is 2.5 pixels.
                double horizIncr = this.container.ActualWidth / (10 * 12);
                double horizPos = this.container.ActualWidth;

                //  average
                for (int i = DataValues.Count - 1; i >= 0; i--)
                {
                    double vertPos = 0;
                    if (DataValues[i].DataValue >= 1)
                    {
                        vertPos = this.container.ActualHeight * (Math.Log(DataValues[i].DataValue) / Math.Log(50.0));
                    }
                    else
                    {
                        // Values below 1 would give a negative logarithm, so they go linearly
                        // below the baseline instead: 0 lands 9 pixels under the bottom, 0.5 lands
                        // 4.5 pixels under it.
                        vertPos = -9 * (1 - DataValues[i].DataValue);
                    }


                    double vertPos2 = this.container.ActualHeight - vertPos;
                    DataItemXYPointsAvg.Add(new Point(horizPos, vertPos2));
                    horizPos -= horizIncr;


                }

                // A collection holding a single sample is treated as a fresh start of the series.
                if (DataValues.Count == 1)
                {
                    _isFirstSample = true;
                }

                horizPos = this.container.ActualWidth;
                //  maximum
                for (int i = DataValues.Count - 1; i >= 0; i--)
                {
                    double vertPos = 0;
                    if (DataValues[i].DataValueMax >= 1)
                    {
                        vertPos = this.container.ActualHeight * (Math.Log(DataValues[i].DataValueMax) / Math.Log(50.0));
                    }
                    else
                    {
                        vertPos = -9 * (1 - DataValues[i].DataValueMax);
                    }


                    double vertPos2 = this.container.ActualHeight - vertPos;
                    DataItemXYPointsMax.Add(new Point(horizPos, vertPos2));
                    horizPos -= horizIncr;


                }

                double TimeItervalToShow = this.container.ActualWidth / 8;

                // Samples per grid interval: (W/8)/(W/120) = 15.
                int pointsPerTimetItverval = (int)(TimeItervalToShow / horizIncr);

                //  update time scale
                if (_isFirstSample)
                {
                    _initalTime = DateTime.Now;

                    _initalTime = new DateTime(_initalTime.Year, _initalTime.Month, _initalTime.Day, _initalTime.Hour, (_initalTime.Minute / TIME_ITV) * TIME_ITV, 0);

                    lblTimeSeries0.Content = _initalTime.AddMinutes(TIME_ITV * -4).ToShortTimeString();
                    lblTimeSeries1.Content = _initalTime.AddMinutes(TIME_ITV * -3).ToShortTimeString();
                    lblTimeSeries2.Content = _initalTime.AddMinutes(TIME_ITV * -2).ToShortTimeString();
                    lblTimeSeries3.Content = _initalTime.AddMinutes(TIME_ITV * -1).ToShortTimeString();
                    lblTimeSeries4.Content = _initalTime.ToShortTimeString();
                    lblTimeSeries5.Content = _initalTime.AddMinutes(TIME_ITV).ToShortTimeString();

                    _lastLabelTimeUpdate = _initalTime;
                }

                //  time label updates
                if (DateTime.Now - _lastLabelTimeUpdate > TimeSpan.FromMinutes(TIME_ITV))
                {
                    _initalTime = _initalTime.AddMinutes(TIME_ITV);
                    lblTimeSeries0.Content = lblTimeSeries1.Content;
                    lblTimeSeries1.Content = lblTimeSeries2.Content;
                    lblTimeSeries2.Content = lblTimeSeries3.Content;
                    lblTimeSeries3.Content = lblTimeSeries4.Content;
                    lblTimeSeries4.Content = _initalTime.ToShortTimeString();
                    lblTimeSeries5.Content = _initalTime.AddMinutes(TIME_ITV).ToShortTimeString();

                    _timeLabelOffset = 0;
                    _timePoint = 0;
                    _lastLabelTimeUpdate = _initalTime;

                }

                // On the first sample, the grid phase is set from how far the clock is into the
                // current five-minute block. At 10:37:22, seconds = 2·60 + 22 = 142, _timePoint =
                // 142·15/150 + 1 = 15 and _timeLabelOffset = 4·142·15/300 = 28, using integer
                // division.
                if (_isFirstSample)
                {
                    int seconds = DateTime.Now.Minute % TIME_ITV * 60 + DateTime.Now.Second;
                    _timePoint = (seconds % 150) * pointsPerTimetItverval / 150 + 1;
                    _timeLabelOffset = 4 * seconds * pointsPerTimetItverval / 300;
                    _isFirstSample = false;
                }
                else
                {
                    // After the first sample, each redraw advances one step: the point wraps from
                    // 15 back to 1, and the labels move one step further left.
                    _timePoint = (_timePoint + 1) > pointsPerTimetItverval ? 1 : _timePoint + 1;
                    _timeLabelOffset += horizIncr;
                }

                // Shifts all vertical lines left by the sample steps taken in the current
                // interval. At _timePoint = 15 with 2.5-pixel steps the shift is 37.5, one full
                // interval.
                double discreteTimeOffset = horizIncr * _timePoint;

                double timeItvWidth = this.container.ActualWidth / 8;
                double timeItvDist = 0;



                foreach (var line in _timeLines)
                {
                    line.X1 = this.container.ActualWidth - timeItvDist - discreteTimeOffset;
                    line.Y1 = 0;
                    line.X2 = this.container.ActualWidth - timeItvDist - discreteTimeOffset;
                    // The vertical lines run 5 pixels below the plotting area.
                    line.Y2 = this.container.ActualHeight + 5;
                    line.Stroke = System.Windows.Media.Brushes.LightGray;
                    line.StrokeThickness = 1;


                    timeItvDist += timeItvWidth;
                }


                // Labels sit at fixed base Canvas positions and all move left by the same
                // accumulated offset.
                Canvas.SetLeft(lblTimeSeries0, 2 - _timeLabelOffset);
                Canvas.SetLeft(lblTimeSeries1, 62 - _timeLabelOffset);
                Canvas.SetLeft(lblTimeSeries2, 120 - _timeLabelOffset);
                Canvas.SetLeft(lblTimeSeries3, 182 - _timeLabelOffset);
                Canvas.SetLeft(lblTimeSeries4, 242 - _timeLabelOffset);
                Canvas.SetLeft(lblTimeSeries5, 302 - _timeLabelOffset);



                // Assigns the rebuilt collections to both polylines.
                GraphLineMax.Points = DataItemXYPointsMax;
                GraphLineAvg.Points = DataItemXYPointsAvg;
            }

        }

        #endregion

        #region Dependency Properties

        public ThreadSafeObservableCollection<GraphDataItem> DataValues
        {
            get { return (ThreadSafeObservableCollection<GraphDataItem>)GetValue(DataValuesProperty); }
            set { SetValue(DataValuesProperty, value); }
        }

        private void DataValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each redraw moves the time axis by one sample, so a removal waits for the add of the
            // sample that replaces it.
            if (e.Action != NotifyCollectionChangedAction.Remove)
                ObtainPointsForValues();
        }

        // Using a DependencyProperty as the backing store for DataValues.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataValuesProperty =
            DependencyProperty.Register("DataValues", typeof(ThreadSafeObservableCollection<GraphDataItem>), typeof(Graph), new FrameworkPropertyMetadata(null, OnDataValuesChanged));

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so that
        /// only the current collection triggers redraws. A null on either side skips that side.
        /// Assigning a new collection does not redraw by itself; the first redraw comes with that
        /// collection's next change.
        /// </summary>
        private static void OnDataValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Graph graph = (Graph)d;
            if (e.NewValue != null && e.OldValue != null)
            {
                bool isNewValue = e.OldValue != e.NewValue;
                if (isNewValue)
                {
                    ((ThreadSafeObservableCollection<GraphDataItem>)e.OldValue).CollectionChanged -= graph.DataValues_CollectionChanged;
                    ((ThreadSafeObservableCollection<GraphDataItem>)e.NewValue).CollectionChanged += graph.DataValues_CollectionChanged;
                }
                else
                {
                    ((ThreadSafeObservableCollection<GraphDataItem>)e.NewValue).CollectionChanged += graph.DataValues_CollectionChanged;
                }
            }
            else
            {
                if (e.OldValue != null)
                    ((ThreadSafeObservableCollection<GraphDataItem>)e.OldValue).CollectionChanged -= graph.DataValues_CollectionChanged;
                if (e.NewValue != null)
                    ((ThreadSafeObservableCollection<GraphDataItem>)e.NewValue).CollectionChanged += graph.DataValues_CollectionChanged;
            }
            
        }


        public PointCollection DataItemXYPointsMax
        {
            get { return (PointCollection)GetValue(DataItemXYPointsMaxProperty); }
            set { SetValue(DataItemXYPointsMaxProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DataItemXYPointsMax.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataItemXYPointsMaxProperty =
            DependencyProperty.Register("DataItemXYPointsMax", typeof(PointCollection), typeof(Graph), new FrameworkPropertyMetadata(null));

        public PointCollection DataItemXYPointsAvg
        {
            get { return (PointCollection)GetValue(DataItemXYPointsAvgProperty); }
            set { SetValue(DataItemXYPointsAvgProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DataItemXYPointsAvg.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataItemXYPointsAvgProperty =
            DependencyProperty.Register("DataItemXYPointsAvg", typeof(PointCollection), typeof(Graph), new FrameworkPropertyMetadata(null));

        
        

        #endregion
    }
}
