namespace Atsc3Xpert
{
    /// <summary>
    /// What a recording holds and how: pcap with an Ethernet or IP-raw link type, or a raw MPEG-TS
    /// file.
    /// </summary>
    public enum RecordFormatType
    {
        ALP_ETHERNET,
        ALP_IPRAW,
        ROUTE_MMT_ETHERNET,
        ROUTE_MMT_IPRAW,
        MPEG_TS
    }
}
