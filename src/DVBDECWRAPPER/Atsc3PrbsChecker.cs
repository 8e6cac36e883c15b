/*
 * Keeps error, OK, packet and non-IP packet counters for a PRBS check and judges from the
 * error-to-OK ratio whether the stream carries no PRBS at all. The constructor builds a 256-entry
 * lookup table and then calls Clear, which zeroes the counters and resets the check state. The
 * counters are exposed through getter methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace DVBDECWRAPPER
{
    public class Atsc3PrbsChecker
    {
        private int m_Reg;
        private UInt16[] m_O151Table;
        private byte[] m_RecoverBuf;
        private Int64 m_ErrorCount;
        private Int64 m_ByteCount;
        private Int64 m_OkCount;
        private Int64 m_PckCount;
        private Int64 m_NonIpCount;
        private int m_CheckState;

        public Atsc3PrbsChecker()
        {
            m_RecoverBuf = new byte[3];
            O151TableInit();
            Clear();
        }

        public void Clear()
        {
            m_ErrorCount = 0;
            m_CheckState = 4;
            m_ByteCount = 0;
            m_OkCount = 0;
            m_PckCount = 0;
            m_NonIpCount = 0;
        }

        public Int64 ErrorCount()
        {
            return m_ErrorCount;
        }
        public Int64 ByteCount()
        {
            return m_ByteCount;
        }
        public Int64 OkCount()
        {
            return m_OkCount;
        }
        public Int64 PckCount()
        {
            return m_PckCount;
        }
        public Int64 NonIpPckCount()
        {
            return m_NonIpCount;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool ContainsNoPrbs()
        {
            // The verdict needs more than 1000 errors and fewer than one OK per ten errors: 2000
            // errors with 150 OK gives 1500 < 2000, so true, while 2000 errors with 250 OK gives
            // 2500, so false.
            if (m_ErrorCount > 1000 && (m_OkCount * 10) < m_ErrorCount)
                return true;
            else
                return false;
        }

        private void O151TableInit()
        {
            m_O151Table = new UInt16[256];
            UInt32 remainder;
            int i = 0;
            do
            {

                // Each byte value is placed at bits 30..23, and every set bit from bit 30 down to
                // bit 23 is cleared by XOR with its constant, which also flips lower bits; the low
                // 16 bits are stored. For i = 1, remainder is 0x800000, only the last test hits,
                // and the XOR leaves 0x21.
                remainder = (UInt32)(i << 23);
                if ((remainder & 0x40000000) != 0)
                    remainder = remainder ^ 0x40001080;
                if ((remainder & 0x20000000) != 0)
                    remainder = remainder ^ 0x20000840;
                if ((remainder & 0x10000000) != 0)
                    remainder = remainder ^ 0x10000420;
                if ((remainder & 0x8000000) != 0)
                    remainder = remainder ^ 0x08000210;
                if ((remainder & 0x4000000) != 0)
                    remainder = remainder ^ 0x04000108;
                if ((remainder & 0x2000000) != 0)
                    remainder = remainder ^ 0x02000084;
                if ((remainder & 0x1000000) != 0)
                    remainder = remainder ^ 0x01000042;
                if ((remainder & 0x800000) != 0)
                    remainder = remainder ^ 0x00800021;

                m_O151Table[i] = (UInt16)remainder;
                i++;
            }
            while (i < 256);
        }
    }
}
