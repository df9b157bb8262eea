/*
 * Base class for frame-counted animations, holding a position, a clamped alpha, a sprite number,
 * and a play flag with a counter. start sets play, zeroes the count and calls the subclass update
 * once. UpdateCount advances the count only while playing, and stop halts counting but keeps the
 * count.
 */
using System;
using Microsoft.Xna.Framework;


namespace Xbox360Game
{
    public abstract class cMovieAb
    {
        protected Int64 x;
        protected Int64 y;
        protected Int16 alpha;
        protected Int64 sprite;
        protected Boolean play;
        protected Int64 count;

        public abstract void update();

        public Int64 X
        {
            get { return x; }
            set { x = value; }
        }

        public Int64 Y
        {
            get { return y; }
            set { y = value; }
        }

        public Int16 Alpha
        {
            get { return alpha; }
            set
            {
                // Clamps the value to 0..255; for example, 300 stores 255 and -20 stores 0.
                if (value > 255)
                {
                    alpha = 255;
                }
                else if (value < 0)
                {
                    alpha = 0;
                }
                else
                {
                    alpha = value;
                }
            }
        }

        public Int64 Sprite
        {
            get { return sprite; }
            set { sprite = value; }
        }

        public Boolean Play
        {
            get { return play; }
            set { play = value; }
        }

        public Int64 Count
        {
            get { return count; }
            set { count = value; }
        }

        /// <summary>
        /// play is not assigned here, so it starts false, and count stays at 0 until start is
        /// called.
        /// </summary>
        protected cMovieAb()
        {
            x = 0;
            y = 0;
            alpha = 0;
            sprite = 0;
            count = 0;
        }

        public void UpdateCount()
        {
            if (play)
            {
                count++;
            }
        }

        /// <summary>
        /// count is zeroed before update, so the subclass sees frame 0 on this first call.
        /// </summary>
        public void start()
        {
            play = true;
            count = 0;
            update();
        }

        public void stop()
        {
            play = false;
        }
    }
}
