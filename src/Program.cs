namespace Xbox360Game
{
#if WINDOWS || BOARD
    static class Program
    {
        /// <summary>
        /// メイン エントリ ポイントです。
        /// </summary>
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
#endif
}
