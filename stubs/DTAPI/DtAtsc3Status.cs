// Stand-in for the DTAPI device library, which is not available here: the demodulator status
// that an attached channel reports.
namespace DTAPI
{
    public class DtAtsc3Status
    {
        /// <summary>
        /// Constellation points (I, Q).
        /// </summary>
        public DtPoint[] Constellation;
        /// <summary>
        /// Impulse response (µs, dB).
        /// </summary>
        public DtPoint[] ImpulseResponse;
        /// <summary>
        /// Transfer function (MHz, dB).
        /// </summary>
        public DtPoint[] TransferFunction;
        public int LdpcIterations;
        public DtPlpInfo[] Plps;
        public int NumSubframes;
    }
}
