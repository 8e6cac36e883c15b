// Stand-in for the DTAPI device library, which is not available here: the input channel of a
// receiver port. No receiver is present, so attaching answers no such device and every call on
// the unattached channel answers not attached.
namespace DTAPI
{
    public class DtInpChannel
    {
        public int AttachToPort(DtDevice device, int port)
        {
            return DtapiResult.NoSuchDevice;
        }

        public int Detach()
        {
            return DtapiResult.NotAttached;
        }

        /// <summary>
        /// Bandwidth in MHz and maximum LDPC iterations; 0 keeps the device's default.
        /// </summary>
        public int SetDemodControl(int bandwidth, bool koreanMode, int maxLdpcIterations)
        {
            return DtapiResult.NotAttached;
        }

        public int SetOutputFormat(int format)
        {
            return DtapiResult.NotAttached;
        }

        public int SetPlpSelection(bool allPlps, int plpId)
        {
            return DtapiResult.NotAttached;
        }

        public int SetTxIdMode(bool enable, int txId)
        {
            return DtapiResult.NotAttached;
        }

        public int Tune(long frequency)
        {
            return DtapiResult.NotAttached;
        }

        /// <summary>
        /// Reads one packet, waiting at most 100 ms; a timeout gives 0 bytes.
        /// </summary>
        public int Read(byte[] buf, out int numBytes)
        {
            numBytes = 0;
            return DtapiResult.NotAttached;
        }

        public int GetStatus(out DtAtsc3Status status)
        {
            status = null;
            return DtapiResult.NotAttached;
        }
    }
}
