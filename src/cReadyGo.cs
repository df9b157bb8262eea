/*
 * Plays the READY then GO banner, timed by count. On the READY sprite, every even count adds the
 * next entry of a looping offset table to Y. Once GO is shown, position is pinned to 50, 250.
 */
using System;

namespace Xbox360Game
{
    public class cReadyGo : cMovieAb
    {
        byte yidx;
        public override void update()
        {
            // The offsets add up to zero, so the bobbing never drifts, and Int32.MinValue marks
            // where the table wraps.
            int[] y_move = new int[] {
                -3,-3,-2,-2,-1,-1,0,1,1,2,2,3,3,2,2,1,1,0,-1,-1,-2,-2,Int32.MinValue
            };
            if (!play)
            {
                return;
            }
            if (count == 0)
            {
                yidx = 0;
                X = 20;
                Y = 250;
                Alpha = 0;
                Sprite = (byte)TEX.READY;
            }
            if (Sprite == (int)TEX.READY)
            {
                if (count % 2 == 0)
                {
                    if (y_move[yidx] == Int32.MinValue)
                    {
                        yidx = 0;
                    }
                    this.Y += y_move[yidx++];
                }
            }
            else
            {
                X = 50;
                Y = 250;
            }

            // Timeline: alpha rises by 10 per count below 60. It falls by 50 per count from 180 to
            // 184, then rises by 50 from 185 to 189, when the sprite switches to GO. It falls by
            // 20 per count from 215 to 229, and stop is called once count exceeds 231.
            if (count < 60)
            {
                Alpha += 10;
            }
            else if (count >= 180)
            {
                if (count < 185)
                {
                    Alpha -= 50;
                }
                else if (count < 190)
                {
                    Alpha += 50;
                    Sprite = (byte)TEX.GO;
                }
                else if(count >= 215){
                    if (count < 230)
                    {
                        Alpha -= 20;
                    }else{
                        if (count > 231)
                        {
                            stop();
                        }
                    }
                }
            }
            UpdateCount();
        }
    }
}
