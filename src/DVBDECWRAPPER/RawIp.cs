/*
 * Sends caller-built IPv4 packets through a raw socket with the header-included option, so each
 * buffer must start with its own IPv4 header. Open must succeed before SetSourceAddr or Send do
 * anything; Close makes them fail again until the next Open. A destination fixed at Open overrides
 * the destination address in each packet. Every socket operation runs under one lock, so calls
 * from several threads are serialised. CheckPacket keeps no state: it only compares an ALP
 * packet's size with the length its header declares.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace DVBDECWRAPPER
{
    public class RawIp : IDisposable
    {
        private bool m_Opened;
        private byte[] m_SourceAddr;
        private byte[] m_FixedDstAddr;
        private int m_FixedDstPort;
        private Socket m_RawTxSocket;
        /// <summary>
        /// Guards the socket and the address fields; CheckPacket does not take it because it reads
        /// no instance state.
        /// </summary>
        private Object m_Lock;

        public RawIp()
        {
            m_Opened = false;
            m_SourceAddr = null;
            m_FixedDstAddr = null;
            m_Lock = new Object();
        }

        private void Release()
        {
            Close();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Open(byte[] dstAddress, int dstPort)
        {
            lock (m_Lock)
            {
                // The lock is re-entered here, which Monitor allows on the same thread. If the
                // socket is already open, this returns false and keeps the earlier fixed
                // destination. Otherwise the destination set below replaces the null that Open
                // stores.
                if (Open() == false)
                    return false;
                m_FixedDstAddr = (byte[])dstAddress.Clone();
                m_FixedDstPort = dstPort;
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Open()
        {
            lock (m_Lock)
            {
                // A second Open while open returns false and keeps the existing socket rather than
                // leaking it.
                if (m_Opened)
                    return false;
                m_RawTxSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Raw);
                m_RawTxSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.HeaderIncluded, true);
                m_Opened = true;
                m_FixedDstAddr = null;
                m_SourceAddr = null;
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Close()
        {
            lock (m_Lock)
            {
                // Closing twice is harmless: the socket is closed only when open, and the result
                // is always true.
                if (m_Opened)
                {
                    m_RawTxSocket.Close();
                }
                m_Opened = false;
                m_FixedDstAddr = null;
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetSourceAddr(byte[] srcAddress)
        {
            lock (m_Lock)
            {
                if (!m_Opened)
                    return false;
                // The copy is kept even if Bind fails. Port 0 is used because only the local
                // address matters for raw sends.
                m_SourceAddr = (byte[])srcAddress.Clone();
                try
                {
                    m_RawTxSocket.Bind(new IPEndPoint(new IPAddress(m_SourceAddr), 0));
                }
                catch (SocketException)
                {
                    return false;
                }
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Send(byte[] pIp, int PacketSize)
        {
            lock (m_Lock)
            {
                // Anything under 20 bytes cannot hold the IPv4 header that a header-included send
                // needs.
                if (!m_Opened || PacketSize < 20)
                    return false;
                IPEndPoint dst;
                if (m_FixedDstAddr != null)
                    dst = new IPEndPoint(new IPAddress(m_FixedDstAddr), m_FixedDstPort);
                else
                {
                    byte[] dstAddr = new byte[4];
                    // Bytes 16 to 19 of the IPv4 header hold the destination address.
                    Array.Copy(pIp, 16, dstAddr, 0, 4);
                    dst = new IPEndPoint(new IPAddress(dstAddr), 0);
                }
                try
                {
                    m_RawTxSocket.SendTo(pIp, 0, PacketSize, SocketFlags.None, dst);
                }
                catch (SocketException)
                {
                    return false;
                }
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool CheckPacket(byte* pAlp, int PacketSize)
        {
            // Only sizes from 2 to 4096 bytes are checked; the length must equal PacketSize
            // exactly at the end.
            if (PacketSize < 2 || PacketSize > 4096)
                return false;
            UInt32 len;

            int byte0 = *(pAlp + 0);
            int byte1 = *(pAlp + 1);
            // The declared length combines the low 3 bits of byte0 with byte1, and the top 3 bits
            // of byte0 choose how header bytes are added.
            len = (UInt32)((((byte0 & 0x7)) << 8) + byte1);
            UInt32 pt = (UInt32)(byte0 >> 5);
            if (pt == 4)
                len += 5;
            else if (pt == 6)
                len += 2;
            else if (pt == 7)
            {
                // This branch discards the earlier length. For byte0 0xE4: type 7, field 2, no
                // extension flag, so 2 * 187 + 1 = 375 bytes.
                int lisBits = ((byte0 >> 1) & 0xf);
                int lis = (lisBits != 0) ? lisBits : 16;
                int hef = (byte0 & 1);
                bool fragmented = false;
                len = 1;
                if (hef != 0)
                {
                    len = 2;
                    if ((byte1 >> 7) != 0 && lis > 1)
                    {
                        // With the flag in byte1 set and lis 2, the expected size is 1 * 184 + 189
                        // = 373.
                        len = (UInt32)((lis - 1) * 184 + 189);
                        fragmented = true;
                    }
                }
                if (!fragmented)
                    len = (UInt32)(lis * 187) + len;

            }
            else
            {
                // Bits 4 and 3 of byte0 choose one of four header layouts; the plain layout adds
                // two header bytes.
                byte nHiLis = (byte)(byte0 & 0x18);
                if (nHiLis == 0)
                    len += 2;
                else if (nHiLis == 8)
                {
                    if (PacketSize < 3)
                        return false;
                    int headerLength = 3;
                    int byte2 = *(pAlp + 2);
                    // The top 5 bits of byte2 extend the length above 2047. With byte0 0x08, byte1
                    // 0x10 and byte2 0x08: 0x800 + 16 + 3 = 2067.
                    len = (UInt32)(((byte2 & 0xf8) << 8) + len + 3);
                    if ((byte2 & 2) != 0)
                    {
                        len++;
                        headerLength = 4;
                    }
                    if ((byte2 & 1) != 0)
                    {
                        // The extension-length byte at headerLength + 1 must lie inside the packet
                        // before it is read; its value plus 3 is added.
                        if (headerLength + 1 >= PacketSize)
                            return false;
                        len = (UInt32)(*(pAlp + headerLength + 1) + len + 3);
                    }
                }
                else if (nHiLis == 0x10)
                {
                    if (PacketSize < 3)
                        return false;
                    len += 3;
                    int headerLength = 3;
                    int byte2 = *(pAlp + 2);
                    if ((byte2 & 2) != 0)
                    {
                        len++;
                        headerLength = 4;
                    }
                    if ((byte2 & 1) != 0)
                    {
                        if (headerLength + 1 >= PacketSize)
                            return false;
                        len = (UInt32)(*(pAlp + headerLength + 1) + len + 3);
                    }
                }
                else if (nHiLis == 0x18)
                {
                    if (PacketSize < 3)
                        return false;
                    int byte2 = *(pAlp + 2);
                    // Bits 3..1 of byte2 set the header growth: value 0 adds (0 + 16) >> 3 = 2
                    // bytes, and value 2 adds (24 + 16) >> 3 = 5.
                    len = (UInt32)((((((byte2 >> 1) & 7) * 12) + 16) >> 3) + len + 3);
                    if ((byte2 & 1) != 0)
                        len++;
                }
            }
            return (UInt32)PacketSize == len;
        }
        /// <summary>
        /// The socket is closed only on an explicit Dispose, not during finalization.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
