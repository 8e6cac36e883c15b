using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;
using DTAPI;
using DVBDECWRAPPER;

namespace Atsc3Xpert
{
    /// <summary>
    /// Drives the receiver for the window: opens and tunes the demodulator, keeps the output
    /// settings, records, and forwards IP packets.
    /// </summary>
    public class DemodHandler
    {
        private Dispatcher _dispatcher;
        private Atsc3XpertWindow _window;
        private DemodData _demodData;
        private PlpListViewModel _plpList;
        private SubframeListViewModel _subframeList;

        public PcapFileRecorder _streamRecorder;
        public FileSaveDialog _fileSaveDialog;
        public string _recordFilename;
        public bool _ethernetLinkType;

        private DtDeviceDesc[] _devices;
        private DtDevice _device;
        private DtInpChannel _channel;
        private bool _isOpen;

        private OutFormatType _outFormat;
        private bool _selectAllPlps;
        private bool _txIdEnabled;
        private int _txId;
        private bool _koreanMode;
        private bool _sxForwarding;

        private RawIp _rawIp;
        private bool _ipForwarding;
        private IPAddress _bindIp;

        private Atsc3PrbsChecker _prbsChecker;

        public DemodHandler(Dispatcher dispatcher, Atsc3XpertWindow window)
        {
            _dispatcher = dispatcher;
            _window = window;
            _demodData = new DemodData();
            _plpList = new PlpListViewModel(dispatcher);
            _subframeList = new SubframeListViewModel(dispatcher);
            _streamRecorder = new PcapFileRecorder();
            _fileSaveDialog = new FileSaveDialog();
            _recordFilename = "";
            _rawIp = new RawIp();
            _prbsChecker = new Atsc3PrbsChecker();

            // The window takes an empty receiver list as no valid licence.
            Dtapi.DeviceScan(out _devices);
            foreach (DtDeviceDesc device in _devices)
            {
                _demodData.AdaptorList.Add(string.Format("{0} ({1})", device.TypeName, device.Serial));
            }

            DtHwFuncDesc[] ports;
            Dtapi.IpPortScan(out ports);
            foreach (DtHwFuncDesc port in ports)
            {
                _demodData.IpAdaptorList.Add(new IpAdaptor(port.Serial, port.Port, new IPAddress(port.IpAddr), port.IsNic));
            }
        }

        public DemodData DemodData
        {
            get { return _demodData; }
        }

        public PlpListViewModel PlpList
        {
            get { return _plpList; }
        }

        public SubframeListViewModel SubframeList
        {
            get { return _subframeList; }
        }

        public bool KoreanMode
        {
            get { return _koreanMode; }
            set { _koreanMode = value; }
        }

        /// <summary>
        /// While set, ALP goes to the StreamXpert analyzer.
        /// </summary>
        public bool SxForwarding
        {
            get { return _sxForwarding; }
            set { _sxForwarding = value; }
        }

        public OutFormatType OutFormat
        {
            get { return _outFormat; }
            set
            {
                _outFormat = value;
                if (_isOpen)
                    _channel.SetOutputFormat((int)_outFormat);
            }
        }

        public bool SelectAllPlps
        {
            get { return _selectAllPlps; }
            set
            {
                _selectAllPlps = value;
                if (_isOpen)
                    _channel.SetPlpSelection(_selectAllPlps, _demodData.CurrentPlpId);
            }
        }

        /// <summary>
        /// Forwards IP packets through a raw socket. Raw sockets need administrator or root rights;
        /// without them forwarding stays off.
        /// </summary>
        public bool IpForwarding
        {
            get { return _ipForwarding; }
            set
            {
                _rawIp.Close();
                _ipForwarding = false;
                if (value)
                {
                    try
                    {
                        _rawIp.Open();
                        if (_bindIp != null)
                            _rawIp.SetSourceAddr(_bindIp.GetAddressBytes());
                        _ipForwarding = true;
                    }
                    catch (SocketException ex)
                    {
                        Console.WriteLine("IP forwarding not possible: {0}", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The local address of the output adapter that forwarded packets leave from.
        /// </summary>
        public IPAddress BindIp
        {
            get { return _bindIp; }
            set
            {
                _bindIp = value;
                // A socket binds once, so forwarding reopens it on the new address.
                if (_ipForwarding)
                    IpForwarding = true;
            }
        }

        public void Open(long frequency, int device, int bandwidth, bool koreanMode, int maxLdpc)
        {
            if (_isOpen || device < 0 || device >= _devices.Length)
                return;

            _device = new DtDevice();
            if (_device.AttachToSerial(_devices[device].Serial) != DtapiResult.Ok)
                return;
            _channel = new DtInpChannel();
            if (_channel.AttachToPort(_device, 1) != DtapiResult.Ok)
            {
                _device.Detach();
                return;
            }

            // 0 for the bandwidth or the LDPC iterations keeps the device's default.
            _channel.SetDemodControl(bandwidth, koreanMode, maxLdpc);
            _channel.SetOutputFormat((int)_outFormat);
            _channel.SetPlpSelection(_selectAllPlps, _demodData.CurrentPlpId);
            _channel.SetTxIdMode(_txIdEnabled, _txId);
            _channel.Tune(frequency);
            _isOpen = true;
        }

        public void Close()
        {
            if (!_isOpen)
                return;
            _isOpen = false;
            _channel.Detach();
            _device.Detach();
        }

        public void SetFrequency(long frequency)
        {
            if (_isOpen)
                _channel.Tune(frequency);
        }

        public void ChangeSelectedPlp(int plp)
        {
            _demodData.CurrentPlpId = plp;
            if (_isOpen)
                _channel.SetPlpSelection(_selectAllPlps, plp);
        }

        public void ImpulseResponsenMode(bool enable, int txId)
        {
            _txIdEnabled = enable;
            _txId = txId;
            if (_isOpen)
                _channel.SetTxIdMode(enable, txId);
        }

        public void ResetCounters()
        {
            _demodData.LdpcGraphdata.Clear();
            _prbsChecker.Clear();
        }

        public void PrbsCheckReset()
        {
            _prbsChecker.Clear();
        }

        /// <summary>
        /// Shows the record file's name and, while recording, its size and duration.
        /// </summary>
        public void UpdateFileRecorderStatus()
        {
            string name = Path.GetFileName(_recordFilename);
            if (_streamRecorder.IsBusy)
            {
                TimeSpan duration = _streamRecorder.Duration;
                name = string.Format("{0} ({1} bytes, {2:00}:{3:00}:{4:00})", name, _streamRecorder.NumWritten,
                    (int)duration.TotalHours, duration.Minutes, duration.Seconds);
            }
            _demodData.RecordFilename = name;
        }
    }
}
