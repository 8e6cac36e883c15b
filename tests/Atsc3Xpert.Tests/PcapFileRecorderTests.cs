/*
 * Checks the files PcapFileRecorder writes for each RecordFormatType. IP and ALP formats give a
 * libpcap file: a 24-byte global header, then one record per Write, each a 16-byte record header
 * (seconds, microseconds, stored and original length) followed by the bytes. MPEG_TS gives the
 * bytes alone. Other cases cover Open while busy, Open failing, and Write outside Open and Close.
 */
using System;
using System.IO;
using Xunit;

namespace Atsc3Xpert.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so each test gets its
    /// own two temp paths; File.Delete does nothing for a path that was never created.
    /// </summary>
    public class PcapFileRecorderTests : IDisposable
    {
        private string _path = Path.Combine(Path.GetTempPath(), string.Format("recorder-{0}.pcap", Guid.NewGuid()));
        private string _otherPath = Path.Combine(Path.GetTempPath(), string.Format("recorder-{0}.pcap", Guid.NewGuid()));

        public void Dispose()
        {
            File.Delete(_path);
            File.Delete(_otherPath);
        }

        private byte[] Record(RecordFormatType type, byte[] packet, bool writeAlp)
        {
            PcapFileRecorder recorder = new PcapFileRecorder();
            recorder.Open(_path, type);
            Assert.True(recorder.IsBusy);
            recorder.Write(packet, packet.Length, writeAlp);
            recorder.Close();
            return File.ReadAllBytes(_path);
        }

        private static int Int32At(byte[] file, int offset)
        {
            return BitConverter.ToInt32(file, offset);
        }

        private static byte[] Slice(byte[] file, int offset, int length)
        {
            byte[] slice = new byte[length];
            Array.Copy(file, offset, slice, 0, length);
            return slice;
        }

        [Fact]
        public void IpRawRecordingHoldsTheHeaderAndOneRecordPerWrite()
        {
            byte[] first = TestData.Bytes(30, 0x45);
            byte[] second = TestData.Bytes(20, 0x10);
            PcapFileRecorder recorder = new PcapFileRecorder();
            recorder.Open(_path, RecordFormatType.ROUTE_MMT_IPRAW);
            recorder.Write(first, first.Length, false);
            recorder.Write(second, second.Length, false);
            Assert.Equal(50, recorder.NumWritten);
            recorder.Close();
            byte[] file = File.ReadAllBytes(_path);

            // Global header 24, then 16 + 30 and 16 + 20. NumWritten above counts only the 50
            // packet bytes.
            Assert.Equal(24 + 16 + 30 + 16 + 20, file.Length);
            Assert.Equal(0xa1b2c3d4, BitConverter.ToUInt32(file, 0));
            Assert.Equal(2, BitConverter.ToUInt16(file, 4));
            Assert.Equal(4, BitConverter.ToUInt16(file, 6));
            // Offset 16 is the snapshot length and offset 20 the link type, 101 for raw IP.
            Assert.Equal(65535, Int32At(file, 16));
            Assert.Equal(101, Int32At(file, 20));
            long seconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.InRange(Int32At(file, 24), seconds - 60, seconds);
            // The first record header starts at 24, with seconds at 24, stored and original
            // lengths at 32 and 36, and data from 40. The second record starts at 70, so its
            // lengths sit at 78 and 82 and its data at 86.
            Assert.Equal(30, Int32At(file, 32));
            Assert.Equal(30, Int32At(file, 36));
            Assert.Equal(first, Slice(file, 40, 30));
            Assert.Equal(20, Int32At(file, 78));
            Assert.Equal(20, Int32At(file, 82));
            Assert.Equal(second, Slice(file, 86, 20));
        }

        [Fact]
        public void EthernetRecordingAddsTheEthernetHeader()
        {
            byte[] packet = TestData.Bytes(30, 0x45);
            byte[] file = Record(RecordFormatType.ROUTE_MMT_ETHERNET, packet, false);

            // Link type 1 is Ethernet.
            Assert.Equal(1, Int32At(file, 20));
            Assert.Equal(44, Int32At(file, 32));
            Assert.Equal(44, Int32At(file, 36));
            // A 14-byte Ethernet header (zeroed addresses, then type 0x0800 for IPv4) makes the
            // record 30 + 14 = 44 bytes.
            Assert.Equal(new byte[12], Slice(file, 40, 12));
            Assert.Equal(new byte[] { 0x08, 0x00 }, Slice(file, 52, 2));
            Assert.Equal(packet, Slice(file, 54, 30));
        }

        [Fact]
        public void AlpRecordingWrapsEachPacketInIpv4AndUdpToTheAnalyzer()
        {
            byte[] alp = TestData.Bytes(12, 0x00);
            byte[] file = Record(RecordFormatType.ALP_IPRAW, alp, true);

            Assert.Equal(101, Int32At(file, 20));
            Assert.Equal(40, Int32At(file, 32));
            // 12 ALP bytes plus a 20-byte IPv4 header and an 8-byte UDP header give 40.
            byte[] ip = Slice(file, 40, 40);
            Assert.Equal(0x45, ip[0]);
            Assert.Equal(40, (ip[2] << 8) | ip[3]);
            Assert.Equal(17, ip[9]);
            // Summing the header's ten 16-bit words, with carries folded back, gives 0xffff only
            // when the header checksum is correct.
            int sum = 0;
            for (int i = 0; i < 20; i += 2)
                sum += (ip[i] << 8) | ip[i + 1];
            while ((sum >> 16) != 0)
                sum = (sum & 0xffff) + (sum >> 16);
            Assert.Equal(0xffff, sum);
            Assert.Equal(new byte[] { 127, 0, 0, 1 }, Slice(ip, 16, 4));
            Assert.Equal(1234, (ip[22] << 8) | ip[23]);
            Assert.Equal(20, (ip[24] << 8) | ip[25]);
            Assert.Equal(alp, Slice(ip, 28, 12));
        }

        [Fact]
        public void MpegTsRecordingHoldsExactlyTheBytesWritten()
        {
            byte[] packet = TestData.Bytes(188, 0x47);
            // MPEG_TS has no pcap header or record header, so the file equals the packet.
            Assert.Equal(packet, Record(RecordFormatType.MPEG_TS, packet, false));
        }

        [Fact]
        public void OpenWhileBusyKeepsTheFirstFileAndItsMode()
        {
            byte[] packet = TestData.Bytes(188, 0x47);
            PcapFileRecorder recorder = new PcapFileRecorder();
            recorder.Open(_path, RecordFormatType.MPEG_TS);
            // This second Open is ignored: no file appears at _otherPath, and the packet is still
            // written raw as MPEG_TS.
            recorder.Open(_otherPath, RecordFormatType.ROUTE_MMT_ETHERNET);
            recorder.Write(packet, packet.Length, false);
            recorder.Close();

            Assert.False(File.Exists(_otherPath));
            Assert.Equal(packet, File.ReadAllBytes(_path));
        }

        [Fact]
        public void OpenOnAPathThatCannotBeCreatedThrowsAndDoesNotRecord()
        {
            // A fresh GUID directory name, so the directory does not exist and the file cannot be
            // created.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "capture.pcap");
            PcapFileRecorder recorder = new PcapFileRecorder();

            Assert.Throws<DirectoryNotFoundException>(() => recorder.Open(missing, RecordFormatType.ROUTE_MMT_IPRAW));
            Assert.False(recorder.IsBusy);
        }

        [Fact]
        public void WriteWhenNotRecordingWritesNothing()
        {
            byte[] packet = TestData.Bytes(30, 0x45);
            PcapFileRecorder recorder = new PcapFileRecorder();
            recorder.Write(packet, packet.Length, false);
            Assert.Equal(0, recorder.NumWritten);

            recorder.Open(_path, RecordFormatType.ROUTE_MMT_IPRAW);
            recorder.Close();
            recorder.Write(packet, packet.Length, false);

            Assert.False(recorder.IsBusy);
            Assert.Equal(0, recorder.NumWritten);
            // Only the 24-byte global header from Open remains; neither Write added a record.
            Assert.Equal(24, File.ReadAllBytes(_path).Length);
        }
    }
}
