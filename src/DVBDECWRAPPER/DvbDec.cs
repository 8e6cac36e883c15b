using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using unzipdll;

namespace DVBDECWRAPPER
{
    public class DvbDec
    {
        private Object m_LicensedObject;
        private long m_Serial;
        public DvbDec()
        {
            m_Serial = -1;
            m_LicensedObject = null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool SaveLicensedObj([MarshalAs(UnmanagedType.U1)] bool validLic, long serial, Object licObj)
        {
            // Cleared before the check, so a false validLic always leaves no licensed object,
            // while m_Serial keeps its earlier value.
            m_LicensedObject = null;
            if (validLic)
            {
                m_LicensedObject = licObj;
                m_Serial = serial;
                Module1.ax = serial;

            }
            return validLic;
        }

        /// <summary>
        /// The classic pcap global header: link type 1 (Ethernet) or 101 (raw IP).
        /// </summary>
        public void WritePcapHeader(BinaryWriter writer, [MarshalAs(UnmanagedType.U1)] bool ethernetLinkType)
        {
            writer.Write((UInt32)0xa1b2c3d4);
            writer.Write((UInt16)2);
            writer.Write((UInt16)4);
            writer.Write((Int32)0);
            writer.Write((UInt32)0);
            writer.Write((UInt32)65535);
            writer.Write((UInt32)(ethernetLinkType ? 1 : 101));
        }

        /// <summary>
        /// One pcap record stamped with the current time. The Ethernet link type adds an Ethernet II
        /// header; WriteAlp wraps the ALP packet in an IPv4/UDP header to 127.0.0.1:1234, where the
        /// analyzer listens, otherwise pData is already an IP packet.
        /// </summary>
        public void WritePcapRecord(BinaryWriter writer, byte[] pData, int Length, [MarshalAs(UnmanagedType.U1)] bool WriteAlp, [MarshalAs(UnmanagedType.U1)] bool ethernetLinkType)
        {
            int ipLength = WriteAlp ? Length + 28 : Length;
            int recordLength = ethernetLinkType ? ipLength + 14 : ipLength;
            long ticks = DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
            writer.Write((UInt32)(ticks / TimeSpan.TicksPerSecond));
            writer.Write((UInt32)(ticks % TimeSpan.TicksPerSecond / 10));
            writer.Write((UInt32)recordLength);
            writer.Write((UInt32)recordLength);

            if (ethernetLinkType)
            {
                // Destination and source MAC zero, EtherType IPv4
                writer.Write(new byte[12]);
                writer.Write((byte)0x08);
                writer.Write((byte)0x00);
            }

            if (WriteAlp)
            {
                byte[] header = new byte[28];
                header[0] = 0x45;
                header[2] = (byte)(ipLength >> 8);
                header[3] = (byte)ipLength;
                header[8] = 64;
                header[9] = 17;
                header[12] = header[16] = 127;
                header[15] = header[19] = 1;
                UInt32 sum = 0;
                for (int i = 0; i < 20; i += 2)
                    sum += (UInt32)((header[i] << 8) | header[i + 1]);
                while ((sum >> 16) != 0)
                    sum = (sum & 0xffff) + (sum >> 16);
                header[10] = (byte)(~sum >> 8);
                header[11] = (byte)~sum;
                // UDP from and to port 1234, checksum 0 (none)
                header[20] = header[22] = 1234 >> 8;
                header[21] = header[23] = 1234 & 0xff;
                header[24] = (byte)((Length + 8) >> 8);
                header[25] = (byte)(Length + 8);
                writer.Write(header);
            }

            writer.Write(pData, 0, Length);
        }
    }
}
