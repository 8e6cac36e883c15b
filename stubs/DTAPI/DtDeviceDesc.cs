// Stand-in for the DTAPI device library, which is not available here: what the device scan
// reports of one receiver.
namespace DTAPI
{
    public class DtDeviceDesc
    {
        public long Serial;
        public string TypeName;
    }
}
