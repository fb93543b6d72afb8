using System.Text;
using FENRELIX.Code.Helpers;
using Xunit;

namespace FENRELIX.Tests
{
    public class HelperTests
    {
        // Packages and saves are checked with Adler-32; the sum must match the standard one across the NMAX block split.
        [Fact]
        public void Adler32MatchesStandardSums()
        {
            Assert.Equal(0x11E60398u, Adler32.checksum(1, Encoding.ASCII.GetBytes("Wikipedia"), 0, 9));
            // 6000 bytes exceeds NMAX (5552), so the checksum must reduce its sums mid-buffer; the
            // loop below is the plain per-byte definition.
            byte[] big = new byte[6000];
            for (int i = 0; i < big.Length; i++) big[i] = (byte)(i * 7);
            uint a = 1, b = 0;
            foreach (byte x in big) { a = (a + x) % 65521; b = (b + a) % 65521; }
            Assert.Equal((b << 16) | a, Adler32.checksum(1, big, 0, big.Length));
        }
    }
}
