/*
 * Holds one chart sample: an average value, a maximum value, the time it was sampled and its
 * sequence number. Graph reads only DataValue and DataValueMax, both of which it plots on its
 * logarithmic scale.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace WPFTicker
{
    /// <summary>
    /// Summary description for GraphDataItem.
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public class GraphDataItem
    {
        private double _dataValue;
        public double DataValue
        {
            get { return _dataValue; }
            set { _dataValue = value; }
        }

        private double _dataValueMax;
        public double DataValueMax
        {
            get { return _dataValueMax; }
            set { _dataValueMax = value; }
        }



        private DateTime _timeSampled;
        /// <summary>
        /// Time in which this data item was sampled
        /// </summary>
        public DateTime TimeSampled
        {
            get { return _timeSampled; }
            set { _timeSampled = value; }
        }

        private long _sampleSequenceNumber;
        /// <summary>
        /// The sequence number of this data/time sample
        /// </summary>
        public long SampleSequenceNumber
        {
            get { return _sampleSequenceNumber; }
            set { _sampleSequenceNumber = value; }
        }

      

        /// <summary>
        /// Also used by the DebuggerDisplay attribute; DataValueMax is not included in the text.
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "Value : {0} - Time Sampled : {1}, SampleSequence : {2}", DataValue, TimeSampled, SampleSequenceNumber);
        }
    }
}
