namespace Atsc3Xpert
{
    /// <summary>
    /// The demodulator's output format, in the order of the window's output format list.
    /// </summary>
    public enum OutFormatType
    {
        ALP,
        ROUTE_MMT,
        IP_PAYLOAD,
        MPEG_TS
    }
}
