// Stand-in for the DTAPI device library, which is not available here: what the IP-port scan
// reports of one port.
namespace DTAPI
{
    public class DtHwFuncDesc
    {
        public long Serial;
        public int Port;
        /// <summary>
        /// IPv4 address, 4 bytes.
        /// </summary>
        public byte[] IpAddr;
        public bool IsNic;
    }
}
