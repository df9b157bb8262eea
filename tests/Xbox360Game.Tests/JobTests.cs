using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Xbox360Game.Tests
{
    /// <summary>One test for each job of the game, through Game1 as Program.Main runs it.</summary>
    public class JobTests
    {
        static void Play(Action<Driver, Pad> job)
        {
            GameThread.Run(() =>
            {
                using (Driver d = new Driver())
                {
                    job(d, d.Plug());
                }
            });
        }

        [Fact]
        public void Start_ReachesTitleWithStorageChosen()
        {
            Play((d, pad) =>
            {
                d.ToMenu();
                Assert.Equal(1280, d.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(720, d.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                Assert.True(Driver.Get<bool>(d.Game, "storageComp"));
                Assert.Equal(1000000, d.ComData.highScoreNow);
                Assert.True(File.Exists(d.SaveFile));
            });
        }

        [Fact]
        public void ModeMenu_CursorMovesAndPicks()
        {
            Play((d, pad) =>
            {
                d.ToMenu();
                for (int i = 1; i <= 5; i++)
                {
                    d.Press(pad, Button.Down);
                    Assert.Equal(Math.Min(i, Game1.MODE_UNLOCK), d.ComData.gameMode);
                }
                d.Press(pad, Button.Up);
                Assert.Equal(Game1.MODE_EXIT, d.ComData.gameMode);
                for (int i = 0; i < 4; i++) d.Press(pad, Button.Up);
                Assert.Equal(Game1.MODE_SINGLE, d.ComData.gameMode);
                d.Press(pad, Button.Start);
                d.Until(() => d.Phase == 4);
                Assert.Equal(1, d.Field(0).KeyDevice);
            });
        }

        [Fact]
        public void HighScoreList_OpensOnRB()
        {
            Play((d, pad) =>
            {
                d.ToMenu();
                d.Press(pad, Button.RB);
                Assert.Equal(2, d.SubPhase);
                d.Frames(2);
                Assert.Equal("Nova42", d.ComData.highScore[0].acount);
                Assert.Equal(50000, d.ComData.highScore[9].score);
            });
        }

        [Fact]
        public void Tutorial_PagesForwardBackAndOut()
        {
            Play((d, pad) =>
            {
                d.ToMenu();
                d.Press(pad, Button.RB);
                d.Press(pad, Button.RB);
                Assert.Equal((byte)TITLE.TUTO1 - 2, d.SubPhase);
                for (int page = 2; page <= 6; page++)
                {
                    d.Press(pad, Button.RB);
                    Assert.Equal((byte)TITLE.TUTO1 - 2 + page - 1, d.SubPhase);
                }
                d.Press(pad, Button.LB);
                Assert.Equal((byte)TITLE.TUTO5 - 2, d.SubPhase);
                d.Press(pad, Button.RB);
                d.Press(pad, Button.RB);
                Assert.Equal(1, d.SubPhase);
                d.Press(pad, Button.RB);
                d.Press(pad, Button.RB);
                d.Press(pad, Button.B);
                Assert.Equal(1, d.SubPhase);
            });
        }

        [Fact]
        public void ResetHighScores_TenBacksRestoreAndSave()
        {
            Play((d, pad) =>
            {
                d.ToMenu();
                d.ComData.highScore[0].score = 7;
                d.ComData.highScore[0].acount = "someone";
                d.Press(pad, Button.RB);
                for (int i = 0; i < 9; i++) d.Press(pad, Button.Back);
                Assert.Equal(7, d.ComData.highScore[0].score);
                d.Press(pad, Button.Back);
                Assert.Equal(1000000, d.ComData.highScore[0].score);
                Assert.Equal("Nova42", d.ComData.highScore[0].acount);
                using (BinaryReader r = new BinaryReader(File.OpenRead(d.SaveFile)))
                {
                    Assert.Equal(1000000, r.ReadInt64());
                    Assert.Equal("Nova42", r.ReadString());
                }
            });
        }

        [Fact]
        public void Language_XSwitchesAndJapaneseDraws()
        {
            Play((d, pad) =>
            {
                d.ToMenu();
                d.Press(pad, Button.X);
                Assert.Equal((int)LANGUAGE.JAPANESE, d.ComData.language);
                // Drawing every title page in Japanese throws if a glyph is missing from a font.
                for (int page = 0; page < 8; page++) d.Press(pad, Button.RB);
                d.StartGame(pad, Game1.MODE_SINGLE);
                d.FieldTo(0, cField.PHASE_DIFFICULTY);
                d.Press(pad, Button.A);
                d.FieldTo(0, cField.PHASE_DROP);
                d.Press(pad, Button.Start);
                Assert.True(d.Field(0).pause_flag);
                d.Press(pad, Button.RB);
                d.Frames(2);
                d.Press(pad, Button.X);
                d.Press(pad, Button.Back);
                d.ToMenu();
                d.Press(pad, Button.X);
                Assert.Equal((int)LANGUAGE.ENGLISH, d.ComData.language);
            });
        }
    }
}
