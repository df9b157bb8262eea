/*
 * Holds the flags and counters passed between game steps, such as winner, busted gizmo and block
 * counts, pause state, restart, high-score update and keyboard state. The constructor calls clear,
 * which sets each field back to false or 0.
 */
namespace Xbox360Game
{
    class cMsg
    {
        public bool winner;
        public byte gizmo;
        public byte block;
        public bool pause;      //描画用
        public bool pause_flag; //判定用
        public bool restart;
        public byte UpdateHighScore;
        public bool KeyBoardOn;
        public bool KeyBoardComp;

        public cMsg()
        {
            clear();
        }

        public void clear()
        {
            winner = false;
            gizmo = 0;
            block = 0;
            pause = false;
            pause_flag = false;
            restart = false;
            UpdateHighScore = 0;
            KeyBoardOn = false;
            KeyBoardComp = false;
        }
    }
}
