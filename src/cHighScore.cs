/*
 * One high-score entry: a score and its account string.
 */
namespace Xbox360Game
{
    public class cHighScore
    {
        public long score;
        public string acount;

        public void scoreCopy(cHighScore a)
        {
            // A null source leaves this entry unchanged.
            if (a == null)
                return;
            else
            {
                this.score = a.score;
                this.acount = a.acount;
            }
        }
    }
}
