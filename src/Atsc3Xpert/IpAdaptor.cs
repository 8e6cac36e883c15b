/*
 * Holds one IP port that the IP-port scan reports: the device serial, the port number, the address
 * and whether the port is a NIC. These are set once in the constructor and only read afterwards,
 * and the port is formatted as text for the output adapter list.
 */
using System.Globalization;
using System.Net;

namespace Atsc3Xpert
{
    /// <summary>
    /// An IP port of a device, as the output adapter list shows it.
    /// </summary>
    public class IpAdaptor
    {
        private long _serial;
        private int _port;
        private IPAddress _ipAddress;
        private bool _isNic;

        public IpAdaptor(long serial, int port, IPAddress ipAddress, bool isNic)
        {
            _serial = serial;
            _port = port;
            _ipAddress = ipAddress;
            _isNic = isNic;
        }

        public long Serial
        {
            get { return _serial; }
        }

        public int Port
        {
            get { return _port; }
        }

        public IPAddress IpAddress
        {
            get { return _ipAddress; }
        }

        public bool IsNic
        {
            get { return _isNic; }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1}:{2})", _ipAddress, _serial, _port);
        }
    }
}
