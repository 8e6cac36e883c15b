// Stand-in for the DTAPI device library, which is not available here: one PLP in the status.
namespace DTAPI
{
    public class DtPlpInfo
    {
        public int PlpId;
        public string FecType;
        public string CodeRate;
    }
}
