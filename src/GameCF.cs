namespace Xbox360Game
{
    /// <summary>
    /// Input slots read by cKey: HOST never reports a press, P1-P4 are the four pads.
    /// </summary>
    class GameCF
    {
        public enum PLAYER_TYPE : byte
        {
            HOST = 0,
            P1,
            P2,
            P3,
            P4
        }
    }
}
