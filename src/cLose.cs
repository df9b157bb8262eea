/*
 * Animates the lose banner. At count 0 it resets position, alpha and sprite. For counts below 30,
 * Y grows by a shrinking step (20 scaled by 0.92 each count, truncated) while alpha rises by 10.
 */
using System;

namespace Xbox360Game
{
    public class cLose : cMovieAb
    {
        private double yDelta;
        private int yidx;
        public override void update()
        {
            // Applied every third count after the entry phase, the offsets add up to zero, so each
            // pass of the table returns to the same spot. Int32.MinValue marks where the table
            // wraps.
            int[] yMove = new int[] {
                1,1,0,-1,-1,-2,-2,-3,-3,3,3,2,2,Int32.MinValue
            };
            if (!play)
            {
                return;
            }
            if (count == 0)
            {
                X = 0;
                Y = 30;
                Alpha = 0;
                Sprite = (byte)TEX.LOSE;

                yidx = 0;
                yDelta = 20;
            }
            if(count < 30)
            {
                yDelta = yDelta * 0.92;
                Y += (UInt16)yDelta;
                Alpha += 10;
            }else if(count % 3 == 0){
                if(yMove[yidx] == Int32.MinValue)
                {
                    yidx = 0;
                }
                this.y += yMove[yidx];
                yidx++;
            }
            UpdateCount();
        }
    }
}
