/*
 * Compares and equates strings with OrdinalIgnoreCase, and hashes them with its own per-character
 * mapping. It can serve as a string comparer for hashed collections.
 */
using System;

namespace FENRELIX.Code.Helpers
{
   public class ASCIIStringComparer : StringComparer
    {
      /// <summary>
      /// Indexed by character code. Characters whose code is below the table's length take their
      /// table entry, and all others go through ToLowerInvariant instead.
      /// </summary>
      private readonly char[] _lookupStringL = "---------------------------------!-#$%&-()*+,-./0123456789:;<=>?@abcdefghijklmnopqrstuvwxyz[-]^_`abcdefghijklmnopqrstuvwxyz{|}~-".ToCharArray();

      /// <summary>
      /// One shared instance, since the comparer keeps no state beyond the readonly table.
      /// </summary>
      public static ASCIIStringComparer Default = new ASCIIStringComparer();

      public override int Compare( string x, string y )
      {
         return OrdinalIgnoreCase.Compare( x, y );
      }

      public override bool Equals( string x, string y )
      {
         return OrdinalIgnoreCase.Equals( x, y );
      }

      public override int GetHashCode( string obj )
      {
         // Starts at 23 and, for each character, multiplies by 17 (0x11) and adds the mapped
         // character. The uint arithmetic wraps silently on overflow.
         uint hash = 23;
         for ( int i = 0; i < obj.Length; i++ )
         {
            if( obj[i] < _lookupStringL.Length )
            {
               hash = (hash * 0x11) + (uint)_lookupStringL[(int)(obj[i])];
            }
            else
            {
               hash = ( hash * 0x11 ) + (uint) char.ToLowerInvariant( obj[i] );
            }
         }

         return (int) hash;
      }
    }
}
