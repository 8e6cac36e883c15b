// Stand-in for the DTAPI device library, which is not available here: the device and IP-port
// scans. This machine has no receiver, so both find none.
namespace DTAPI
{
    public static class Dtapi
    {
        public static int DeviceScan(out DtDeviceDesc[] devices)
        {
            devices = new DtDeviceDesc[0];
            return DtapiResult.Ok;
        }

        public static int IpPortScan(out DtHwFuncDesc[] ports)
        {
            ports = new DtHwFuncDesc[0];
            return DtapiResult.Ok;
        }
    }
}
