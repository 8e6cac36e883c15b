using System;
using System.IO;
using DVBDECWRAPPER;

namespace Atsc3Xpert
{
    /// <summary>
    /// This is a generic PCAP File Writer.
    /// </summary>
    public class PcapFileRecorder
    {
        DvbDec _dvbDec;
        // File Stream Object:
        FileStream _recordFileStream;
        BinaryWriter _recordBinaryWriter;
        /// <summary>
        /// Kept from Open because every record must use the same link type as the file header.
        /// </summary>
        bool _ethernetLinkType;
        /// <summary>
        /// MPEG-TS recordings hold the packets as they come, with no pcap header or record headers.
        /// </summary>
        bool _writeRaw;
        bool _recordingBusy;
        DateTime _recordStartTime;
        DateTime _recordEndTime;
        long _recordNumBytes;
        private object _recordLock;

        public PcapFileRecorder()
        {
            _recordLock = new object();
            _recordingBusy = false;
            _recordNumBytes = 0;
            _recordStartTime = DateTime.Now;
            _recordEndTime = DateTime.Now;

            _dvbDec = new DvbDec();
        }

        public bool IsBusy { get { return _recordingBusy; } }
        public long NumWritten { get { return _recordNumBytes; } }
        public TimeSpan Duration { get { if (IsBusy) return DateTime.Now - _recordStartTime; else return _recordEndTime - _recordStartTime; } }


        public void Open(string filename, RecordFormatType type)
        {
            lock (_recordLock)
            {
                // While a recording is running nothing changes, the mode included.
                if (_recordingBusy)
                    return;

                _writeRaw = (type == RecordFormatType.MPEG_TS);
                Open(filename, type == RecordFormatType.ALP_ETHERNET || type == RecordFormatType.ROUTE_MMT_ETHERNET);
            }
        }

        public void Open(string filename, bool ethernetLinkType)
        {
            try
            {
                // Open, Write and Close all take this lock, so a packet is never written while the
                // writer is being created or closed.
                lock (_recordLock)
                {
                    // Opening while a recording is running is ignored; the current file stays open
                    // and its counters are kept.
                    if (_recordingBusy)
                        return;

                    // Open a file
                    _recordFileStream = new FileStream(filename, FileMode.Create);
                    _recordBinaryWriter = new BinaryWriter(_recordFileStream);

                    _recordNumBytes = 0;
                    _recordStartTime = DateTime.Now;

                    // We need to know what the PCAP data type is here- IP or ETHERNET? Different header!
                    _ethernetLinkType = ethernetLinkType;

                    // Write the header
                    if (!_writeRaw)
                        _dvbDec.WritePcapHeader(_recordBinaryWriter, ethernetLinkType);

                    // Busy is set only once the header is written, so a failed open records nothing.
                    _recordingBusy = true;
                }
            }
            catch
            {
                // The file is released and the error goes on to the caller.
                if (_recordFileStream != null)
                    _recordFileStream.Close();
                throw;
            }
        }

        public void Write(byte[] pData, int Length, bool WriteAlp)
        {             
            lock (_recordLock)
            {
                if (!_recordingBusy)
                    return;

                // Write the data
                if (_writeRaw)
                    _recordBinaryWriter.Write(pData, 0, Length);
                else
                    _dvbDec.WritePcapRecord(_recordBinaryWriter, pData, Length, WriteAlp, _ethernetLinkType);

                // Update the counter
                _recordNumBytes = _recordNumBytes + Length;
            }
        }

        public void Close()
        {
            lock (_recordLock)
            {
                if (!_recordingBusy)
                    return;

                // Cleared first so Duration stops at the end time even if closing the file throws.
                _recordingBusy = false;
                _recordEndTime = DateTime.Now;
                _writeRaw = false;

                // Close the file
                if (_recordFileStream != null)
                    _recordFileStream.Close();

                if (_recordBinaryWriter != null)
                    _recordBinaryWriter.Close();
            }
        }
    }
}
