/*
 * Holds shared game state: the current high score, a ten-entry score table, gamer tags per device
 * slot, mode, trial flag and language.
 */
using Microsoft.Xna.Framework;

namespace Xbox360Game
{
    public class cComData
    {
        public long highScoreNow = (long)DEFAULT.HIGHSCORE1;
        public cHighScore[] highScore = new cHighScore[10];
        public string[] gamerTag = new string[(int)KEY.MAXDEV];

        public byte gameMode;

        public bool trial;
        public int language;

        public cComData()
        {
            // Fills every table slot, so entries start non-null.
            for (int i = 0; i < 10; i++)
            {
                this.highScore[i] = new cHighScore();
            }
        }
    }
}
