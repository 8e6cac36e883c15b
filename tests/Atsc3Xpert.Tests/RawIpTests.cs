/*
 * Checks RawIp's two uses. CheckPacket accepts an ALP packet only when the given size equals the
 * length its header describes. Send sends a complete IPv4 packet built by the caller. The Send
 * test builds an IPv4/UDP packet addressed to a loopback UdpClient and expects that client to
 * receive the payload.
 */
using System;
using System.Net;
using System.Net.Sockets;
using DVBDECWRAPPER;
using Xunit;

namespace Atsc3Xpert.Tests
{
    public class RawIpTests
    {
        private static byte[] Packet(int size, params byte[] header)
        {
            // One byte more than size, so Check with size + 1 still stays inside the array; bytes
            // after the header are zero.
            byte[] packet = new byte[size + 1];
            Array.Copy(header, packet, header.Length);
            return packet;
        }

        private static unsafe bool Check(byte[] packet, int size)
        {
            // fixed pins the array so the pointer stays valid while CheckPacket reads it.
            fixed (byte* p = packet)
            {
                return new RawIp().CheckPacket(p, size);
            }
        }

        [Fact]
        public void CheckPacketAcceptsOnlyTheLengthTheAlpHeaderGives()
        {
            // Each packet with the size its header describes.
            byte[][] packets =
            {
                // single packet, no additional header: 2 + 10
                Packet(12, 0x00, 10),
                // single packet, additional header with length MSB 1, sub-stream id and a
                // 3-byte extension: 2048 + 10 + 3 + 1 + 2 + 3
                Packet(2067, 0x08, 10, 0x0B, 0x00, 0x01, 2),
                // segmentation: 10 + 3
                Packet(13, 0x10, 10, 0x00),
                // concatenation of 4 packets with sub-stream id: 30 + 3 + 5 + 1
                Packet(39, 0x18, 30, 0x05),
                // signalling, packet type 4: 10 + 5
                Packet(15, 0x80, 10),
                // extension, packet type 6: 10 + 2
                Packet(12, 0xC0, 10),
                // MPEG-2 TS, packet type 7, two TS packets: 1 + 2 * 187
                Packet(375, 0xE4, 0x00),
                // MPEG-2 TS, three TS packets with header deletion: 2 * 184 + 189
                Packet(557, 0xE7, 0x80),
            };

            foreach (byte[] packet in packets)
            {
                // Each size is tried exactly, then one byte more and one byte less, so an
                // off-by-one in the length rule fails the test.
                int size = packet.Length - 1;
                Assert.True(Check(packet, size), string.Format("size {0}", size));
                Assert.False(Check(packet, size + 1), string.Format("size {0} + 1", size));
                Assert.False(Check(packet, size - 1), string.Format("size {0} - 1", size));
            }

            // The size limits come before the header is read.
            Assert.False(Check(Packet(1, 0x00, 0xFF), 1));
            // The 1-byte case above is shorter than any header the accepted cases start with;
            // Packet's extra byte lets this one be passed as a full 4097 bytes, which is refused.
            byte[] large = Packet(4097, 0x08, 0xFF, 0x0F);
            Assert.False(Check(large, 4097));
        }

        [Fact]
        public void SendDeliversTheIpPacketToItsDestination()
        {
            // Port 0 lets the system pick a free loopback port, which is read back below into the
            // UDP header.
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (RawIp rawIp = new RawIp())
            {
                int port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
                byte[] payload = { 1, 2, 3, 4, 5 };
                // Builds a 20-byte IPv4 header and an 8-byte UDP header: version 4 with a 5-word
                // header, total length, TTL 64, protocol 17 for UDP, loopback as source and
                // destination, source port 0x3039, the receiver's port, and UDP length 8 + 5 = 13.
                byte[] packet = new byte[28 + payload.Length];
                packet[0] = 0x45;
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[8] = 64;
                packet[9] = 17;
                Array.Copy(IPAddress.Loopback.GetAddressBytes(), 0, packet, 12, 4);
                Array.Copy(IPAddress.Loopback.GetAddressBytes(), 0, packet, 16, 4);
                packet[20] = 0x30;
                packet[21] = 0x39;
                packet[22] = (byte)(port >> 8);
                packet[23] = (byte)port;
                packet[24] = (byte)((8 + payload.Length) >> 8);
                packet[25] = (byte)(8 + payload.Length);
                Array.Copy(payload, 0, packet, 28, payload.Length);

                // Send returns false until Open and SetSourceAddr have been called.
                Assert.False(rawIp.Send(packet, packet.Length));

                Assert.True(rawIp.Open());
                Assert.True(rawIp.SetSourceAddr(IPAddress.Loopback.GetAddressBytes()));
                Assert.True(rawIp.Send(packet, packet.Length));

                // The 2-second timeout makes Receive throw instead of blocking if nothing arrives.
                // Receive returns only the UDP payload.
                receiver.Client.ReceiveTimeout = 2000;
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(payload, receiver.Receive(ref from));
            }
        }
    }
}
