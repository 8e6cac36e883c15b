using System.Collections.Generic;
using System.ComponentModel;
using WPFTicker;

namespace Atsc3Xpert
{
    /// <summary>
    /// The window's DataContext: the receivers, the IP adapters, the record file name and the
    /// LDPC ticker's samples.
    /// </summary>
    public class DemodData : INotifyPropertyChanged
    {
        private int _currentPlpId;
        private List<string> _adaptorList = new List<string>();
        private List<IpAdaptor> _ipAdaptorList = new List<IpAdaptor>();
        private IpAdaptor _selectedIpAdaptor;
        private string _recordFilename = "";
        private ThreadSafeObservableCollection<GraphDataItem> _ldpcGraphdata;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Must be constructed on the UI thread, which the LDPC samples are added on.
        /// </summary>
        public DemodData()
        {
            _ldpcGraphdata = new ThreadSafeObservableCollection<GraphDataItem>();
        }

        public int CurrentPlpId
        {
            get { return _currentPlpId; }
            set { _currentPlpId = value; }
        }

        /// <summary>
        /// One entry per receiver, in the order of the device scan.
        /// </summary>
        public List<string> AdaptorList
        {
            get { return _adaptorList; }
        }

        public List<IpAdaptor> IpAdaptorList
        {
            get { return _ipAdaptorList; }
        }

        public IpAdaptor SelectedIpAdaptor
        {
            get { return _selectedIpAdaptor; }
            set
            {
                _selectedIpAdaptor = value;
                OnPropertyChanged("SelectedIpAdaptor");
            }
        }

        public string RecordFilename
        {
            get { return _recordFilename; }
            set
            {
                _recordFilename = value;
                OnPropertyChanged("RecordFilename");
            }
        }

        public ThreadSafeObservableCollection<GraphDataItem> LdpcGraphdata
        {
            get { return _ldpcGraphdata; }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
