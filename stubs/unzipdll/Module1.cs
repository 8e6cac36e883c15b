// Stand-in for the unzipdll assembly, which is not available here. It holds only the member that
// DVBDECWRAPPER's DvbDec uses: the serial kept by DvbDec.SaveLicensedObj.
namespace unzipdll
{
    public static class Module1
    {
        public static long ax;
    }
}
