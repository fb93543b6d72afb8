/*
 * Computes the standard Adler-32 checksum over a slice of a byte array. It can resume from an
 * earlier result, so a stream can be summed in several calls. Two running sums are kept: s1 adds
 * each byte, and s2 adds each new value of s1. Both are reduced modulo BASE after every block of
 * at most NMAX bytes, and the result packs s2 into the high 16 bits and s1 into the low 16 bits.
 */
namespace FENRELIX.Code.Helpers
{
   public static class Adler32
   {
      const int BASE = 65521; /* largest prime smaller than 65536 */

      /*
      NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1
      */
      const int NMAX = 5552;

      /// <summary>
      /// Pass 1 as adler to start a new checksum, or a previous return value to continue one.
      /// Example: adler 1 with the single byte 10 gives s1 = 1+10 = 11 and s2 = 0+11 = 11, so the
      /// result is 0x000B000B. A null buf returns 1 whatever adler was. With len of 0 or less,
      /// adler's two halves are returned unchanged.
      /// </summary>
      public static uint checksum( uint adler, byte[] buf, int index, int len )
      {
         if( buf == null ) return 1;

         // Unpacks the running sums from the low and high 16-bit halves of the earlier checksum.
         long s1 = adler & 0xffff;
         long s2 = ( adler >> 16 ) & 0xffff;
         int k;

         while( len > 0 )
         {
            // Takes at most NMAX bytes before the next modulo, so each block stays within the
            // bound in the comment above.
            k = len < NMAX ? len : NMAX;
            len -= k;
            // Unrolled to 16 bytes per pass. The do-while below handles the 0 to 15 bytes left in
            // the block.
            while( k >= 16 )
            {
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;
               s1 += ( buf[index++] & 0xFF );
               s2 += s1;

               k -= 16;
            }

            if( k != 0 )
            {
               do
               {
                  s1 += ( buf[index++] & 0xFF );
                  s2 += s1;
               } while( --k != 0 );
            }

            // Reducing after every block keeps both sums below BASE as they enter the next block.
            s1 %= BASE;
            s2 %= BASE;
         }

         return (uint)( ( s2 << 16 ) | s1 );
      }
   }
}
