namespace Atsc3Xpert.Tests
{
    internal static class TestData
    {
        /// <summary>
        /// length bytes counting up from first.
        /// </summary>
        public static byte[] Bytes(int length, byte first)
        {
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++)
                data[i] = (byte)(first + i);
            return data;
        }
    }
}
