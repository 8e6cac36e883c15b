using System;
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
    }
}
