// Stand-in for the DTAPI device library, which is not available here: the result codes that
// DemodHandler checks.
namespace DTAPI
{
    public static class DtapiResult
    {
        public const int Ok = 0;
        public const int NoSuchDevice = 1;
        public const int NotAttached = 2;
    }
}
