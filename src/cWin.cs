/*
 * Animates the win banner. At count 0 it resets position, alpha and sprite. For counts below 30, Y
 * grows by a step that starts at 20 and shrinks by 0.92 each count while alpha rises by 10.
 */
using System;

namespace Xbox360Game
{
    public class cWin : cMovieAb
    {
        private double yDelta;
        private int yidx;
        public override void update()
        {
            // Applied on every even count after the entry phase, the offsets add up to zero, so
            // each cycle ends where it began. Int32.MinValue marks where the table wraps.
            int[] yMove = new int[] {
                0,-3,-3,-2,-2,-1,-1,0,1,1,2,2,3,3,Int32.MinValue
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
                Sprite = (byte)TEX.WIN;

                yidx = 0;
                yDelta = 20;
            }
            if (count < 30)
            {
                yDelta = yDelta * 0.92;
                Y += (UInt16)yDelta;
                Alpha += 10;
            }
            else if (count % 2 == 0)
            {
                if (yMove[yidx] == Int32.MinValue)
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
