/*
 * The main WPF window, which links the UI controls to a DemodHandler that runs the demodulator,
 * and stores the user's choices in application settings. The constructor refuses to start a second
 * instance and can redirect console output to a log file. It then loads the saved settings into
 * the handler, binds lists and charts to the handler's data, wires the event handlers, and opens
 * the demodulator on adaptor index 0. Changing the adaptor, bandwidth or Korean mode closes and
 * reopens the demodulator, while a frequency change is passed on without reopening. Settings are
 * saved when the window closes and on any unhandled exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Threading;
using DTAPI;

using System.Net;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using System.Configuration;
using System.Globalization; 
using System.Reflection;

using Microsoft.Win32;
using Atsc3Xpert.Properties;

namespace Atsc3Xpert
{
  public partial class Atsc3XpertWindow : Window
  {
    /// <summary>
    /// Owns the demodulator and its data. Almost every control handler below forwards its change to
    /// this object.
    /// </summary>
    private DemodHandler _dec;
    /// <summary>
    /// Index into the _adaptor list. It starts at 0, so the constructor opens the first adaptor,
    /// and only AdaptorSelectionChanged changes it.
    /// </summary>
    private int _selectedDevice;
    /// <summary>
    /// Always false as written. When true, console output goes to Atsc3XpertLog.txt, and _writer
    /// and _strm must be closed in the Closed and unhandled-exception handlers.
    /// </summary>
    private bool _isLogEnabled = false;

    /// <summary>
    /// While the recorder is busy, this timer alternates the record LED image every 500 ms.
    /// </summary>
    private DispatcherTimer _recordLedTimer;

    /// <summary>
    /// Stays null until StartStreamXpert launches the process. It is tested together with HasExited
    /// so that a new process is started only when none is running.
    /// </summary>
    private Process _streamXpertProcess = null;

    private FileStream _strm;
    private StreamWriter _writer;

    /// <summary>
    /// Guard flags, each set only while its handler writes the handler's accepted value back to the
    /// control. The event this raises then returns at once instead of re-entering.
    /// </summary>
    private bool _preventOutFormatChangedRecursion = false;
    private bool _preventKoreanModeOptionRecursion = false;
    private bool _preventIpForwardingOptionRecursion = false;
    private bool _preventSelectAllPlpsOptionRecursion = false;

    public Atsc3XpertWindow()
    {
      // Only ConfigurationErrorsException is caught here; it comes from reading a corrupt user
      // settings file through Settings.Default.
      try
      {
        // Prevent another instance
        if (IsApplicationAlreadyRunning)
        {
          MessageBox.Show("Atsc3Xpert could not start, Atsc3Xpert has detected that another Atsc3Xpert instance is running. ", "Atsc3Xpert already running", MessageBoxButton.OK, MessageBoxImage.Warning);
          System.Windows.Application.Current.Shutdown();
          return;
        }

        // FileMode.OpenOrCreate does not truncate, so a shorter run leaves the tail of an older
        // log after the new text.
        if (_isLogEnabled)
        {
          try
          {
            _strm = new FileStream("Atsc3XpertLog.txt", FileMode.OpenOrCreate, FileAccess.Write);
            _writer = new StreamWriter(_strm);
          }
          catch (Exception)
          {
            Console.WriteLine("Cannot open Atsc3XpertLog.txt for writing");
            // Returning here skips InitializeComponent, so the window has no content and the
            // demodulator is never opened.
            return;
          }
          // From here on, every Console.WriteLine in the process goes to the log file instead of
          // the console.
          Console.SetOut(_writer);
          Console.WriteLine("Console.WriteLine() will be written to a file");
        }

        // WPF formats bound values with en-US by default; this makes bindings use the user's
        // current culture instead.
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);

        InitializeComponent();

        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

        _dec = new DemodHandler(Dispatcher, this);
        _dec.DemodData.CurrentPlpId = 0;
        // The setting holds hertz and the control shows MHz, so a stored 575000000 displays as
        // 575.
        _freqMHz.Value = Atsc3Xpert.Properties.Settings.Default.Frequency / 1000000;

        _dec.IpForwarding = Atsc3Xpert.Properties.Settings.Default.IPForwarding;

        _dec.OutFormat = Atsc3Xpert.Properties.Settings.Default.OutputFormat;
        _dec.KoreanMode = Atsc3Xpert.Properties.Settings.Default.KoreanMode;
        _dec.SelectAllPlps = Atsc3Xpert.Properties.Settings.Default.SelectAllPlps;
        _dec.BindIp = IPAddress.Parse(Atsc3Xpert.Properties.Settings.Default.BindIp);

        object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
        _versionAndCopyText.Text = string.Format("Version {0}.{1}.{2} Build {3} \n{4}\nAll rights reserved",
          Assembly.GetExecutingAssembly().GetName().Version.Major.ToString(CultureInfo.InvariantCulture),
          Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString(CultureInfo.InvariantCulture),
          Assembly.GetExecutingAssembly().GetName().Version.Build.ToString(CultureInfo.InvariantCulture),
          Assembly.GetExecutingAssembly().GetName().Version.Revision.ToString(CultureInfo.InvariantCulture),
          ((AssemblyCopyrightAttribute)attributes[0]).Copyright);

        // _freqMHz.Value was set before this subscription, so that initial value does not reach
        // FreqValueChanged.
        _freqMHz.ValueChanged += new EventHandler(FreqValueChanged);
        _txIdImpResp.ValueChanged += new EventHandler(TxIdImpRespValueChanged);
        Closing += new CancelEventHandler(WindowClosing);
        Closed += new EventHandler(Atsc3XpertWindowClosed);
        _resetButton.Click += new RoutedEventHandler(ResetButtonClick);
        _clearButton.Click += new RoutedEventHandler(ClearButtonClick);
        _adaptor.SelectionChanged += new SelectionChangedEventHandler(AdaptorSelectionChanged);
        _koreanMode.Click += new RoutedEventHandler(KoreanModeOptionClick);
        _outFormat.SelectionChanged += new SelectionChangedEventHandler(OutFormatSelectionChanged);
        _outIpAdaptor.SelectionChanged += new SelectionChangedEventHandler(OutIpAdapterSelectionChanged);
        _ipForwarding.Click += new RoutedEventHandler(IpForwardingOptionClick);
        _selectAllPlps.Click += new RoutedEventHandler(SelectAllPlpsOptionClick);
        _plpSelection.SelectionChanged += new SelectionChangedEventHandler(PlpSelectionChanged);
        _txIdImpRespOption.Click += new RoutedEventHandler(TxIdImpRespOptionClick);
        _bandwidth.SelectionChanged += new SelectionChangedEventHandler(BandwidthSelectionChanged);
        btRecord.Click += new RoutedEventHandler(OnRecordClick);
        btSave.Click += new RoutedEventHandler(OnSaveFileClick);

        _recordLedTimer = new DispatcherTimer();
        _recordLedTimer.Tick += new EventHandler(OnRecordLedTimer_Tick);
        _recordLedTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);

        // Setting IsChecked from code does not raise Click, so the option handlers do not run for
        // these initial values.
        _ipForwarding.IsChecked = _dec.IpForwarding;
        _selectAllPlps.IsChecked = _dec.SelectAllPlps;

        // The order must match the numeric values of OutFormatType, because SelectedIndex and the
        // enum are cast into each other.
        string[] OutFormat = { "ALP", "ROUTE/MMT", "IP-Payload", "MPEG-TS" };
        _outFormat.ItemsSource = OutFormat;
        // This raises SelectionChanged, so OutFormatSelectionChanged runs once and writes the same
        // format back to the handler and the settings.
        _outFormat.SelectedIndex = (int)_dec.OutFormat;

        DataContext = _dec.DemodData;

        // The spaces only pad the display. BandwidthSelectionChanged parses these strings with
        // Int32.Parse, which accepts leading white space.
        string[] bw = { "      6", "      7", "      8" };
        _bandwidth.ItemsSource = bw;

        _adaptor.ItemsSource = _dec.DemodData.AdaptorList;
        _koreanMode.IsChecked = _dec.KoreanMode;
        _plpView._plpView.ItemsSource = _dec.PlpList;
        _subframeView._subframeView.ItemsSource = _dec.SubframeList;
        _subframeSelection.ItemsSource = _dec.SubframeList.SubframeSelectionList;
        _plpSelection.ItemsSource = _dec.PlpList.PlpSelectionList;

        _irChart.InitIr();
        _merTransferChart.InitTransfer();
        _qamChart.InitQam();
        _graphTicker.DataValues = _dec.DemodData.LdpcGraphdata;

        // A saved bandwidth other than 6, 7 or 8 leaves no selection. Setting SelectedIndex here
        // raises BandwidthSelectionChanged, but the control is not loaded yet, so that handler
        // does not reopen the demodulator.
        if (Atsc3Xpert.Properties.Settings.Default.Bandwidth == 6)
        {
          _bandwidth.SelectedIndex = 0;
        }
        else if (Atsc3Xpert.Properties.Settings.Default.Bandwidth == 7)
        {
          _bandwidth.SelectedIndex = 1;
        }
        else if (Atsc3Xpert.Properties.Settings.Default.Bandwidth == 8)
        {
          _bandwidth.SelectedIndex = 2;
        }

        // An empty adaptor list ends start-up with a license message before the demodulator is
        // opened.
        if (_adaptor.Items.Count == 0)
        {
          // Application has not been shutdown
          // Shutdown before initial window is shown
          MessageBox.Show("No valid Atsc3Xpert license detected", null);
          System.Windows.Application.Current.Shutdown();
          return;
        }

        // Start the demodulator
        _dec.Open((long)(_freqMHz.Value * 1000000),
          _selectedDevice,
          Atsc3Xpert.Properties.Settings.Default.Bandwidth,
          Atsc3Xpert.Properties.Settings.Default.KoreanMode,
          Atsc3Xpert.Properties.Settings.Default.MaxLdpc);
      }
      catch (ConfigurationErrorsException ex)
      {
        // The user settings file is corrupt: delete it and restart
        string settingsFilename = ((ConfigurationErrorsException)ex.InnerException).Filename;
        MessageBox.Show("Atsc3Xpert has detected that your user settings file has become corrupted. This may be due to a crash or improper exiting of the program. Atsc3Xpert must reset your user settings and restart in order to continue.", "Corrupt user settings detected", MessageBoxButton.OK, MessageBoxImage.Error);
        // The corrupt file named by the inner exception is deleted, and then a new process is
        // started from the same executable before this one shuts down.
        File.Delete(settingsFilename);
        Process.Start(System.Windows.Application.ResourceAssembly.Location);
        System.Windows.Application.Current.Shutdown();
      }
    }

    private static bool IsApplicationAlreadyRunning
    {
        get
        {
            // The count includes this process, so a value above 1 means at least one other process
            // has the same name, whatever its path.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                // instance detected
                return true;
            }
            else
            {
                // not running
                return false;
            }
        }
    }

    /// <summary>
    /// Runs after WindowClosing, so the demodulator is already closed when the log file is closed
    /// here.
    /// </summary>
    private void Atsc3XpertWindowClosed(Object sender, EventArgs e)
    {
      if (_isLogEnabled)
      {
        // wait for console output to complete to this point before closing the file
        Thread.Sleep(2000);
        _writer.Close();
        _strm.Close();
      }
    }

    /// <summary>
    /// The handler may adjust the requested format. The effective value is written back to the
    /// combo box with the guard set, and the effective value, not the requested one, is saved.
    /// </summary>
    private void OutFormatSelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
      if (_preventOutFormatChangedRecursion)
        return;

      _dec.OutFormat = (OutFormatType) _outFormat.SelectedIndex;

      _preventOutFormatChangedRecursion = true;
      if (_outFormat.SelectedIndex != (int) _dec.OutFormat)
        _outFormat.SelectedIndex = (int) _dec.OutFormat;
      _preventOutFormatChangedRecursion = false;
      Atsc3Xpert.Properties.Settings.Default.OutputFormat = _dec.OutFormat;
    }

    /// <summary>
    /// The saved address is the string that the constructor parses back with IPAddress.Parse on the
    /// next start.
    /// </summary>
    private void OutIpAdapterSelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
      _dec.BindIp = _dec.DemodData.SelectedIpAdaptor.IpAddress;
      Atsc3Xpert.Properties.Settings.Default.BindIp = _dec.BindIp.ToString();
    }

    /// <summary>
    /// Only chooses a file for a later recording and does not start one, and it does nothing while
    /// a recording runs. A type index of 2 from the dialog selects the Ethernet link type, and any
    /// other choice means IP-Raw. An empty name keeps the previous choice.
    /// </summary>
    private void OnSaveFileClick(Object sender, RoutedEventArgs e)
    {
      if (_dec._streamRecorder.IsBusy)
        return;

      string SelectedFileName = "";
      bool EthernetLinkType = false;

      if (_dec.OutFormat == OutFormatType.MPEG_TS)
        SelectedFileName = _dec._fileSaveDialog.Browse("Transport Stream Files(*.ts)|*.ts|All Types (*.*)|*.*", false);
      else
      {
        SelectedFileName = _dec._fileSaveDialog.Browse("Caputure File with Linktype IP-Raw(*.pcap)|*.pcap|Caputure File with Linktype Ethernet(*.pcap)|*.pcap|All Types (*.*)|*.*", false);
        // Ethernet
        EthernetLinkType = (_dec._fileSaveDialog.GetTypeIndex() == 2);
      }

      if (!SelectedFileName.Equals(""))
      {
        _dec._recordFilename = SelectedFileName;
        _dec._ethernetLinkType = EthernetLinkType;
        _dec.DemodData.RecordFilename = Path.GetFileName(SelectedFileName);
      }
    }

    /// <summary>
    /// Toggles recording. A busy recorder is closed. Otherwise the remembered file is used, and the
    /// dialog appears only if none has been chosen yet.
    /// </summary>
    private void OnRecordClick(Object sender, RoutedEventArgs e)
    {
      if (_dec._streamRecorder.IsBusy)
      {
        _dec._streamRecorder.Close();
      }
      else
      {
        string SelectedFileName = _dec._recordFilename;
        bool EthernetLinkType = _dec._ethernetLinkType;

        if (SelectedFileName.Equals(""))
        {
          if (_dec.OutFormat == OutFormatType.MPEG_TS)
            SelectedFileName = _dec._fileSaveDialog.Browse("Transport Stream Files(*.ts)|*.ts|All Types (*.*)|*.*", false);
          else
          {
            SelectedFileName = _dec._fileSaveDialog.Browse("Caputure File with Linktype IP-Raw(*.pcap)|*.pcap|Caputure File with Linktype Ethernet(*.pcap)|*.pcap|All Types (*.*)|*.*", false);
            // Ethernet
            EthernetLinkType = (_dec._fileSaveDialog.GetTypeIndex() == 2);
          }
        }

        if (!SelectedFileName.Equals(""))
        {
          // ROUTE_MMT_ETHERNET is the default, so the IP-Payload format, which no branch matches,
          // records as ROUTE/MMT over Ethernet. For example, ALP with the IP-Raw choice gives
          // ALP_IPRAW, and MPEG-TS ignores the link type.
          RecordFormatType type = RecordFormatType.ROUTE_MMT_ETHERNET;
          if (_dec.OutFormat == OutFormatType.ALP && EthernetLinkType)
            type = RecordFormatType.ALP_ETHERNET;
          else if (_dec.OutFormat == OutFormatType.ALP && (!EthernetLinkType))
            type = RecordFormatType.ALP_IPRAW;
          else if (_dec.OutFormat == OutFormatType.ROUTE_MMT && EthernetLinkType)
            type = RecordFormatType.ROUTE_MMT_ETHERNET;
          else if (_dec.OutFormat == OutFormatType.ROUTE_MMT && (!EthernetLinkType))
            type = RecordFormatType.ROUTE_MMT_IPRAW;
          else if (_dec.OutFormat == OutFormatType.MPEG_TS)
            type = RecordFormatType.MPEG_TS;
          _dec._recordFilename = SelectedFileName;
          _dec._ethernetLinkType = EthernetLinkType;
          _dec.DemodData.RecordFilename = Path.GetFileName(SelectedFileName);

          try
          {
            // On failure, the message box reports the error and IsBusy stays false, so the code
            // below returns the button to its start state.
            _dec._streamRecorder.Open(SelectedFileName, type);
          }
          catch (Exception ex)
          {
            MessageBox.Show(string.Format("The recording could not be started:\n\n{0}", ex.Message), "Recording failed", MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }
      }

      // The button and LED follow the recorder's actual IsBusy state rather than the branch taken
      // above.
      _dec.UpdateFileRecorderStatus();
      if (_dec._streamRecorder.IsBusy)
      {
        btRecord.Content = FindResource("RecStop");
        btRecStatus.Content = FindResource("RecLedOn");
        _recordLedTimer.Start();
      }
      else
      {
        btRecord.Content = FindResource("RecStart");
        btRecStatus.Content = FindResource("RecLedNone");
        _recordLedTimer.Stop();
      }
    }

    /// <summary>
    /// Stops showing the LED as soon as the recorder is no longer busy. Otherwise it swaps between
    /// the On and Off images by comparing the current content with the RecLedOn resource object.
    /// </summary>
    private void OnRecordLedTimer_Tick(Object sender, EventArgs e)
    {
      if (!_dec._streamRecorder.IsBusy)
      {
        btRecStatus.Content = FindResource("RecLedNone");
        return;
      }
      if (btRecStatus.Content == FindResource("RecLedOn"))
        btRecStatus.Content = FindResource("RecLedOff");
      else
        btRecStatus.Content = FindResource("RecLedOn");
    }

    /// <summary>
    /// The IsLoaded test ignores selection events raised while the window is being built, and
    /// SelectedIndex is -1 when the list has no selection. Each item is an int PLP id.
    /// </summary>
    private void PlpSelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
      if (_plpSelection.IsLoaded && _plpSelection.SelectedIndex != -1)
      {
        System.Console.WriteLine("plp selection changed {0}", (int)_plpSelection.Items[_plpSelection.SelectedIndex]);
        int plp = (int)_plpSelection.Items[_plpSelection.SelectedIndex];
        _dec.ChangeSelectedPlp(plp);
      }
    }

    /// <summary>
    /// Changing the device requires a full close and reopen, using the current frequency and the
    /// saved bandwidth, Korean mode and MaxLdpc.
    /// </summary>
    private void AdaptorSelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
      if (_adaptor.IsLoaded && _adaptor.SelectedIndex != -1)
      {
        System.Console.WriteLine("adaptor selection changed");
        _selectedDevice = _adaptor.SelectedIndex;

        _dec.Close();
        _dec.Open((long)(_freqMHz.Value * 1000000),
          _selectedDevice,
          Atsc3Xpert.Properties.Settings.Default.Bandwidth,
          Atsc3Xpert.Properties.Settings.Default.KoreanMode,
          Atsc3Xpert.Properties.Settings.Default.MaxLdpc);
      }
    }

    /// <summary>
    /// The selected text is stored as a number, so "      7" is saved as 7, and the demodulator is
    /// then reopened with that bandwidth.
    /// </summary>
    private void BandwidthSelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
      if (_bandwidth.IsLoaded && _bandwidth.SelectedIndex != -1)
      {
        System.Console.WriteLine("bandwidth selection changed");
        Atsc3Xpert.Properties.Settings.Default.Bandwidth = Int32.Parse((string)_bandwidth.SelectedValue, CultureInfo.InvariantCulture);

        _dec.Close();
        _dec.Open((long)(_freqMHz.Value * 1000000),
          _selectedDevice,
          Atsc3Xpert.Properties.Settings.Default.Bandwidth,
          Atsc3Xpert.Properties.Settings.Default.KoreanMode,
          Atsc3Xpert.Properties.Settings.Default.MaxLdpc);
      }
    }

    /// <summary>
    /// Same write-back pattern as OutFormatSelectionChanged. Because Korean mode is an Open
    /// parameter, the demodulator is also reopened.
    /// </summary>
    private void KoreanModeOptionClick(Object sender, RoutedEventArgs e)
    {
      if (_preventKoreanModeOptionRecursion)
        return;

      _dec.KoreanMode = _koreanMode.IsChecked.Value;

      _preventKoreanModeOptionRecursion = true;
      if (_dec.KoreanMode != _koreanMode.IsChecked.Value)
        _koreanMode.IsChecked = _dec.KoreanMode;
      _preventKoreanModeOptionRecursion = false;
      Atsc3Xpert.Properties.Settings.Default.KoreanMode = _dec.KoreanMode;

      _dec.Close();
      _dec.Open((long)(_freqMHz.Value * 1000000),
        _selectedDevice,
        Atsc3Xpert.Properties.Settings.Default.Bandwidth,
        Atsc3Xpert.Properties.Settings.Default.KoreanMode,
        Atsc3Xpert.Properties.Settings.Default.MaxLdpc);
    }

    /// <summary>
    /// Reopens with 0 for both bandwidth and MaxLdpc instead of the saved values, which stay
    /// unchanged for later reopens. The current Korean mode is kept.
    /// </summary>
    private void ResetButtonClick(Object sender, RoutedEventArgs e)
    {
      _dec.ResetCounters();
      _dec.Close();
      _dec.Open((long)(_freqMHz.Value * 1000000),
        _selectedDevice,
        0, // default
        _dec.KoreanMode,
        0); // default
    }

    /// <summary>
    /// Unlike Reset, this only clears the counters and leaves the demodulator running.
    /// </summary>
    private void ClearButtonClick(Object sender, RoutedEventArgs e)
    {
      _dec.ResetCounters();
    }

    /// <summary>
    /// Sends the slider value only while the option is checked; turning the option off sends 0.
    /// </summary>
    private void TxIdImpRespValueChanged(Object sender, EventArgs e)
    {
      if (_txIdImpRespOption.IsChecked.Value)
        _dec.ImpulseResponsenMode(true, (int)_txIdImpResp.Value);
      else
        _dec.ImpulseResponsenMode(false, 0);
    }

    /// <summary>
    /// Same logic as TxIdImpRespValueChanged, so checking the box applies the slider value at once.
    /// </summary>
    private void TxIdImpRespOptionClick(Object sender, RoutedEventArgs e)
    {
     if (_txIdImpRespOption.IsChecked.Value)
        _dec.ImpulseResponsenMode(true, (int)_txIdImpResp.Value);
      else
        _dec.ImpulseResponsenMode(false, 0);
    }

    /// <summary>
    /// Same write-back pattern as the other options. IP forwarding is a handler property only, so
    /// no reopen is needed.
    /// </summary>
    private void IpForwardingOptionClick(Object sender, RoutedEventArgs e)
    {
      if (_preventIpForwardingOptionRecursion)
        return;

      _dec.IpForwarding = _ipForwarding.IsChecked.Value;
      
      _preventIpForwardingOptionRecursion = true;
      if (_dec.IpForwarding != _ipForwarding.IsChecked.Value)
        _ipForwarding.IsChecked = _dec.IpForwarding;
      _preventIpForwardingOptionRecursion = false;
      Atsc3Xpert.Properties.Settings.Default.IPForwarding = _dec.IpForwarding;
    }

    /// <summary>
    /// Besides the recursion guard, this ignores clicks that arrive before the checkbox has loaded.
    /// </summary>
    private void SelectAllPlpsOptionClick(Object sender, RoutedEventArgs e)
    {
      if (_preventSelectAllPlpsOptionRecursion || !_selectAllPlps.IsLoaded)
        return;

      _dec.SelectAllPlps = _selectAllPlps.IsChecked.Value;
      
      _preventSelectAllPlpsOptionRecursion = true;
      if (_dec.SelectAllPlps != _selectAllPlps.IsChecked.Value)
        _selectAllPlps.IsChecked = _dec.SelectAllPlps; 
      _preventSelectAllPlpsOptionRecursion = false;
      Atsc3Xpert.Properties.Settings.Default.SelectAllPlps = _dec.SelectAllPlps;
    }

    private void PrbsCheckResetClick(Object sender, RoutedEventArgs e)
    {
      _dec.PrbsCheckReset();
    }

    /// <summary>
    /// Converts MHz to Hz for both the setting and the tuner, so 473.0 becomes 473000000, and
    /// retunes without reopening.
    /// </summary>
    private void FreqValueChanged(Object sender, EventArgs e)
    {
      Atsc3Xpert.Properties.Settings.Default.Frequency = _freqMHz.Value * 1000000;
      _dec.SetFrequency((long)(_freqMHz.Value * 1000000));
    }

    /// <summary>
    /// The settings are saved before the demodulator is closed. This runs before Closed, which then
    /// closes the log file.
    /// </summary>
    private void WindowClosing(Object sender, CancelEventArgs e)
    {
      Atsc3Xpert.Properties.Settings.Default.Save();
      if (_dec != null)
      {
        _dec.Close();
      }
    }

    /// <summary>
    /// The finally block saves the settings, closes the log and the demodulator, and shuts down
    /// even if the message box throws. Shutdown goes through Dispatcher.Invoke because this event
    /// can be raised on a thread other than the UI thread.
    /// </summary>
    private void UnhandledExceptionHandler(Object sender, UnhandledExceptionEventArgs e)
    {
      try
      {
        Exception ex = (Exception)e.ExceptionObject;

        MessageBox.Show("Please contact GarleRio with the following information:\n\n" +
          ex.Message + ex.InnerException, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }

      finally
      {
        Atsc3Xpert.Properties.Settings.Default.Save();
        if (_isLogEnabled)
        {
          _writer.Close();
          _strm.Close();
        }
        if (_dec != null)
        {
          _dec.Close();
        }
        
        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
        {
          System.Windows.Application.Current.Shutdown();
        }));
      }
    }

    private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
    {

    }

    private void _subframeView_Loaded(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// Does nothing unless the StreamXpert application is installed. Otherwise it turns on
    /// forwarding and starts the application only when no earlier launch is still running.
    /// </summary>
    private void StartStreamXpert(object sender, RoutedEventArgs e)
    {
      if (!StreamXpert.Application.IsInstalled)
        return;

      _dec.SxForwarding = true;
      if (_dec.SxForwarding)
      {
        if ((_streamXpertProcess == null) || _streamXpertProcess.HasExited)
        {
          IpAdaptor ipa = null;
          // The loop does not stop at the first match, so the last adaptor with IsNic set is used.
          // If there is none, the first adaptor in the list is used.
          foreach (var ip in _dec.DemodData.IpAdaptorList)
          {
            if (ip.IsNic)
            {
              ipa = ip;
            }
          }
          if (ipa == null)
          {
            ipa = _dec.DemodData.IpAdaptorList.First();
          }
          string sxPath = String.Format("hw://{0}:{1}", ipa.Serial, ipa.Port);
          // The using block disposes the writer before Application.Start, so the configuration is
          // complete before the process is launched.
          using (var w = new StreamXpert.ConfigWriter())
          {
            w.Path = sxPath;
            w.Mode = StreamXpert.Mode.ATSC3;
            w.KoreanMode = _dec.KoreanMode;
            w.AlpEnabled = true;
            w.Endpoint = DemodHandler.SxEndpoint;
          };
          _streamXpertProcess = StreamXpert.Application.Start();
        }
      }
    }

    /// <summary>
    /// Only stops forwarding; a StreamXpert process that was started keeps running.
    /// </summary>
    private void StopStreamXpert(object sender, RoutedEventArgs e)
    {
      _dec.SxForwarding = false;
    }
  }
}
