namespace StreamXpert
{
    /// <summary>
    /// The analyzer's standard for a device: DVB (also ATSC and ISDB) or ATSC 3.0.
    /// </summary>
    internal enum Mode
    {
        DVB,
        ATSC3
    }
}
