using System;

namespace Xbox360Game
{
    /// <summary>
    /// 遅延カウンタクラス
    /// </summary>
    public interface IDelayService
    {
        long Count
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Counts down in frames; callers call Dec once per frame and treat false as expired.
    /// </summary>
    class cDelay : IDelayService
    {
        private long count;

        public long Count
        {
            get { return count; }
            set { count = value; }
        }
        /// <summary>
        /// 引数はｍｓ
        /// </summary>
        public void set(UInt16 val)
        {
            // Converts ms to frames at 60 fps, e.g. 500 ms gives 30.
            count = (val * 60) / 1000;
        }
        /// <summary>
        /// decrementを行う。0になっていたらfalseを返す
        /// </summary>
        public bool Dec()
        {
            // Stays at zero rather than going negative, so repeated calls keep returning false.
            if (count != 0)
            {
                count--;
                return true;
            }
            return false;
        }
    }
}
