using System;
using System.Threading;

namespace Xbox360Game
{
    /// <summary>
    /// Falling water piece: board cell (x, y) plus a fine pixel offset toward the next cell; kinds
    /// MAP_WATER_LEFT and MAP_WATER_RIGHT are the two orientations toggled by changeVector.
    /// </summary>
    class cWater : cField
    {
        private byte x;
        private byte y;

        private byte kind;

        private Int16 fineX;
        private Int16 fineY;
        /// <summary>
        /// Sized MAPSIZE_X by MAPSIZE_Y to match the board that get_existsTaki scans.
        /// </summary>
        Thread[,] waterThreads = new Thread[MAPSIZE_X, MAPSIZE_Y];
        Thread[,] gizmoThreads = new Thread[MAPSIZE_X, MAPSIZE_Y];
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
        /// Any kind other than MAP_WATER_LEFT becomes MAP_WATER_LEFT, so a piece of another kind is
        /// forced into the left/right cycle on its first turn.
        /// </summary>
        public void changeVector()
        {
            if (kind == MAP_WATER_LEFT)
            {
                kind = MAP_WATER_RIGHT;
            }
            else
            {
                kind = MAP_WATER_LEFT;
            }
            // turnCount is cleared by set and by moveDown, so it counts turns made since the piece
            // last stepped down.
            turnCount++;
        }

        /// <summary>
        /// Passes -8 as the step and CHARA_SIZE as the span to value_hokan; the cell index and fine
        /// offset are updated by reference, and the result of value_hokan is returned unchanged.
        /// </summary>
        public bool moveLeft()
        {
            if (value_hokan(ref x, ref fineX, CHARA_SIZE, -8))
            {
                return true;
            }
            return false;
        }

        public bool moveRight()
        {
            if (value_hokan(ref x, ref fineX, CHARA_SIZE, 8))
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
            if (value_hokan(ref y, ref fineY, CHARA_SIZE, 8))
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
            cGizmoThread gizmo = new cGizmoThread(map[x, y]);
            Thread thd_gizmo = new Thread(gizmo.thd_blo_gizmo);
            thd_gizmo.Start();
        }

        public void taki_set(cMap[,] map, byte x, byte y)
        {
            cWaterThread taki = new cWaterThread(map[x, y]);
            Thread thd_taki = new Thread(taki.thd_flow_taki);
            // Water_flow is set before the thread starts, so get_existsTaki already reports this
            // cell while the thread is starting up.
            map[x, y].Water_flow = TAKI_NUM_1;
            thd_taki.Start();
        }

        /// <summary>
        /// Returns true as soon as any cell of the board has Water_flow above zero; setting a to
        /// MAPSIZE_X ends the outer loop after the inner break.
        /// </summary>
        public bool get_existsTaki(cMap[,] Map)
        {
            bool valReturn = false;
            for (byte a = 0; a < MAPSIZE_X; a++)
            {
                for (byte b = 0; b < MAPSIZE_Y; b++)
                {
                    if (Map[a, b].Water_flow > 0)
                    {
                        valReturn = true;
                        a = MAPSIZE_X;
                        break;
                    }
                }
            }
            return valReturn;
        }
    }
}
