/*
 * Checks that ConfigWriter, filled in inside a using block, writes the StreamXpert XML config at
 * Application.ConfigPath when disposed. The file holds the device entry keyed by its path, the
 * standard chosen by KoreanMode, ALP over IP sent by UDP to the endpoint, and the device at the
 * top of the MRU list. A second write for the same path replaces the entry rather than adding one,
 * and a writer without a Mode adds no device. The file is deleted before and after, so the test
 * starts from no config and leaves none behind.
 */
using System.IO;
using System.Net;
using System.Xml;
using StreamXpert;
using Xunit;

namespace Atsc3Xpert.Tests
{
    public class ConfigWriterTests
    {
        /// <summary>
        /// The file is loaded only after this using block ends, because Dispose is what writes it.
        /// </summary>
        private static void Write(string path, bool koreanMode)
        {
            // As the window's StartStreamXpert writes it
            using (ConfigWriter w = new ConfigWriter())
            {
                w.Path = path;
                w.Mode = Mode.ATSC3;
                w.KoreanMode = koreanMode;
                w.AlpEnabled = true;
                w.Endpoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 1234);
            }
        }

        private static XmlDocument Load()
        {
            XmlDocument document = new XmlDocument();
            document.Load(Application.ConfigPath);
            return document;
        }

        [Fact]
        public void StartStreamXpertConfigHoldsTheAtsc3DeviceWithAlpOverUdp()
        {
            File.Delete(Application.ConfigPath);
            try
            {
                Write("hw://1234:2", true);
                XmlDocument document = Load();
                XmlNodeList devices = document.SelectNodes("/StreamXpertConfig/DeviceOptions/Device[@path='hw://1234:2']");
                Assert.Equal(1, devices.Count);
                XmlNode device = devices[0];
                // KoreanMode true gives "atsc3.tta"; the second write, with false, gives
                // "atsc3.a/300" for the same device.
                Assert.Equal("atsc3.tta", device["Standard"].Attributes["mode"].Value);
                Assert.Equal("true", device["HwSettings"]["AlpOverIp"].Attributes["enabled"].Value);
                Assert.Equal("udp://127.0.0.1:1234", device["HwSettings"]["Ip"]["Url"].Attributes["url"].Value);
                // The MRU entry joins the standard and the device path with '$'.
                Assert.Equal("atsc3$hw://1234:2", document.SelectSingleNode("/StreamXpertConfig/MruSettings/Device").Attributes["path"].Value);
                Assert.Equal("StreamXpertConfig.xsd", document.DocumentElement.GetAttribute("noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));

                // The second write finds the device it wrote before.
                Write("hw://1234:2", false);
                document = Load();
                devices = document.SelectNodes("/StreamXpertConfig/DeviceOptions/Device");
                Assert.Equal(1, devices.Count);
                Assert.Equal("atsc3.a/300", devices[0]["Standard"].Attributes["mode"].Value);

                // Without a mode no device is written.
                using (ConfigWriter w = new ConfigWriter())
                {
                    w.Path = "hw://99:1";
                    w.AlpEnabled = true;
                }
                Assert.Equal(1, Load().SelectNodes("/StreamXpertConfig/DeviceOptions/Device").Count);
            }
            finally
            {
                File.Delete(Application.ConfigPath);
            }
        }
    }
}
