/*
 * Collects settings through write-only properties and writes them into the StreamXpert XML
 * configuration file when disposed. The constructor loads the existing file at
 * Application.ConfigPath, or a built-in default document when there is none. Save, called from
 * Dispose, finds or creates the Device entry that matches the path and mode, points the MRU device
 * at that path, then applies whichever of ALP, endpoint and Korean mode were set. Fields left
 * unset are skipped, and any exception during saving is swallowed, so a failed write raises
 * nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;

namespace StreamXpert
{
    internal class ConfigWriter : IDisposable
    {
        /// <summary>
        /// A null XmlResolver keeps Load from fetching external resources the file refers to.
        /// </summary>
        private XmlDocument document = new XmlDocument { XmlResolver = null };

        private string path;
        /// <summary>
        /// Null here means the matching setter was never called, so Save leaves that part of the
        /// document untouched.
        /// </summary>
        private StreamXpert.Mode? mode;
        private bool? alpEnabled;
        private IPEndPoint endpoint;
        private bool? koreanMode;

        public string Path
        {
            set { this.path = value; }
        }

        public Mode Mode
        {
            set { this.mode = value; }
        }

        public bool AlpEnabled
        {
            set { this.alpEnabled = value; }
        }

        public IPEndPoint Endpoint
        {
            set { this.endpoint = value; }
        }

        public bool KoreanMode
        {
            set { this.koreanMode = value; }
        }

        public ConfigWriter()
        {
            if (File.Exists(Application.ConfigPath))
            {
                document.Load(Application.ConfigPath);
            }                
            else
            {
                // Trim removes the leading whitespace so the XML declaration comes first, which
                // LoadXml requires; without it parsing fails.
                document.LoadXml(@"
                    <?xml version = '1.0' encoding = 'UTF-8'?>
                    <StreamXpertConfig xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='StreamXpertConfig.xsd' file_version='310'>
                        <GlobalOptions>
                            <Environment>
                                <DisplayFormats>
                                    <Pids format='dec'/>
                                    <ServiceIds format='dec'/>
                                </DisplayFormats>
                                <RefreshRates>
                                    <PcrAc update_rate_ms='5000'/>
                                    <Screen update_rate_ms='2000'/>
                                </RefreshRates>
                            </Environment>
                            <Decoding>
                                <Audio>
                                    <Volume level='80'/>
                                </Audio>
                                <Video>
                                    <Brightness level='50'/>
                                    <HwAcceleration enable='false'/>
                                    <Resolution mode='full'/>
                                    <CC stream='off'/>
                                    <FullScreen monitor='-1'/>
                                </Video>
                            </Decoding>
                        </GlobalOptions>
                        <DeviceOptions/>
                        <MruSettings>
                            <Device path=''/>
                            <Ip/>
                            <Ott/>
                            <Atsc3/>
                        </MruSettings>
                    </StreamXpertConfig>
                ".Trim());
            }
        }

        private XmlNode CreateXmlNode(String name)
        {
            return document.CreateNode(XmlNodeType.Element, name, "");
        }

        /// <summary>
        /// Returns the matching Device, or null when none matches: ATSC3 accepts a Standard mode
        /// starting with "atsc3.", DVB accepts "dvb", "atsc" or "isdb", and any other mode matches
        /// nothing.
        /// </summary>
        public XmlNode FindCurrentDevice(string path, Mode mode)
        {
            XmlNode device = null;
            string query = string.Format("/StreamXpertConfig/DeviceOptions/Device[@path='{0}']", path);
            var devices = document.SelectNodes(query);
            foreach (XmlNode d in devices)
            {
                // A matching Device without a Standard child or mode attribute throws here.
                string standardMode = d["Standard"].Attributes["mode"].Value;
                if ((mode == Mode.ATSC3) && standardMode.StartsWith("atsc3."))
                {
                    // A later match overwrites an earlier one, so the last matching Device wins.
                    device = d;
                }
                else if (mode == Mode.DVB && (standardMode == "dvb" || standardMode == "atsc" || standardMode == "isdb"))
                {
                    device = d;
                }
            }
            return device;
        }

        public XmlNode CreateDevice(String path, Mode mode)
        {
            XmlDocumentFragment fragment = document.CreateDocumentFragment();
            // The new entry always starts with Standard mode 'dvb'; only SetKoreanMode, when
            // KoreanMode was set, changes it to an ATSC3 mode.
            fragment.InnerXml = string.Format(@"
                <Device path='{0}' last_used='2016-08-04T10:33:00Z'>
                    <BitRate>
                        <Mgb active_profile='short_term'>
                            <LongTerm gate_ms='60000' time_slice_ms='1000'/>
                            <ShortTerm gate_ms='1000' time_slice_ms='100'/>
                            <User gate_ms='30000' time_slice_ms='500'/>
                        </Mgb>
                    </BitRate>
                    <Standard mode='dvb'>
                        <Atsc code_table='char_table_auto_detect'/>
                        <Dvb code_table='char_table_auto_detect'/>
                        <Isdb code_table='char_table_arib'/>
                    </Standard>
                    <HwSettings>
                        <Ip mode='normal' vlan_id='-1' vlan_id2='-1'>
                            <Url url='' />
                        </Ip>
                        <AlpOverIp enabled='' />
                    </HwSettings>
                    <Recording>
                        <File path='' always_ask_for_new_file='false'/>
                        <Mode mode='normal'>
                            <MaxSize size_mb='10'/>
                            <MaxTime time_sec='30'/>
                        </Mode>
                    </Recording>
                    <Tr101290>
                        <Logging>
                            <BaseFileName name='Tr101290'/>
                            <File path=''/>
                            <FileFormat format='text'/>
                            <LogDirectory path=''/>
                        </Logging>
                        <Profiles>
                            <Atsc name='Default_ATSC_Profile'/>
                            <Dvb name='Default_DVB_Profile'/>
                            <Isdb name='Default_ISDB_Profile'/>
                        </Profiles>
                    </Tr101290>
                </Device>
            ", path);

            XmlNode device = fragment.SelectSingleNode("Device");
            XmlNode optionsNode = document.SelectSingleNode("/StreamXpertConfig/DeviceOptions");
            // Without a DeviceOptions element the device stays detached: Save still edits it, but
            // those edits are not written to the file.
            return optionsNode != null ? optionsNode.AppendChild(device) : device;
        }

        public void SetMruDevice(string path, Mode mode)
        {
            // adapt path for ATSC3
            string mruPath = string.Format("atsc3${0}", path);
            if (mode == Mode.DVB)
            {
                mruPath = path;
            }

            // select MRU device tag and set 'path'
            XmlNode mruDevice = document.SelectSingleNode("/StreamXpertConfig/MruSettings/Device");
            if (mruDevice != null)
            {
                // Assumes the MRU Device element carries a path attribute; the default document
                // provides one.
                mruDevice.Attributes["path"].Value = mruPath;
            }
        }

        private void SetAlpEnabled(XmlNode device, bool enabled)
        {
            if (enabled)
            {
                // The attribute is written as the literal strings "true" or "false".
                device["HwSettings"]["AlpOverIp"].Attributes["enabled"].Value = "true";
            }
            else
            {
                device["HwSettings"]["AlpOverIp"].Attributes["enabled"].Value = "false";
            }
        }

        private void SetEndpoint(XmlNode device, IPEndPoint endPoint)
        {
            string url = "udp://" + endPoint.ToString();
            device["HwSettings"]["Ip"]["Url"].Attributes["url"].Value = url;        
        }

        private void SetKoreanMode(XmlNode device, bool koreanMode)
        {
            if (koreanMode)
            {
                // Korean mode selects the "atsc3.tta" standard, otherwise "atsc3.a/300"; both
                // start with "atsc3." and so match ATSC3 in FindCurrentDevice.
                device["Standard"].Attributes["mode"].Value = "atsc3.tta";
            }
            else
            {
                device["Standard"].Attributes["mode"].Value = "atsc3.a/300";
            }
        }

        private void Save()
        {
            XmlNode device = null;

            // Without both a path and a mode no device is found, so ALP, endpoint and Korean
            // settings are dropped, yet the document is still saved.
            if (path != null && mode.HasValue)
            {
                device = FindCurrentDevice(path, mode.Value);
                if (device == null)
                {
                    // it doesn't exists, create one
                    device = CreateDevice(path, mode.Value);
                }
                SetMruDevice(path, mode.Value);
            }
                        
            if (device != null)
            {
                if (alpEnabled.HasValue)
                {
                    SetAlpEnabled(device, alpEnabled.Value);
                }

                if (endpoint != null)
                {
                    SetEndpoint(device, endpoint);
                }

                if (koreanMode.HasValue)
                {
                    SetKoreanMode(device, koreanMode.Value);
                }
            }            

            // Writes the whole document back, overwriting the file; a missing folder or a write
            // error throws here and is swallowed by Dispose.
            document.Save(Application.ConfigPath);        
        }

        /// <summary>
        /// Each call saves again, so disposing twice writes the file twice.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Save();
            } catch (Exception)
            {
                /* just ignore */
            }
        }
    }
}
