/*
 * Checks CircBuf's counts as data wraps past the end of its array, and its refusal of a write
 * larger than the free space. Load and Free count all held or free bytes, while LoadFlat and
 * FreeFlat count only the run up to the array end.
 */
using System;
using System.Linq;
using Xunit;

namespace Atsc3Xpert.Tests
{
    public class CircBufTests
    {
        [Fact]
        public void WritesAndReadsAcrossTheWrap()
        {
            // 12 bytes hold 8.
            CircBuf buf = new CircBuf(12);
            buf.Write(TestData.Bytes(8, 0), 0, 8);
            byte[] read = new byte[8];
            buf.Read(read, 0, 6);
            Assert.Equal(TestData.Bytes(6, 0), read.Take(6).ToArray());
            Assert.Equal(2, buf.Load());
            Assert.Equal(6, buf.Free());
            // Free space up to the array end
            Assert.Equal(4, buf.FreeFlat());

            // Four of these bytes fill indices 8 to 11 and the other two wrap to the start of the
            // array, which is why LoadFlat below gives 6 (indices 6 to 11) while Load gives 8.
            buf.Write(TestData.Bytes(6, 8), 0, 6);
            Assert.Equal(8, buf.Load());
            // Data up to the array end
            Assert.Equal(6, buf.LoadFlat());
            Assert.Equal(0, buf.Free());

            buf.Read(read, 0, 8);
            Assert.Equal(TestData.Bytes(8, 6), read);
            Assert.Equal(0, buf.Load());
            // The write position is now at 2 (8 + 6 = 14, wrapped in 12), so 10 slots reach the
            // array end, yet 8 is expected: the flat count does not exceed Free.
            Assert.Equal(8, buf.FreeFlat());
        }

        [Fact]
        public void RefusesDataThatDoesNotFit()
        {
            CircBuf buf = new CircBuf(12);
            buf.Write(TestData.Bytes(3, 0), 0, 3);

            // With 3 bytes held only 5 are free, so a 6-byte write is refused whole and Load stays
            // 3, with nothing partly written.
            Exception ex = Assert.Throws<Exception>(() => buf.Write(TestData.Bytes(6, 0), 0, 6));
            Assert.Equal("Data does not fit", ex.Message);
            Assert.Equal(3, buf.Load());
        }
    }
}
