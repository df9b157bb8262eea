/*
 * Tests the game's rules on its own classes and private steps, mostly without a running game.
 * Score sums are checked on a bare cScore. Map rules run on a field built by NewField, whose
 * phases RunPhase drives by calling the step method until the phase moves on. Input, saving, name
 * entry and background rules need a live Game1, so those tests create a Driver on the game thread.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Xbox360Game.Tests
{
    /// <summary>The rules the jobs rest on, through the game's own classes.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Builds a field with no game behind it and a fresh common-data object put into its
        /// private ComData, so rule tests can change the map and score directly and call phase
        /// steps without running frames.
        /// </summary>
        static cField NewField()
        {
            cField f = new cField(null);
            Driver.Set(f, "ComData", new cComData());
            return f;
        }

        /// <summary>Runs one of the field's phases, as its Update would, until it moves on.</summary>
        static void RunPhase(cField f, byte phase, string step)
        {
            // Forces the field into the phase with sub-phase 0, as if the phase had just begun.
            // Then the step method is called until the field's mainPhase changes, up to 3000
            // calls, with a 2 ms sleep between them. A phase that never ends fails the NotEqual
            // assertion instead of hanging the test.
            Driver.Set(f, "mainPhase", phase);
            Driver.Set(f, "subPhase", (byte)0);
            for (int i = 0; i < 3000 && Driver.FieldPhase(f) == phase; i++)
            {
                Driver.Call(f, step);
                Thread.Sleep(2);
            }
            Assert.NotEqual(phase, Driver.FieldPhase(f));
        }

        [Fact]
        public void Score_UnitsMultipliersBonusesAndCaps()
        {
            // cScore needs no game, no pad and no graphics, so this test alone runs off the game
            // thread.
            cScore s = new cScore();
            // Units grow by 500 per line (1000, 1500, 2000) and by 50 per gizmo (100, 150, 200),
            // summed over the count.
            Assert.Equal(1000 + 1500 + 2000, s.block_unit_score(3));
            Assert.Equal(100 + 150 + 200, s.gizmo_unit_score(3));

            s.Delete_line1 = 2;
            s.Bust_gizmo = 1;
            // Two lines and one gizmo: 1000 + 1500 + 100 = 2600.
            Assert.Equal(2600, s.SumScore());
            s.Combo = 2;
            // Combo 2 scales 2600 by 1.5 to 3900, and combo 3 doubles it to 5200. The Combo = 4
            // step below shows that any other combo count leaves the sum unscaled.
            Assert.Equal(3900, s.SumScore());
            s.Combo = 3;
            Assert.Equal(5200, s.SumScore());
            s.Combo = 4;
            Assert.Equal(2600, s.SumScore());
            s.Combo = 0;
            s.AllClear = true;
            s.GizmoAllClear = true;
            s.GetStar = true;
            // With combo back at 0, the sum is 2600 plus the three bonuses: 50000 all clear, 5000
            // gizmo all clear and 100000 for the jewel.
            Assert.Equal(2600 + 50000 + 5000 + 100000, s.SumScore());

            // AddScore(false) adds nothing. AddScore(true) adds the 157600 from SumScore.
            s.AddScore(false);
            Assert.Equal(0, s.Score);
            s.AddScore(true);
            Assert.Equal(157600, s.Score);
            // Set close to the limit by reflection; the next add stops at 99999999999 rather than
            // going past it.
            Driver.Set(s, "score", 99999999990L);
            s.AddScore(true);
            Assert.Equal(99999999999L, s.Score);

            s.Difficulty = (ushort)DIFFICULTY.HELL;
            // Hell difficulty starts at level 999 and needs 400 gizmos for the jewel, and LevelUp
            // keeps the level at 999.
            s.init_difficulty(false);
            Assert.Equal(999, s.Level);
            Assert.Equal(400, s.Count_starFlag);
            s.LevelUp();
            Assert.Equal(999, s.Level);
            // Passing true selects the versus setup, whatever Difficulty holds: level 1, 50 gizmos
            // for the jewel, and the versus jewel bonus as Unit_star.
            s.init_difficulty(true);
            Assert.Equal(1, s.Level);
            Assert.Equal(50, s.Count_starFlag);
            Assert.Equal((long)STAR_BONUS.VS, s.Unit_star);
        }

        [Fact]
        public void Drop_MovesRotatesAndLandsAgainstWallsAndBlocks()
        {
            GameThread.Run(() =>
            {
                cField f = NewField();
                cDrop d = f.drop;
                // A two-by-two piece with all four cells filled. It starts two columns from the
                // left wall, so two moves succeed, the third is refused, and objX[0] ends at 0.
                d.now = new byte[] { 2, 2, 2, 2 };
                Assert.True(d.moveLeftDropObject(f.map));
                Assert.True(d.moveLeftDropObject(f.map));
                Assert.False(d.moveLeftDropObject(f.map));
                Assert.Equal(0, d.objX[0]);
                // The jewel piece, its right column empty, reaches the right wall.
                d.now = new byte[] { cField.MAP_STAR, 0, 0, 0 };
                while (d.moveRightDropObject(f.map)) { }
                Assert.Equal(cField.MAPSIZE_X_1, d.objX[0]);

                d.now = new byte[] { 2, 2, 2, 2 };
                while (d.moveLeftDropObject(f.map)) { }
                // The block sits in the piece's row at column 4. From column 0 the piece steps
                // right to columns 1 and 2, and the next step would put its right column on the
                // block, so the move is refused.
                f.map[4, 1].Kind = cField.MAP_BLOCK;
                Assert.True(d.moveRightDropObject(f.map));
                Assert.True(d.moveRightDropObject(f.map));
                Assert.False(d.moveRightDropObject(f.map));
                Assert.Equal(2, d.objX[0]);

                // Rotation is refused when a cell it would fill is taken.
                d.now = new byte[] { 2, 0, 2, 2 };
                // The cell that the left rotation would move a filled part into is taken, so the
                // rotation fails and the piece is unchanged. The right rotation moves the empty
                // part there instead, so it succeeds.
                f.map[d.objX[3], d.objY[3]].Kind = cField.MAP_BLOCK;
                Assert.False(d.rollDropObject(f.map, (byte)ROLL_VECT.LEFT));
                Assert.Equal(new byte[] { 2, 0, 2, 2 }, d.now);
                Assert.True(d.rollDropObject(f.map, (byte)ROLL_VECT.RIGHT));
                Assert.Equal(new byte[] { 2, 2, 2, 0 }, d.now);

                // Resting on a block: 1 while it can still be moved, 2 once it locks.
                f.map[d.objX[2], d.objY[2] + 1].Kind = cField.MAP_BLOCK;
                // With a block under cell 2 the piece is resting. fallDropObject keeps returning 1
                // for 30 calls before it returns 2.
                byte ret = d.fallDropObject(f.map);
                Assert.Equal(1, ret);
                int frames = 1;
                while ((ret = d.fallDropObject(f.map)) == 1) frames++;
                Assert.Equal(2, ret);
                Assert.Equal(30, frames);
            });
        }

        [Fact]
        public void Drop_EveryFifthPieceIsWaterTenLevelUpAndAFullMeterBringsTheJewel()
        {
            GameThread.Run(() =>
            {
                cField f = NewField();
                cDrop d = f.drop;
                long level = f.score.Level;
                int water = 0;
                // Ten new pieces: every fifth one is water, so two are water, and its next holds a
                // water kind. Ten pieces also raise the level by one.
                for (int i = 0; i < 10; i++)
                {
                    d.InitDropObject();
                    if (d.get_waterFlag())
                    {
                        water++;
                        Assert.Contains(d.next, k => k == cField.MAP_WATER_LEFT || k == cField.MAP_WATER_RIGHT);
                    }
                }
                Assert.Equal(2, water);
                Assert.Equal(level + 1, f.score.Level);

                f.score.init_difficulty(false);
                // One more gizmo broken than the jewel count requires, so set_star_flag arms the
                // jewel. The next water slot then brings the jewel piece in place of water.
                f.score.Bust_gizmo_total = (byte)(f.score.Count_starFlag + 1);
                d.set_star_flag();
                while (!d.get_waterFlag()) d.InitDropObject();
                Assert.Equal(new byte[] { cField.MAP_STAR, 0, 0, 0 }, d.next);
                // One more InitDropObject turns next into the current piece, which star_bonus
                // reports. getStarBonus then sets GetStar, resets the gizmo total and clears the
                // flag.
                d.InitDropObject();
                Assert.True(d.star_bonus());
                Driver.Call(f, "getStarBonus");
                Assert.True(f.score.GetStar);
                Assert.Equal(0, f.score.Bust_gizmo_total);
                Assert.False(d.get_starFlag());
            });
        }

        [Fact]
        public void Key_PressFiresOnceRepeatsAfterItsCountAndReleaseRearms()
        {
            GameThread.Run(() =>
            {
                using (Driver game = new Driver())
                {
                    Pad pad = game.Plug();
                    // A cKey of its own reads the plugged pad, which is device 1. The pad state
                    // comes from the frames the driver runs.
                    cKey key = new cKey();
                    pad.Set(Button.Up, true);
                    game.Frames(2);
                    Assert.True(key.get_isPushUpKey(1, 2));
                    // The first read fires and the next read of the same held key does not. A
                    // player of the host type does not see device 1's press.
                    Assert.False(key.get_isPushUpKey(1, 2));
                    Assert.False(key.get_isPushUpKey((byte)GameCF.PLAYER_TYPE.HOST, 2));
                    // With a repeat count of 2, one Common call is not enough and the second makes
                    // the held key fire again.
                    key.Common(1);
                    Assert.False(key.get_isPushUpKey(1, 2));
                    key.Common(1);
                    Assert.True(key.get_isPushUpKey(1, 2));
                    pad.Set(Button.Up, false);
                    game.Frames(2);
                    // Releasing the key rearms it, so the next press fires at once.
                    Assert.False(key.get_isPushUpKey(1, 2));
                    pad.Set(Button.Up, true);
                    game.Frames(2);
                    Assert.True(key.get_isPushUpKey(1, 2));
                    Assert.True(key.get_isConnected(1));
                    Assert.False(key.get_isConnected(2));
                }
            });
        }

        [Fact]
        public void HighScore_InsertRanksBelowEqualsDropsTheLastSavesAPendingScoreOnceAndABadFileRestoresDefaults()
        {
            GameThread.Run(() =>
            {
                string root;
                using (Driver d = new Driver())
                {
                    // No pad is plugged, so the test runs on the default table from the new save
                    // folder.
                    d.ToMenu();
                    cHighScore[] table = d.ComData.highScore;
                    // An equal score ranks below the entry it ties, so the 500000 entry goes to
                    // index 2. Every entry from there down moves one place, and the last one drops
                    // out.
                    Driver.Call(d.Game, "updateHighScore", new cHighScore { score = 500000, acount = "Tie" });
                    Assert.Equal("Pebble88", table[1].acount);
                    Assert.Equal("Tie", table[2].acount);
                    Assert.Equal("Comet55", table[9].acount);
                    // A score below the tenth entry does not enter the table.
                    Driver.Call(d.Game, "updateHighScore", new cHighScore { score = 10, acount = "Low" });
                    Assert.DoesNotContain(table, h => h.acount == "Low");
                    // A new best goes to index 0, pushing the old first place to index 1. The
                    // tenth score becomes 70000.
                    Driver.Call(d.Game, "updateHighScore", new cHighScore { score = 5000000, acount = "Top" });
                    Assert.Equal("Top", table[0].acount);
                    Assert.Equal("Nova42", table[1].acount);
                    Assert.Equal(70000, table[9].score);

                    // A score saved with no device is written once when a device is chosen.
                    Driver.Set(d.Game, "storageDevice", null);
                    File.Delete(d.SaveFile);
                    // The new score enters the table at once. The file is written only after the
                    // frames that follow choose a storage device again, which the Exists check
                    // proves, since the file was deleted before.
                    Driver.Call(d.Game, "saveHighScore", table, new cHighScore { score = 6000000, acount = "Late" });
                    d.Frames(2);
                    Assert.Equal("Late", table[0].acount);
                    Assert.Equal("Top", table[1].acount);
                    Assert.True(File.Exists(d.SaveFile));
                    root = d.SaveRoot;
                    // Three bytes are not a readable table. The second Driver, on the same folder,
                    // must fall back to the default table and its top score of 1000000.
                    File.WriteAllBytes(d.SaveFile, new byte[] { 1, 2, 3 });
                }
                using (Driver d = new Driver(root))
                {
                    d.ToMenu();
                    Assert.Equal("Nova42", d.ComData.highScore[0].acount);
                    Assert.Equal(1000000, d.ComData.highScoreNow);
                }
            });
        }

        [Fact]
        public void NameEntry_KeepsFifteenAllowedCharactersAndCancelKeepsTheName()
        {
            GameThread.Run(() =>
            {
                using (Driver d = new Driver())
                {
                    d.ToMenu();
                    d.Field(0).KeyDevice = 1;
                    // Each call feeds one line to standard input, which the name prompt reads
                    // here. It then raises field 0's keyboard request, opens the prompt and waits
                    // until the guide closes, returning player 1's name.
                    Func<string, string> enter = line =>
                    {
                        Console.SetIn(new StringReader(line));
                        Driver.Get<bool[]>(d.Game, "KeyBoardReq")[0] = true;
                        Driver.Call(d.Game, "openKeyBoardInput", 0);
                        d.Until(() => !Guide.IsVisible);
                        return d.ComData.gamerTag[1];
                    };
                    // Nineteen allowed characters come back cut to the first fifteen.
                    Assert.Equal("Az09@_-. abcdef", enter("Az09@_-. abcdefghij\n"));
                    // Empty input with no line end cancels, and the name is kept.
                    Assert.Equal("Az09@_-. abcdef", enter(""));
                    // A line with a character outside the allowed set is refused; the name is kept
                    // and the request stays raised.
                    Assert.Equal("Az09@_-. abcdef", enter("semi;colon\n"));
                    Assert.True(Driver.Get<bool[]>(d.Game, "KeyBoardReq")[0]);

                    // With both fields waiting, the name goes to the first; the second keeps its request.
                    d.Field(1).KeyDevice = 2;
                    Driver.Get<bool[]>(d.Game, "KeyBoardReq")[1] = true;
                    Assert.Equal("First", enter("First\n"));
                    Assert.Equal("noname", d.ComData.gamerTag[2]);
                    Assert.True(Driver.Get<bool[]>(d.Game, "KeyBoardReq")[1]);
                }
            });
        }

        [Fact]
        public void Versus_AttacksCancelStockAndStockArrives()
        {
            GameThread.Run(() =>
            {
                cField f = NewField();
                // One row already in stock and three lines and seven gizmos cleared. Sending first
                // cancels against the stock, which ends at 0, and the message carries one row and
                // two gizmos.
                Driver.Set(f, "stock_block", (byte)1);
                f.score.Delete_line1 = 2;
                f.score.Delete_line2 = 1;
                f.score.Bust_gizmo = 7;
                cMsg sent = (cMsg)Driver.Call(f, "send2you");
                Assert.Equal(1, sent.block);
                Assert.Equal(2, sent.gizmo);
                Assert.Equal(0, Driver.Get<byte>(f, "stock_block"));

                cMsg got = new cMsg();
                got.block = 2;
                got.gizmo = 8;
                got.pause = true;
                // A pause message pauses the field and returns 0. Adding restart clears the pause
                // and returns 1, and the received rows and gizmos are stocked as 4 and 16.
                Assert.Equal((byte)0, Driver.Call(f, "receive2you", got));
                Assert.True(f.pause_flag);
                got.restart = true;
                Assert.Equal((byte)1, Driver.Call(f, "receive2you", got));
                Assert.False(f.pause_flag);
                Assert.Equal(4, Driver.Get<byte>(f, "stock_block"));
                Assert.Equal(16, Driver.Get<byte>(f, "stock_gizmo"));

                // Rows come up from below with one gizmo, gizmos drop on the top row, six a turn.
                f.clearField();
                f.map[0, 13].Kind = cField.MAP_GIZMO;
                Driver.Set(f, "stock_block", (byte)1);
                Driver.Set(f, "flag_present_block", true);
                // The single stocked row pushes the gizmo at (0, 13) up to row 12. The new bottom
                // row is all blocks except one gizmo at stock_gizmo_rx, with each cell settled at
                // FineY 0.
                RunPhase(f, cField.PHASE_PRESENT_BLOCK, "present_block");
                byte rx = Driver.Get<byte>(f, "stock_gizmo_rx");
                Assert.Equal(cField.MAP_GIZMO, f.map[0, 12].Kind);
                for (int x = 0; x < cField.MAPSIZE_X; x++)
                {
                    Assert.Equal(x == rx ? cField.MAP_GIZMO : cField.MAP_BLOCK, f.map[x, 13].Kind);
                    Assert.Equal(0, f.map[x, 13].FineY);
                }
                Driver.Set(f, "flag_present_gizmo", true);
                RunPhase(f, cField.PHASE_PRESENT_GIZMO, "present_gizmo");
                // Sixteen stocked gizmos less one turn's drop leave 10.
                Assert.Equal(10, Driver.Get<byte>(f, "stock_gizmo"));
                for (int x = 0; x < cField.MAPSIZE_X; x++) Assert.Equal(cField.MAP_GIZMO, f.map[x, 0].Kind);
            });
        }

        [Fact]
        public void Water_FlowsTurnsBlowsGizmosInItsPathAndCountsACombo()
        {
            GameThread.Run(() =>
            {
                cField f = NewField();
                // A floor of blocks with a wall block at (0, 12). Water heading left from column 3
                // breaks the gizmos at columns 2 and 1, turns at the wall, and breaks the one at
                // column 5 on its way right: three in all. The gizmo at (4, 10), off the path,
                // stays, so there is no gizmo all clear.
                for (int x = 0; x < cField.MAPSIZE_X; x++) f.map[x, 13].Kind = cField.MAP_BLOCK;
                f.map[0, 12].Kind = cField.MAP_BLOCK;
                f.map[3, 12].Kind = cField.MAP_WATER_LEFT;
                f.map[2, 12].Kind = cField.MAP_GIZMO;
                f.map[1, 12].Kind = cField.MAP_GIZMO;
                f.map[5, 12].Kind = cField.MAP_GIZMO;
                f.map[4, 10].Kind = cField.MAP_GIZMO;
                RunPhase(f, cField.PHASE_FLOW, "water_flow");
                Assert.Equal(3, f.score.Bust_gizmo);
                Assert.Equal(cField.MAP_NONE, f.map[2, 12].Kind);
                Assert.Equal(cField.MAP_NONE, f.map[5, 12].Kind);
                Assert.Equal(cField.MAP_GIZMO, f.map[4, 10].Kind);
                Assert.Equal(1, f.score.Combo);
                Assert.False(f.score.GizmoAllClear);

                // Of two drops of one kind, the lower flows first.
                f.clearField();
                f.map[1, 5].Kind = cField.MAP_WATER_LEFT;
                f.map[3, 12].Kind = cField.MAP_WATER_LEFT;
                // start_flow_water is called once, without running the phase. Only the lower drop
                // has left its cell; the upper one is still in place.
                Driver.Call(f, "start_flow_water");
                Assert.Equal(cField.MAP_NONE, f.map[3, 12].Kind);
                Assert.Equal(cField.MAP_WATER_LEFT, f.map[1, 5].Kind);
            });
        }

        [Fact]
        public void Jewel_SweepsEveryRowBelowIt()
        {
            GameThread.Run(() =>
            {
                cField f = NewField();
                // The jewel at row 4 breaks the gizmos in rows below it, (0, 5) and (5, 13). The
                // gizmo above it and the plain block at (3, 9) stay, and the jewel itself is used
                // up.
                f.map[1, 4].Kind = cField.MAP_STAR;
                f.map[0, 3].Kind = cField.MAP_GIZMO;
                f.map[0, 5].Kind = cField.MAP_GIZMO;
                f.map[5, 13].Kind = cField.MAP_GIZMO;
                f.map[3, 9].Kind = cField.MAP_BLOCK;
                RunPhase(f, cField.PHASE_FLOW, "water_flow");
                Assert.Equal(2, f.score.Bust_gizmo);
                Assert.Equal(cField.MAP_GIZMO, f.map[0, 3].Kind);
                Assert.Equal(cField.MAP_BLOCK, f.map[3, 9].Kind);
                Assert.Equal(cField.MAP_NONE, f.map[1, 4].Kind);
            });
        }

        [Fact]
        public void LineClear_FullRowsGoRowsAboveFallAndComboCounts()
        {
            GameThread.Run(() =>
            {
                cField f = NewField();
                // The bottom row is all blocks and so clears. The top row has a gizmo in column 0,
                // so it is not a full row of blocks and stays.
                for (int x = 0; x < cField.MAPSIZE_X; x++) f.map[x, 13].Kind = cField.MAP_BLOCK;
                for (int x = 1; x < cField.MAPSIZE_X; x++) f.map[x, 0].Kind = cField.MAP_BLOCK;
                f.map[0, 0].Kind = cField.MAP_GIZMO;
                f.map[2, 12].Kind = cField.MAP_GIZMO;
                RunPhase(f, cField.PHASE_DEL_BLOCK1, "delete_block");
                Assert.Equal(1, f.score.Delete_line1);
                Assert.Equal(1, f.score.Combo);
                Assert.Equal(cField.MAP_BLOCK, f.map[1, 0].Kind);
                Assert.Equal(cField.MAP_NONE, f.map[0, 13].Kind);
                // Compressing drops everything onto the emptied floor: the gizmo from (2, 12) and
                // the whole top row land on row 13. The field still holds pieces, so there is no
                // all clear.
                RunPhase(f, cField.PHASE_COMP2, "compress_phase");
                Assert.Equal(cField.MAP_GIZMO, f.map[2, 13].Kind);
                Assert.Equal(cField.MAP_BLOCK, f.map[1, 13].Kind);
                Assert.Equal(cField.MAP_GIZMO, f.map[0, 13].Kind);
                Assert.False(f.score.AllClear);
            });
        }

        [Fact]
        public void EasyRoute_TracesTheWaterFromWhereThePieceWillLand()
        {
            GameThread.Run(() =>
            {
                cField f = NewField();
                for (int x = 0; x < cField.MAPSIZE_X; x++) f.map[x, 13].Kind = cField.MAP_BLOCK;
                // waterRootSet only marks the path, and leaves the map as it was. A water piece
                // landing on the floor runs along row 12 and is stopped by the block at column 4,
                // so columns 0 to 3 are marked. Nothing in row 11 is marked, and (2, 12) stays
                // empty.
                f.map[4, 12].Kind = cField.MAP_BLOCK;
                f.drop.now = new byte[] { cField.MAP_WATER_RIGHT, 0, 0, 0 };
                Driver.Call(f, "waterRootSet");
                for (int x = 0; x < cField.MAPSIZE_X; x++) Assert.Equal(x < 4, f.map[x, 12].WaterRoot);
                Assert.Equal(cField.MAP_NONE, f.map[2, 12].Kind);
                Assert.False(f.map[2, 11].WaterRoot);
            });
        }

        [Fact]
        public void LevelCrossingNineToZero_ChangesTheBackground()
        {
            GameThread.Run(() =>
            {
                using (Driver d = new Driver())
                {
                    Pad pad = d.Plug();
                    d.StartGame(pad, Game1.MODE_SINGLE);
                    cScore s = d.Field(0).score;
                    // Crossing from level 9 to 10 picks a new background, one of 0 to 7. Updating
                    // the background also clears the field's level9to10 flag.
                    s.Level = 9;
                    Driver.Call(d.Game, "updateBackImage");
                    short back = Driver.Get<short>(d.Game, "backImg");
                    s.Level = 10;
                    Driver.Call(d.Game, "updateBackImage");
                    short now = Driver.Get<short>(d.Game, "backImg");
                    Assert.NotEqual(back, now);
                    Assert.InRange(now, 0, 7);
                    Assert.False(d.Field(0).get_level9to10());
                }
            });
        }

        [Fact]
        public void Pause_UnpluggedPadPausesPlay()
        {
            GameThread.Run(() =>
            {
                using (Driver d = new Driver())
                {
                    Pad pad = d.Plug();
                    d.StartGame(pad, Game1.MODE_SINGLE);
                    d.FieldTo(0, cField.PHASE_DIFFICULTY);
                    d.Press(pad, Button.A);
                    d.FieldTo(0, cField.PHASE_DROP);
                    // Unplugging the only pad during play pauses the field. The second check shows
                    // that the pause holds on later frames without any input.
                    pad.Dispose();
                    d.Frames(3);
                    Assert.True(d.Field(0).pause_flag);
                    d.Frames(3);
                    Assert.True(d.Field(0).pause_flag);
                }
            });
        }
    }
}
