using System;
using System.Threading;

namespace Xbox360Game
{
    /// <summary>
    /// Falling water piece: board cell (x, y) plus a fine pixel offset toward the next cell; kind 6
    /// and 7 are the two orientations toggled by changeVector.
    /// </summary>
    class cWater : cField
    {
        private byte x;
        private byte y;

        private byte kind;

        private Int16 fineX;
        private Int16 fineY;
        /// <summary>
        /// Sized 6 by 14 to match the board that get_existsTaki scans.
        /// </summary>
        Thread[,] waterThreads = new Thread[6, 14];
        Thread[,] gizmoThreads = new Thread[6, 14];
        public byte turnCount;

        public cWater()
        {
            x = 0;
            y = 0;
            kind = 0;
            fineX = 0;
            fineY = 0;
            turnCount = 0;
        }

        public byte Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        public byte X
        {
            get { return x; }
            set { x = value; }
        }

        public byte Y
        {
            get { return y; }
            set { y = value; }
        }

        public Int16 FineX
        {
            get { return fineX; }
            set { fineX = value; }
        }

        public Int16 FineY
        {
            get { return fineY; }
            set { fineY = value; }
        }

        public void set(byte kind, byte x, byte y)
        {
            this.kind = kind;
            this.x = x;
            this.y = y;
            turnCount = 0;
        }

        /// <summary>
        /// Any kind other than 6 becomes 6, so a piece of another kind is forced into the 6/7 cycle
        /// on its first turn.
        /// </summary>
        public void changeVector()
        {
            if (kind == 6)
            {
                kind = 7;
            }
            else
            {
                kind = 6;
            }
            // turnCount is cleared by set and by moveDown, so it counts turns made since the piece
            // last stepped down.
            turnCount++;
        }

        /// <summary>
        /// Passes -8 as the step and 48 as the span to value_hokan; the cell index and fine offset
        /// are updated by reference, and the result of value_hokan is returned unchanged.
        /// </summary>
        public bool moveLeft()
        {
            if (value_hokan(ref x, ref fineX, 48, -8))
            {
                return true;
            }
            return false;
        }

        public bool moveRight()
        {
            if (value_hokan(ref x, ref fineX, 48, 8))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any downward step resets turnCount, even when value_hokan returns false.
        /// </summary>
        public bool moveDown()
        {
            turnCount = 0;
            if (value_hokan(ref y, ref fineY, 48, 8))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a background thread for the effect on map[x, y]; the thread is not stored or
        /// joined, so the caller cannot wait for it here.
        /// </summary>
        public void gizmo_set(cMap[,] map, byte x, byte y)
        {
            cGizmoThread cGTh = new cGizmoThread(map[x, y]);
            System.Threading.Thread cGTTh = new Thread(cGTh.thd_blo_gizmo);
            cGTTh.Start();
        }

        public void taki_set(cMap[,] map, byte x, byte y)
        {
            cWaterThread taki = new cWaterThread(map[x, y]);
            Thread thd_taki = new Thread(taki.thd_flow_taki);
            // Water_flow is set before the thread starts, so get_existsTaki already reports this
            // cell while the thread is starting up.
            map[x, y].Water_flow = 31;
            thd_taki.Start();
        }

        /// <summary>
        /// Returns true as soon as any cell of the 6 by 14 board has Water_flow above zero; setting
        /// a to 6 ends the outer loop after the inner break.
        /// </summary>
        public bool get_existsTaki(cMap[,] Map)
        {
            bool valReturn = false;
            for (byte a = 0; a < 6; a++)
            {
                for (byte b = 0; b < 14; b++)
                {
                    if (Map[a, b].Water_flow > 0)
                    {
                        valReturn = true;
                        a = 6;
                        break;
                    }
                }
            }
            return valReturn;
        }
    }
}
