// Stand-in for the DTAPI device library, which is not available here: a receiver. No serial is
// present on this machine, so attaching answers no such device and the device stays unattached.
namespace DTAPI
{
    public class DtDevice
    {
        public int AttachToSerial(long serial)
        {
            return DtapiResult.NoSuchDevice;
        }

        public int Detach()
        {
            return DtapiResult.NotAttached;
        }
    }
}
