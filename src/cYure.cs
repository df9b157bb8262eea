/*
 * hane returns one value per call from a table that rises from 1 to 21 and falls back to 1. At the
 * Int32.MinValue sentinel it restarts and returns the first value at once, so the 29 values repeat
 * without a gap.
 */
using System;

namespace Xbox360Game
{
    class cYure
    {
        private UInt16 count;
        private int[] yure = new int[] { 
             1, 2, 3, 5, 6, 8, 10, 13, 15, 18, 21, 
            20, 17, 15, 13, 11, 10, 8, 7, 6, 5, 
            5, 4, 4, 3, 3, 2, 2, 1, Int32.MinValue };
        public cYure()
        {
            count = 0;
        }
        public int hane()
        {
            int ret;
            ret = yure[count];
            if (ret == Int32.MinValue)
            {
                ret = yure[0];
                count = 0;
            }
            count++;
            return ret;
        }
    }
}
