/*
 * End-to-end tests of the game's jobs. Each test drives a fresh Game1 through a Driver with
 * virtual pads and reads its state back by reflection, or from the save file. Play covers the
 * common case: one Driver and one plugged pad, built and disposed on the game thread, so the job
 * only presses buttons, waits for phases and asserts. Tests that need two pads, or two runs over
 * one save folder, call GameThread.Run themselves. Each Driver starts in a new temporary save
 * folder, so the default high score table is the first one it sees.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Xbox360Game.Tests
{
    /// <summary>One test for each job of the game, through Game1 as Program.Main runs it.</summary>
    public class JobTests
    {
        /// <summary>
        /// The pad is plugged before job runs and unplugged by the Driver's Dispose, even when an
        /// assertion fails.
        /// </summary>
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
                // The title comes up at 1280 by 720, with a storage device chosen and the save
                // file already written. The current best is the top of the default table.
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
                // The cursor starts on the first mode and moves one per Down, stopping at
                // MODE_UNLOCK. From there one Up reaches MODE_EXIT, and four more bring it back to
                // MODE_SINGLE.
                for (int i = 1; i <= 5; i++)
                {
                    d.Press(pad, Button.Down);
                    Assert.Equal(Math.Min(i, Game1.MODE_UNLOCK), d.ComData.gameMode);
                }
                d.Press(pad, Button.Up);
                Assert.Equal(Game1.MODE_EXIT, d.ComData.gameMode);
                for (int i = 0; i < 4; i++) d.Press(pad, Button.Up);
                Assert.Equal(Game1.MODE_SINGLE, d.ComData.gameMode);
                // Start picks the mode just as A does, and the field takes the picking pad as its
                // key device 1.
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
                // RB opens the list as sub-phase 2. The two extra frames let it settle before the
                // table is read.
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
                // The first RB opens the high score list and the second opens tutorial page 1. The
                // asserts take the tutorial's sub-phases as the TITLE values less 2.
                Assert.Equal((byte)TITLE.TUTO1 - 2, d.SubPhase);
                for (int page = 2; page <= 6; page++)
                {
                    d.Press(pad, Button.RB);
                    Assert.Equal((byte)TITLE.TUTO1 - 2 + page - 1, d.SubPhase);
                }
                // LB steps back from page 6 to page 5. Two RBs then go through page 6 and out to
                // the menu.
                d.Press(pad, Button.LB);
                Assert.Equal((byte)TITLE.TUTO5 - 2, d.SubPhase);
                d.Press(pad, Button.RB);
                d.Press(pad, Button.RB);
                Assert.Equal(1, d.SubPhase);
                d.Press(pad, Button.RB);
                d.Press(pad, Button.RB);
                // B leaves the tutorial from page 1 straight back to the menu.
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
                // Nine Backs on the list change nothing; the tenth restores the default table and
                // saves it.
                for (int i = 0; i < 9; i++) d.Press(pad, Button.Back);
                Assert.Equal(7, d.ComData.highScore[0].score);
                d.Press(pad, Button.Back);
                Assert.Equal(1000000, d.ComData.highScore[0].score);
                Assert.Equal("Nova42", d.ComData.highScore[0].acount);
                using (BinaryReader r = new BinaryReader(File.OpenRead(d.SaveFile)))
                {
                    // The file starts with the first entry as a 64-bit score followed by a
                    // length-prefixed name.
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
                // RB and X are pressed on the pause screen in Japanese. Back then leaves play, as
                // the ToMenu after it requires.
                d.Press(pad, Button.RB);
                d.Frames(2);
                d.Press(pad, Button.X);
                d.Press(pad, Button.Back);
                d.ToMenu();
                // X toggles the language back to English.
                d.Press(pad, Button.X);
                Assert.Equal((int)LANGUAGE.ENGLISH, d.ComData.language);
            });
        }

        [Fact]
        public void SaveAndLoad_TableIsReadBackAtStartAndOnY()
        {
            GameThread.Run(() =>
            {
                string root;
                using (Driver d = new Driver())
                {
                    Pad pad = d.Plug();
                    d.ToMenu();
                    cHighScore mine = new cHighScore();
                    mine.score = 2000000;
                    mine.acount = "Tester";
                    // Saving a table with a 2000000 entry puts that entry first, both in the table
                    // and in the file.
                    Driver.Call(d.Game, "saveHighScore", d.ComData.highScore, mine);
                    d.ComData.highScore[0].acount = "not saved";
                    // The in-memory name is changed first, so seeing the saved name after Y proves
                    // that Y reloaded the file.
                    d.Press(pad, Button.Y);
                    d.ToMenu();
                    Assert.Equal("Tester", d.ComData.highScore[0].acount);
                    root = d.SaveRoot;
                }
                // A second game on the same folder loads the saved table at start, and its current
                // best follows the saved top score.
                using (Driver d = new Driver(root))
                {
                    d.Plug();
                    d.ToMenu();
                    Assert.Equal("Tester", d.ComData.highScore[0].acount);
                    Assert.Equal("Nova42", d.ComData.highScore[1].acount);
                    Assert.Equal(2000000, d.ComData.highScoreNow);
                    Assert.True(Driver.Get<bool>(d.Game, "storageComp"));
                }
            });
        }

        /// <summary>Starts a one-player game on the given difficulty and waits for the first piece.</summary>
        static cField OnePlayer(Driver d, Pad pad, int ups = 1)
        {
            d.StartGame(pad, Game1.MODE_SINGLE);
            d.FieldTo(0, cField.PHASE_DIFFICULTY);
            // Difficulty is chosen by Up presses from the default. The piece test shows that the
            // default is one Up below HARD, so one Up picks EASY.
            for (int i = 0; i < ups; i++) d.Press(pad, Button.Up);
            d.Press(pad, Button.A);
            d.FieldTo(0, cField.PHASE_DROP);
            return d.Field(0);
        }

        /// <summary>Makes the piece all blocks over two rows that it fills when it lands.</summary>
        static void FillUnderPiece(cField f)
        {
            // All four cells become blocks. Rows 12 and 13 are filled except in the piece's two
            // columns, so the piece completes both rows when it lands there.
            for (int i = 0; i < 4; i++) f.drop.now[i] = cField.MAP_BLOCK;
            for (int c = 0; c < cField.MAPSIZE_X; c++)
            {
                if (c == f.drop.objX[0] || c == f.drop.objX[1]) continue;
                f.map[c, 12].Kind = cField.MAP_BLOCK;
                f.map[c, 13].Kind = cField.MAP_BLOCK;
            }
        }

        /// <summary>Stacks the spawn columns to the top, so the piece cannot come down.</summary>
        static void TopOut(cField f)
        {
            // Row 0 is left open while columns 2 and 3 are filled below it, so the next piece has
            // nowhere to fall.
            for (int y = 1; y < cField.MAPSIZE_Y; y++)
            {
                f.map[2, y].Kind = cField.MAP_BLOCK;
                f.map[3, y].Kind = cField.MAP_BLOCK;
            }
        }

        [Fact]
        public void OnePlayer_PieceMovesRotatesAndRowsClear()
        {
            Play((d, pad) =>
            {
                d.StartGame(pad, Game1.MODE_SINGLE);
                cField f = d.Field(0);
                d.FieldTo(0, cField.PHASE_DIFFICULTY);
                // From the default, Down selects HARD, and two Ups go back past the default to
                // EASY.
                d.Press(pad, Button.Down);
                Assert.Equal((ushort)DIFFICULTY.HARD, f.score.Difficulty);
                d.Press(pad, Button.Up);
                d.Press(pad, Button.Up);
                Assert.Equal((ushort)DIFFICULTY.EASY, f.score.Difficulty);
                d.Press(pad, Button.A);
                d.Frames(2);
                // The first movie plays when play begins, and the field starts at level 1.
                Assert.True(Driver.Get<cMovieAb[]>(f, "movie")[0].Play);
                d.FieldTo(0, cField.PHASE_DROP);
                Assert.Equal(1, f.score.Level);

                byte x = f.drop.objX[0];
                // Holding Left for a single frame moves the piece exactly one column.
                d.Press(pad, Button.Left, 1);
                Assert.Equal(x - 1, f.drop.objX[0]);
                byte[] was = (byte[])f.drop.now.Clone();
                d.Press(pad, Button.A);
                // A rotates the cells by the permutation shown: the new cell 0 is old cell 1, and
                // so on.
                Assert.Equal(new byte[] { was[1], was[3], was[0], was[2] }, f.drop.now);

                // Landing clears both rows, and the field is empty.
                FillUnderPiece(f);
                // Holding Down drops the piece onto the prepared rows. Two lines score 1000 +
                // 1500, and the empty field adds the 50000 all clear bonus.
                pad.Set(Button.Down, true);
                d.Until(() => f.score.Score > 0);
                pad.Set(Button.Down, false);
                Assert.Equal(1000 + 1500 + 50000, f.score.Score);
                Assert.False(f.get_existsField(cField.MAP_BLOCK));
            });
        }

        [Fact]
        public void GameOver_RankedScoreTakesTheEnteredName()
        {
            Play((d, pad) =>
            {
                cField f = OnePlayer(d, pad);
                // Both the score and the displayed score are set to 600000, so the result ranks
                // second in the default table.
                Driver.Set(f.score, "score", 600000L);
                Driver.Set(f.score, "score_for_draw", 600000L);
                TopOut(f);
                // Sub-phase 3 of a loss, with its delay run out, is where the result waits for
                // name entry. The name is still noname at that point.
                d.Until(() => Driver.FieldPhase(f) == cField.PHASE_GAMEEND_LOSE && Driver.Get<byte>(f, "subPhase") == 3
                    && Driver.Get<cDelay>(f, "delay").Count == 0);
                Assert.True(Driver.Get<cMovieAb[]>(f, "movie")[1].Play);
                Assert.Equal(90, f.map[0, cField.MAPSIZE_Y_1].Red);
                Assert.Equal("noname", d.ComData.gamerTag[1]);

                // Name entry reads lines from standard input. The first line is refused for its
                // character outside the allowed set, and the second is taken.
                Console.SetIn(new StringReader("bad name!\nTester\n"));
                d.Press(pad, Button.Y);
                d.Until(() => d.ComData.gamerTag[1] == "Tester" && !Guide.IsVisible);
                // A enters the ranked result, and the old second place moves down to third. The
                // file's second record holds the new entry.
                d.Press(pad, Button.A);
                Assert.Equal("Tester", d.ComData.highScore[1].acount);
                Assert.Equal(600000, d.ComData.highScore[1].score);
                Assert.Equal("Pebble88", d.ComData.highScore[2].acount);
                using (BinaryReader r = new BinaryReader(File.OpenRead(d.SaveFile)))
                {
                    r.ReadInt64();
                    r.ReadString();
                    Assert.Equal(600000, r.ReadInt64());
                    Assert.Equal("Tester", r.ReadString());
                }

                // A second A restarts at difficulty selection with the score back at zero.
                d.Press(pad, Button.A);
                d.Until(() => Driver.FieldPhase(f) == cField.PHASE_DIFFICULTY);
                Assert.Equal(0, f.score.Score);
            });
        }

        [Fact]
        public void Pause_StopsPlayLowersMusicAndLeaves()
        {
            Play((d, pad) =>
            {
                cField f = OnePlayer(d, pad);
                d.Press(pad, Button.Start);
                Assert.True(f.pause_flag);
                // Pausing lowers the music to 0.3. Thirty paused frames leave the piece where it
                // was, and A resumes at full volume.
                Assert.Equal(0.3f, Driver.Get<float>(d.Sound, "volume_audioCategory"));
                byte y = f.drop.objY[0];
                short fine = f.drop.fineY;
                d.Frames(30);
                Assert.Equal(y, f.drop.objY[0]);
                Assert.Equal(fine, f.drop.fineY);
                d.Press(pad, Button.A);
                Assert.False(f.pause_flag);
                Assert.Equal(1.0f, Driver.Get<float>(d.Sound, "volume_audioCategory"));
                // Start pauses again, and B leaves play for the title.
                d.Press(pad, Button.Start);
                d.Press(pad, Button.B);
                d.ToMenu();
            });
        }

        [Fact]
        public void CoOp_SecondPadJoinsWithItsOwnField()
        {
            GameThread.Run(() =>
            {
                using (Driver d = new Driver())
                {
                    Pad one = d.Plug();
                    Pad two = d.Plug();
                    d.ToMenu();
                    // One Down picks the two-pad mode, which waits at sub-phase 9 for a second
                    // player. Another A from pad one does not count as joining; Start from pad two
                    // does.
                    d.Press(one, Button.Down);
                    d.Press(one, Button.A);
                    Assert.Equal(9, d.SubPhase);
                    d.Press(one, Button.A);
                    Assert.Equal(9, d.SubPhase);
                    d.Press(two, Button.Start);
                    d.Until(() => d.Phase == 4);
                    cField f0 = d.Field(0), f1 = d.Field(1);
                    Assert.Equal(1, f0.KeyDevice);
                    Assert.Equal(2, f1.KeyDevice);
                    Assert.Equal(657, Driver.Get<int>(f1, "px"));
                    // Each field runs on its own: field 1 reaches play while field 0 still waits
                    // at difficulty selection.
                    d.FieldTo(1, cField.PHASE_DIFFICULTY);
                    d.Press(two, Button.A);
                    d.FieldTo(1, cField.PHASE_DROP);
                    Assert.Equal(cField.PHASE_DIFFICULTY, Driver.FieldPhase(f0));
                }
            });
        }

        [Fact]
        public void Versus_ClearsAreSentAndToppingOutLoses()
        {
            GameThread.Run(() =>
            {
                using (Driver d = new Driver())
                {
                    Pad one = d.Plug();
                    Pad two = d.Plug();
                    d.StartGame(one, Game1.MODE_VS, two);
                    cField f0 = d.Field(0), f1 = d.Field(1);
                    d.Frames(2);
                    // Versus starts both fields at the ready-go wait, not at difficulty selection.
                    Assert.Equal(cField.PHASE_READY_GO_WAIT, Driver.FieldPhase(f0));
                    d.FieldTo(0, cField.PHASE_DROP);
                    d.FieldTo(1, cField.PHASE_DROP);

                    // Clearing two rows on field 0 sends one row of stock to field 1.
                    FillUnderPiece(f0);
                    one.Set(Button.Down, true);
                    d.Until(() => Driver.Get<byte>(f1, "stock_block") == 1);
                    one.Set(Button.Down, false);

                    TopOut(f1);
                    // Topping out field 1 makes field 0 win. Each side's result movie plays, and A
                    // restarts both fields with the stock emptied.
                    d.Until(() => Driver.FieldPhase(f0) == cField.PHASE_GAMEEND_WIN && Driver.Get<byte>(f0, "subPhase") == 4);
                    Assert.Equal(cField.PHASE_GAMEEND_LOSE, Driver.FieldPhase(f1));
                    Assert.True(Driver.Get<cMovieAb[]>(f0, "movie")[2].Play);
                    Assert.True(Driver.Get<cMovieAb[]>(f1, "movie")[1].Play);
                    d.Press(one, Button.A);
                    d.Until(() => Driver.FieldPhase(f0) == cField.PHASE_READY_GO_WAIT && Driver.FieldPhase(f1) == cField.PHASE_READY_GO_WAIT);
                    Assert.Equal(0, Driver.Get<byte>(f1, "stock_block"));
                }
            });
        }

        [Fact]
        public void MusicSelect_TrialKeepsTrackFullVersionCycles()
        {
            Play((d, pad) =>
            {
                d.StartGame(pad, Game1.MODE_SINGLE);
                d.Press(pad, Button.RB);
                // In trial mode, RB shows a track name but the music stays on track 1.
                Assert.Equal(1, d.Game.bgmKind);
                Assert.True(d.Field(0).bgmStringFrm > 0);
                Guide.SimulateTrialMode = false;
                try
                {
                    // With trial off, RB and LB change the track. Two LBs go from 2 to 0 and a
                    // third wraps round to 3.
                    d.Press(pad, Button.RB);
                    Assert.Equal(2, d.Game.bgmKind);
                    Assert.Equal(2, d.Sound.BgmKind);
                    d.Press(pad, Button.LB);
                    d.Press(pad, Button.LB);
                    Assert.Equal(0, d.Sound.BgmKind);
                    d.Press(pad, Button.LB);
                    Assert.Equal(3, d.Game.bgmKind);
                }
                finally
                {
                    // Trial simulation is static and shared by later tests, so it is put back even
                    // when an assertion fails.
                    Guide.SimulateTrialMode = true;
                }
            });
        }

        [Fact]
        public void Trial_UnlockNeedsALiveAccountAndNothingUnlocks()
        {
            Play((d, pad) =>
            {
                d.ToMenu();
                Assert.True(d.ComData.trial);
                // Four Downs reach MODE_UNLOCK. Console output is captured while it is picked, so
                // the message it prints can be checked.
                for (int i = 0; i < 4; i++) d.Press(pad, Button.Down);
                Assert.Equal(Game1.MODE_UNLOCK, d.ComData.gameMode);
                TextWriter console = Console.Out;
                StringWriter shown = new StringWriter();
                Console.SetOut(shown);
                try
                {
                    d.Press(pad, Button.A);
                    d.Until(() => d.Phase == 6);
                    d.ToMenu();
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("Please retry on Xbox Live account.", shown.ToString());
                // The game stays in trial after the failed unlock.
                Assert.True(d.ComData.trial);
                d.StartGame(pad, Game1.MODE_SINGLE);
                Assert.NotEqual(8, Driver.Get<short>(d.Game, "backImg"));
            });
        }

        [Fact]
        public void Exit_ClosesTheGame()
        {
            Play((d, pad) =>
            {
                bool closed = false;
                d.Game.Exiting += (s, e) => closed = true;
                d.ToMenu();
                // Three Downs reach the exit mode, and picking it raises Exiting.
                for (int i = 0; i < 3; i++) d.Press(pad, Button.Down);
                d.Press(pad, Button.A);
                d.Until(() => closed);
            });
        }

        [Fact]
        public void Sound_EveryCuePlaysAndMusicFollowsTheGame()
        {
            Play((d, pad) =>
            {
                cField f = OnePlayer(d, pad);
                cSound s = d.Sound;
                Microsoft.Xna.Framework.Audio.Cue bgm = Driver.Get<Microsoft.Xna.Framework.Audio.Cue>(s, "bgmCue");
                // Play starts with the chinju music cue, which is checked to be playing.
                Assert.Equal("gz_bgm_chinju", bgm.Name);
                Assert.True(bgm.IsPlaying);

                // Every sound effect method is called once, so a missing cue name would throw
                // here. bgmPlay(3) then switches to the jazz cue.
                s.title_select(64); s.title_start(64); s.readygo(64); s.starAppear(48); s.starDrop();
                s.water_start(80); s.water_end(80); s.dropMove(64); s.dropRoll(64); s.drop(64); s.getStar(64);
                s.set_delete_block(); s.delete_block(64); s.gizmo_blow(64); s.erase_block(64);
                s.comboBonus(64, 2); s.comboBonus(64, 3); s.AllClearBonus(64); s.HighScore(64);
                s.pause(64, true); s.stock_block(64); s.stock_gizmo(64); s.win(64); s.lose(64);
                s.panUpdate();
                s.bgmChange();
                s.bgmPlay(3);
                Assert.Equal("gz_bgm_jazz", Driver.Get<Microsoft.Xna.Framework.Audio.Cue>(s, "bgmCue").Name);
                Assert.True(Driver.Get<Microsoft.Xna.Framework.Audio.Cue>(s, "seCue").IsPlaying);

                // Leaving play for the title stops the music cue.
                d.Press(pad, Button.Start);
                d.Press(pad, Button.B);
                d.ToMenu();
                Assert.True(Driver.Get<Microsoft.Xna.Framework.Audio.Cue>(s, "bgmCue").IsStopped);
            });
        }
    }
}
