/*
 * Holds the state of one board cell: a kind byte, fine and delta pixel offsets, a delete flag, a
 * water flow amount, a water root flag and an ARGB color. Construction and init_cMap reset the
 * cell to kind 0 with zero offsets and full color, while init_cMap_color resets the color alone.
 */
using System;



namespace Xbox360Game
{
    class cMap : IMapService
    {
        public enum MAP_BLOCK : byte
        {
            /// <summary>
            /// Equals the kind 0 that init_cMap writes, so a freshly reset cell is EMPTY.
            /// </summary>
            EMPTY = 0,
        }

        private byte kind;

        private Int16 fineX;
        private Int16 fineY;
        private Int16 delta_x;				//ヒビ　揺らぎ画像の場所ずれ
        private Int16 delta_y;				//ヒビ　揺らぎ画像の場所ずれ		
        private Boolean delete;				//ヒビ
        private Int16 water_flow;				//滝
        private Byte alpha;					//色		
        private Byte red;					//色		
        private Byte green;				//色		
        private Byte blue;					//色
        private Boolean waterRoot;
        public byte Kind
        {
            get { return kind; }
            set { kind = value; }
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
        public Int16 Delta_x
        {
            get { return delta_x; }
            set { delta_x = value; }
        }
        public Int16 Delta_y
        {
            get { return delta_y; }
            set { delta_y = value; }
        }
        public Boolean Delete
        {
            get { return delete; }
            set { delete = value; }
        }
        public Int16 Water_flow
        {
            get { return water_flow; }
            set { water_flow = value; }
        }
        public Byte Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }
        public Byte Red
        {
            get { return red; }
            set { red = value; }
        }
        public Byte Green
        {
            get { return green; }
            set { green = value; }
        }
        public Byte Blue
        {
            get { return blue; }
            set { blue = value; }
        }
        public Boolean WaterRoot
        {
            get { return waterRoot; }
            set { waterRoot = value; }
        }
        public cMap()
        {
            init_cMap();
        }

        /// <summary>
        /// Sets every channel, alpha included, to its maximum of 255.
        /// </summary>
        public void init_cMap_color()
        {			//色エフェクト設定
            alpha = 255;
            red = 255;
            green = 255;
            blue = 255;
        }

        /// <summary>
        /// Leaves Water_flow and WaterRoot as they are. On a new cell they are 0 and false from the
        /// field defaults.
        /// </summary>
        public void init_cMap()
        {
            kind = 0;

            fineX = 0;
            fineY = 0;
            delta_x = 0;
            delta_y = 0;
            delete = false;
            init_cMap_color();
        }

        /// <summary>
        /// Sets both displacement values in one call; they are stored as given, with no clamping.
        /// </summary>
        public void setDelta(Int16 x, Int16 y)
        {
            delta_x = x;
            delta_y = y;
        }
    }
}
