/*
 * Counts the set bits of int, uint and ulong values by looking up each 4-bit group in a 16-entry
 * table.
 */
namespace Talnelio.Common
{
    public static class BitsUtils
    {
        private static readonly int[] _bitsCount = new int[16] { 0, 1, 1, 2, 1, 2, 2, 3, 1, 2, 2, 3, 2, 3, 3, 4 };

        public static int GetBitsCount(int n)
        {
            int ret = 0;
            // Consumes one nibble per pass: 179 (0xB3) gives 2 for the 3 plus 3 for the 11, so 5.
            // Zero and negative ints return 0.
            while (n > 0)
            {
                ret += _bitsCount[n % 16];
                n /= 16;
            }
            return ret;
        }

        public static int GetBitsCount(uint n)
        {
            int ret = 0;
            while (n > 0)
            {
                ret += _bitsCount[n % 16];
                n /= 16;
            }
            return ret;
        }

        public static int GetBitsCount(ulong n)
        {
            int ret = 0;
            while (n > 0)
            {
                ret += _bitsCount[n % 16];
                n /= 16;
            }
            return ret;
        }

    }
}
