// Stand-in for the DTAPI device library, which is not available here: one point of a status
// curve or of the constellation.
namespace DTAPI
{
    public class DtPoint
    {
        public double X;
        public double Y;
    }
}
