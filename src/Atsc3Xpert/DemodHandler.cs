using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DTAPI;
using DVBDECWRAPPER;
using WPFTicker;

namespace Atsc3Xpert
{
    /// <summary>
    /// Drives the receiver for the window: opens and tunes the demodulator, keeps the output
    /// settings, records, and forwards IP packets. While open, a receive thread takes the packets
    /// and a status timer fills the charts, the PLP and subframe lists and the LDPC ticker.
    /// </summary>
    public class DemodHandler
    {
        /// <summary>
        /// Where the StreamXpert analyzer listens for ALP, as its config is written.
        /// </summary>
        public static readonly IPEndPoint SxEndpoint = new IPEndPoint(IPAddress.Loopback, 1234);

        /// <summary>
        /// The ticker spreads 120 samples over its width.
        /// </summary>
        private const int LdpcGraphSamples = 120;
        /// <summary>
        /// One ticker sample per 10 status readings, taken once a second.
        /// </summary>
        private const int LdpcReadingsPerSample = 10;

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

        private Thread _receiveThread;
        private volatile bool _receiveStop;
        private UdpClient _sxClient;

        private DispatcherTimer _statusTimer;
        private int _ldpcReadings;
        private int _ldpcSum;
        private int _ldpcMax;
        private long _ldpcSequenceNumber;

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
            _sxClient = new UdpClient();

            _statusTimer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
            _statusTimer.Interval = TimeSpan.FromSeconds(1);
            _statusTimer.Tick += new EventHandler(StatusTimerTick);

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

            _receiveStop = false;
            _receiveThread = new Thread(ReceiveLoop);
            _receiveThread.IsBackground = true;
            _receiveThread.Start();
            _statusTimer.Start();
        }

        public void Close()
        {
            if (!_isOpen)
                return;
            _isOpen = false;
            _statusTimer.Stop();
            // A read waits at most 100 ms, so the thread soon sees the stop. The unhandled
            // exception handler may close from the receive thread itself, which must not join.
            _receiveStop = true;
            if (_receiveThread != Thread.CurrentThread)
                _receiveThread.Join();
            _channel.Detach();
            _device.Detach();

            // A reopened demodulator lists only what it reports.
            _plpList.ClearAll();
            _plpList.ClearPlpSelectionIds();
            _subframeList.ClearAll();
            _subframeList.ClearSubframeSelectionIds();
        }

        /// <summary>
        /// Takes the demodulator's packets one at a time to the recorder, the IP forwarding and
        /// the analyzer. It never waits on the dispatcher, so Close can join it from the UI thread.
        /// </summary>
        private void ReceiveLoop()
        {
            byte[] buf = new byte[65536];
            int numBytes;
            while (!_receiveStop)
            {
                if (_channel.Read(buf, out numBytes) != DtapiResult.Ok)
                    break;
                if (numBytes == 0)
                    continue;

                if (_streamRecorder.IsBusy)
                    _streamRecorder.Write(buf, numBytes, _outFormat == OutFormatType.ALP);
                // ROUTE/MMT output is IP packets.
                if (_ipForwarding && _outFormat == OutFormatType.ROUTE_MMT)
                    _rawIp.Send(buf, numBytes);
                if (_sxForwarding && _outFormat == OutFormatType.ALP)
                    _sxClient.Send(buf, numBytes, SxEndpoint);
            }
        }

        private void StatusTimerTick(Object sender, EventArgs e)
        {
            if (_streamRecorder.IsBusy)
                UpdateFileRecorderStatus();

            DtAtsc3Status status;
            if (_channel.GetStatus(out status) != DtapiResult.Ok)
                return;

            _window._qamChart.DataUpdate(ToPoints(status.Constellation));
            _window._irChart.DataUpdate(ToPoints(status.ImpulseResponse));
            _window._merTransferChart.DataUpdate(ToPoints(status.TransferFunction));

            foreach (DtPlpInfo plp in status.Plps)
            {
                PlpInfoViewModel plpInfo = new PlpInfoViewModel();
                plpInfo.Id = plp.PlpId;
                plpInfo.FecType = plp.FecType;
                plpInfo.CodeRate = plp.CodeRate;
                _plpList.AddPlp(plpInfo);
                _plpList.AddPlpSelectionId(plp.PlpId);
            }
            for (int idx = 0; idx < status.NumSubframes; idx++)
            {
                SubframeInfoViewModel subframe = new SubframeInfoViewModel();
                subframe.Idx = idx;
                _subframeList.AddSubframe(subframe);
                _subframeList.AddSubframeSelectionId(idx);
            }

            _ldpcReadings++;
            _ldpcSum += status.LdpcIterations;
            _ldpcMax = Math.Max(_ldpcMax, status.LdpcIterations);
            if (_ldpcReadings == LdpcReadingsPerSample)
            {
                GraphDataItem item = new GraphDataItem();
                item.DataValue = (double)_ldpcSum / _ldpcReadings;
                item.DataValueMax = _ldpcMax;
                item.TimeSampled = DateTime.Now;
                item.SampleSequenceNumber = _ldpcSequenceNumber++;
                if (_demodData.LdpcGraphdata.Count == LdpcGraphSamples)
                    _demodData.LdpcGraphdata.RemoveAt(0);
                _demodData.LdpcGraphdata.Add(item);
                RestartLdpcAccumulation();
            }
        }

        private static List<Point> ToPoints(DtPoint[] points)
        {
            List<Point> list = new List<Point>(points.Length);
            foreach (DtPoint point in points)
            {
                list.Add(new Point(point.X, point.Y));
            }
            return list;
        }

        private void RestartLdpcAccumulation()
        {
            _ldpcReadings = 0;
            _ldpcSum = 0;
            _ldpcMax = 0;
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
            RestartLdpcAccumulation();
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
