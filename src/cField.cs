/*
 * Runs one player's field of a falling-piece puzzle: a 6-by-14 grid of cMap cells holding blocks,
 * gizmos, water pieces and stars. It also draws the title, score-list and tutorial screens at the
 * field's pixel offset. Update is called once per frame with the message from the other field and
 * a message to fill. It takes in that message, handles pause and then, on frames the delay object
 * allows, advances a byte state machine of mainPhase and subPhase. The phase constants are
 * numbered so that nextPhase's increment walks a turn in order: drop, compress, delete rows, water
 * flow, send to the opponent, receive rows and gizmos, compress again, next drop. LoadContent must
 * fill the textures and fonts before Draw or draw_title runs, and Update must run at least once
 * first, because drawing reads the ComData it stores.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Xbox360Game
{
    class cField : Xbox360Game.Game1
    {
        /// <summary>
        /// Main phases in turn order. nextPhase only adds one, so the numbering is the order of a
        /// turn: PHASE_DROP_SET2 loops back to PHASE_DROP through dropSet, and the two end phases
        /// are reached only through setGamePhase.
        /// </summary>
        public const byte PHASE_NONE = 0;
        public const byte PHASE_DIFFICULTY = 1;
        public const byte PHASE_READY_GO = 2;
        public const byte PHASE_READY_GO_WAIT = 3;
        /// <summary>
        /// First drop of a game; unlike PHASE_DROP_SET2, dropSet makes no new drop object and adds
        /// no score here.
        /// </summary>
        public const byte PHASE_DROP_SET1 = 4;
        public const byte PHASE_DROP = 5;
        public const byte PHASE_COMP1 = 6;
        public const byte PHASE_DEL_BLOCK1 = 7;
        public const byte PHASE_COMP2 = 8;
        public const byte PHASE_FLOW = 9;
        public const byte PHASE_COMP3 = 10;
        public const byte PHASE_DEL_BLOCK2 = 11;
        public const byte PHASE_COMP4 = 12;
        /// <summary>
        /// Builds the outgoing garbage message in versus mode, between the last row deletion and
        /// the arrival of incoming blocks and gizmos.
        /// </summary>
        public const byte PHASE_SENDMSG = 13;
        public const byte PHASE_PRESENT_BLOCK = 14;
        public const byte PHASE_PRESENT_GIZMO = 15;
        public const byte PHASE_COMP5 = 16;
        /// <summary>
        /// Reached from PHASE_COMP5 by nextPhase on every turn after the first; dropSet then
        /// creates the next piece and jumps back to PHASE_DROP.
        /// </summary>
        public const byte PHASE_DROP_SET2 = 17;
        public const byte PHASE_GAMEEND_WIN = 18;
        public const byte PHASE_GAMEEND_LOSE = 19;

        //Map Kind
        public const byte MAP_NONE = 0;
        public const byte MAP_BLOCK_DEL = 1;
        public const byte MAP_BLOCK = 2;
        public const byte MAP_GIZMO = 3;
        /// <summary>
        /// A gizmo hit by water or a star; it is drawn by draw_blowGizmo instead of
        /// draw_fieldObject, and end_water_flow waits until none are left.
        /// </summary>
        public const byte MAP_GIZMO_BLOW = 4;
        public const byte MAP_WATER = 5;
        public const byte MAP_WATER_LEFT = 6;
        public const byte MAP_WATER_RIGHT = 7;
        public const byte MAP_STAR = 8;
        /// <summary>
        /// The grid is MAPSIZE_X columns by MAPSIZE_Y rows, indexed map[x, y] with y = 0 as the top
        /// row; the _1 and _2 constants are the last and second-to-last indices.
        /// </summary>
        public const int MAPSIZE_X = 6;
        public const int MAPSIZE_Y = 14;
        public const int MAPSIZE_X_1 = (MAPSIZE_X - 1);
        public const int MAPSIZE_Y_1 = (MAPSIZE_Y - 1);
        public const int MAPSIZE_X_2 = (MAPSIZE_X_1 - 1);
        public const int MAPSIZE_Y_2 = (MAPSIZE_Y_1 - 1);
        /// <summary>
        /// Pixel size of one cell; a cell's screen position is its index times CHARA_SIZE plus its
        /// FineX/FineY offset.
        /// </summary>
        public const byte CHARA_SIZE = 48;

        /// <summary>
        /// Equals the number of entries in the frame table in draw_flowTaki.
        /// </summary>
        public const byte TAKI_NUM = 32;
        public const int TAKI_NUM_1 = (TAKI_NUM - 1);
        /// <summary>
        /// Three animation slots, filled in the constructor: slot 0 for the ready/go sequence, slot
        /// 1 for losing and slot 2 for winning.
        /// </summary>
        const byte MOVIE_MAX = 3;


        public cDrop drop;	//落下
        cDelay delay;	//遅延
        public cWater water;
        public cScore score;
        /// <summary>
        /// The playfield, created in full by the game constructor; every method indexes it as
        /// [column, row].
        /// </summary>
        public cMap[,] map;
        Xbox360Game.cSound Sound;
        cKey key;
        /// <summary>
        /// Pad index passed to every cKey query and used to pick the gamer tag on the high-score
        /// panel.
        /// </summary>
        public byte KeyDevice;  //どのパッドが押されたか
        public PlayerIndex playerIndex;
        Texture2D[] tex = new Texture2D[(int)TEX.FINAL];
        cMovieAb[] movie = new cMovieAb[MOVIE_MAX];
        /// <summary>
        /// Screen offset of this field; drawSprite, draw_string and the direct Draw calls all add
        /// px and py, so two fields can be drawn side by side.
        /// </summary>
        int px;
        int py;
        /// <summary>
        /// Stereo pan passed to most Sound calls so each field's effects come from its own side.
        /// </summary>
        byte Pan;
        /// <summary>
        /// mainPhase picks the case in phaseBranch; subPhase counts the steps inside the compress,
        /// delete, flow and game-end phases and is reset to 0 by every main-phase change.
        /// </summary>
        byte mainPhase;
        byte subPhase;
        /// <summary>
        /// Flips between 0 and 1 on each unpaused frame while the drop reports a star;
        /// draw_FieldSprite shows TEX.STAR2 instead of TEX.STAR1 when it is 1.
        /// </summary>
        int star_blink_color;
        public bool pause_flag;
        /// <summary>
        /// Counts received from the opponent and not yet placed on the field; send2you cancels
        /// outgoing garbage against them first.
        /// </summary>
        byte stock_gizmo;	//溜まっているギズモの数
        byte stock_block;
        /// <summary>
        /// stock_winner is set when the opponent reports that it lost; stock_loser is set when this
        /// field tops out and is sent as the opponent's winner flag.
        /// </summary>
        bool stock_winner;
        bool stock_loser;
        /// <summary>
        /// Column chosen at random when gizmos arrive; present_gizmo starts placing at this column
        /// and present_block puts the gizmo of each pushed-up row here.
        /// </summary>
        byte stock_gizmo_rx;
        public SpriteFont font_mongol;
        public SpriteFont font_mvboli;
        public SpriteFont font_segoe;
        public SpriteFont font_ipagothic;
        /// <summary>
        /// Rows are pushed up only after a flow actually started in start_flow_water; present_block
        /// clears the flag when it is done.
        /// </summary>
        bool flag_present_block;	//ブロックを表示するかしないか
        /// <summary>
        /// Set by dropSet at the start of each drop so present_gizmo places gizmos at most once per
        /// turn.
        /// </summary>
        bool flag_present_gizmo;	//ギズモを表示するかしないか

        /// <summary>
        /// Shared game settings stored by Update on every frame; the drawing code and isVSmode read
        /// it, so they need an Update to have run first.
        /// </summary>
        cComData ComData;
        /// <summary>
        /// Frames left to show the BGM name; draw_BGMString counts it down.
        /// </summary>
        public short bgmStringFrm;
        cYure yure;

        /// <summary>
        /// Row that the losing animation is dimming.
        /// </summary>
        byte map_blue_y;
        /// <summary>
        /// Indices into the bounce table in draw_title_select; they persist between frames so the
        /// cursor keeps moving.
        /// </summary>
        int xidx;
        int yidx;

        /// <summary>
        /// Sets only the draw offset; the grid, score, sound and drop objects stay unset with this
        /// constructor.
        /// </summary>
        public cField()
        {
            px = 0;
            py = 0;
        }

        /// <summary>
        /// Builds all per-field helpers and the full grid, and registers the score object with the
        /// base Game services as IScoreService so other code can look it up. The drop object
        /// receives this field, so it must be created after the grid.
        /// </summary>
        public cField(Xbox360Game.Game1 game)
        {
            Sound = new Xbox360Game.cSound();
            score = new cScore();
            base.Services.AddService(typeof(IScoreService), score);
            delay = new cDelay();
            key = new cKey();
            yure = new cYure();

            map = new cMap[MAPSIZE_X, MAPSIZE_Y];
            for (int i = 0; i < MAPSIZE_X; i++)
            {
                for (int j = 0; j < MAPSIZE_Y; j++)
                {
                    map[i, j] = new cMap();
                }
            }
            px = 0;
            py = 0;

            movie[0] = new cReadyGo();
            movie[1] = new cLose();
            movie[2] = new cWin();

            water = new cWater();
            drop = new Xbox360Game.cDrop(this);
        }

        /// <summary>
        /// load
        /// </summary>
        /// <param name="contentManager"></param>
        public void LoadContent(ContentManager contentManager)
        {
            // Each texture is stored at its TEX index; draw code reads tex by the same index, so a
            // TEX member that is never loaded here stays null.
            tex[(byte)TEX.BK_NEXT] = contentManager.Load<Texture2D>("img\\bkNext");
            tex[(byte)TEX.RECTANGLE] = contentManager.Load<Texture2D>("img\\bkNext");
            tex[(byte)TEX.BK_WATER] = contentManager.Load<Texture2D>("img\\bkWater");
            tex[(byte)TEX.GIZMO1] = contentManager.Load<Texture2D>("img\\gizmo1");
            tex[(byte)TEX.GIZMO_BLOW1] = contentManager.Load<Texture2D>("img\\gizmo_down1");
            tex[(byte)TEX.BLOCK1] = contentManager.Load<Texture2D>("img\\block1");
            tex[(byte)TEX.WATER1] = contentManager.Load<Texture2D>("img\\water1");
            tex[(byte)TEX.WATER_LEFT1] = contentManager.Load<Texture2D>("img\\water_left");
            tex[(byte)TEX.WATER_RIGHT1] = contentManager.Load<Texture2D>("img\\water_right");
            tex[(byte)TEX.STAR1] = contentManager.Load<Texture2D>("img\\star1");
            tex[(byte)TEX.STAR2] = contentManager.Load<Texture2D>("img\\star1_white");
            tex[(byte)TEX.RECTANGLE] = contentManager.Load<Texture2D>("img\\rectangle");
            tex[(byte)TEX.WATER_METER] = contentManager.Load<Texture2D>("img\\water_meter");

            tex[(byte)TEX.WATER_FLOW1] = contentManager.Load<Texture2D>("img\\water_flow1");
            tex[(byte)TEX.WATER_FLOW2] = contentManager.Load<Texture2D>("img\\water_flow2");
            tex[(byte)TEX.WATER_FLOW3] = contentManager.Load<Texture2D>("img\\water_flow3");
            tex[(byte)TEX.WATER_FLOW4] = contentManager.Load<Texture2D>("img\\water_flow4");
            tex[(byte)TEX.WATER_FLOW5] = contentManager.Load<Texture2D>("img\\water_flow5");
            tex[(byte)TEX.WATER_FLOW6] = contentManager.Load<Texture2D>("img\\water_flow6");
            tex[(byte)TEX.WATER_FLOW7] = contentManager.Load<Texture2D>("img\\water_flow7");
            tex[(byte)TEX.WATER_FLOW8] = contentManager.Load<Texture2D>("img\\water_flow8");

            tex[(byte)TEX.READY] = contentManager.Load<Texture2D>("img\\ready");
            tex[(byte)TEX.GO] = contentManager.Load<Texture2D>("img\\go");
            tex[(byte)TEX.WIN] = contentManager.Load<Texture2D>("img\\win");
            tex[(byte)TEX.LOSE] = contentManager.Load<Texture2D>("img\\lose");

            tex[(byte)TEX.BUTTON_A] = contentManager.Load<Texture2D>("img\\xboxControllerButtonA");
            tex[(byte)TEX.BUTTON_B] = contentManager.Load<Texture2D>("img\\xboxControllerButtonB");
            tex[(byte)TEX.BUTTON_Y] = contentManager.Load<Texture2D>("img\\xboxControllerButtonY");
            tex[(byte)TEX.BUTTON_X] = contentManager.Load<Texture2D>("img\\xboxControllerButtonX");
            tex[(byte)TEX.BUTTON_L] = contentManager.Load<Texture2D>("img\\xboxControllerLeftShoulder");
            tex[(byte)TEX.BUTTON_R] = contentManager.Load<Texture2D>("img\\xboxControllerRightShoulder");
            tex[(byte)TEX.TITLE] = contentManager.Load<Texture2D>("img\\gizmopuzzle");
            tex[(byte)TEX.CONTROL] = contentManager.Load<Texture2D>("img\\control_img");

            tex[(byte)TEX.TUTO1] = contentManager.Load<Texture2D>("img\\tuto\\tuto1");
            tex[(byte)TEX.TUTO_WATER] = contentManager.Load<Texture2D>("img\\tuto\\tuto_Water");
            tex[(byte)TEX.TUTO_BLOCK] = contentManager.Load<Texture2D>("img\\tuto\\tuto_block");
            tex[(byte)TEX.TUTO_COMBO] = contentManager.Load<Texture2D>("img\\tuto\\tuto_combo");
            tex[(byte)TEX.TUTO_STAR] = contentManager.Load<Texture2D>("img\\tuto\\tuto_star");
            tex[(byte)TEX.TUTO_GAMEOVER] = contentManager.Load<Texture2D>("img\\tuto\\tuto_gameover");

            // Fonts used by draw_string; font_mvboli and font_ipagothic get an extra bold pass
            // there.
            font_mongol = contentManager.Load<SpriteFont>("font/mongolian");
            font_mvboli = contentManager.Load<SpriteFont>("font/mvboli");
            font_segoe = contentManager.Load<SpriteFont>("font/segoe");
            font_ipagothic = contentManager.Load<SpriteFont>("font/SpriteFont4");
        }

        /// <summary>
        /// セット
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void setPosition(int x, int y)
        {
            px = x;
            py = y;
        }
        public void setSoundPan(byte pan)
        {
            Pan = pan;
        }

        /// <summary>
        /// Puts the field back in PHASE_NONE, so the next Update runs Init and restarts the phase
        /// sequence.
        /// </summary>
        public void InitPhase()
        {
            setGamePhase(PHASE_NONE);
            delay.set(0);
        }

        /// <summary>
        /// ゲーム開始時に呼ばれる
        /// </summary>
        public void Init()
        {
            stock_winner = false;
            stock_loser = false;
            stock_block = 0;
            stock_gizmo = 0;
            clearField();
            flag_present_block = false;
            flag_present_gizmo = false;

            pause_flag = false;
            delay.set(0);

            score.init_score();
            drop.initDrop();
            water.set(0, 0, 0);
            for (byte i = 0; i < MOVIE_MAX; i++)
            {
                movie[i].stop();
            }
        }
        /// <summary>
        /// アップデート
        /// </summary>
        public byte Update(cMsg rcvMsg, ref cMsg sendMsg, cComData comData)
        {
            byte endFlag = 0;
            ComData = comData;
            if (mainPhase == PHASE_NONE)
            {
                Init();
            }
            // Clears the outgoing message so flags from the previous frame are not sent again.
            sendMsg.clear();

            // Incoming messages are applied before local input, so a restart from the opponent
            // skips this frame's pause handling and phase logic.
            endFlag = receive2you(rcvMsg); //メッセージを受け取る


            if (endFlag == 0)
            {
                endFlag = pauseProc(ref sendMsg);
                // While paused, the countdown, the animations, the phase machine and the star
                // blink all stand still.
                if (!pause_flag)
                {
                    score.drawCountDown(true);
                    for (byte i = 0; i < MOVIE_MAX; i++)
                    {
                        movie[i].update();
                    }

                    // The phase logic runs only on frames where delay.Dec() returns false, so a
                    // delay.set call in a phase holds the machine before the next step.
                    if (!delay.Dec())
                    {
                        byte end = phaseBranch(ref sendMsg);
                        if (end != 0)
                        {
                            endFlag = end;
                        }
                    }

                    if (drop.get_starFlag())
                    {
                        star_blink_color = 1 - star_blink_color;
                    }
                }
            }
            Sound.panUpdate();
            Sound.Update();

            return endFlag;
        }

        /// <summary>
        /// Runs the handler for the current main phase once and returns its end flag (nonzero only
        /// from the game-end phases). Handlers move the machine on by themselves through nextPhase,
        /// setGamePhase and nextSubPhase.
        /// </summary>
        byte phaseBranch(ref cMsg sendMsg)
        {
            byte endFlag = 0;
            switch (mainPhase)
            {
                case PHASE_NONE:
                    // PHASE_NONE moves to difficulty selection; in versus mode a second nextPhase
                    // skips it and goes straight to ready/go.
                    nextPhase();

                    if (isVSmode())
                    {
                        nextPhase();
                    }
                    break;
                case PHASE_DIFFICULTY:
                    select_difficulty();
                    break;
                case PHASE_READY_GO:
                    ready_go();
                    break;
                case PHASE_READY_GO_WAIT:
                    nextPhase();
                    break;
                case PHASE_DROP_SET1:
                case PHASE_DROP_SET2:
                    // Input is read before the piece is set, so in both drop-set phases the player
                    // can already move the piece in the frame it appears.
                    keyInputGame(KeyDevice);
                    dropSet();
                    break;
                case PHASE_DROP:
                    keyInputGame(KeyDevice);
                    dropMain();
                    // While dropping in versus mode, the loss flag is sent every frame, and a loss
                    // reported by the opponent ends this field with a win.
                    if (isVSmode())
                    {
                        sendMsg.winner = stock_loser;
                        if (stock_winner)
                        {
                            setGamePhase(PHASE_GAMEEND_WIN);
                        }
                    }
                    // Only on Easy is the path of water in the current piece worked out and
                    // previewed each frame.
                    if (score.Difficulty == (byte)DIFFICULTY.EASY)
                    {
                        waterRootSet();
                    }
                    break;
                case PHASE_COMP1:
                case PHASE_COMP2:
                case PHASE_COMP3:
                case PHASE_COMP4:
                    compress_phase();
                    break;
                case PHASE_COMP5:
                    compress_phase();
                    // PHASE_COMP5 is the last compression of a turn; an all-clear set by
                    // compress_end plays its bonus sound here.
                    if (score.AllClear)
                    {
                        Sound.AllClearBonus(Pan);
                    }
                    break;
                case PHASE_DEL_BLOCK1:
                case PHASE_DEL_BLOCK2:
                    delete_block();
                    break;
                case PHASE_FLOW:
                    water_flow();
                    break;
                case PHASE_PRESENT_BLOCK:
                    present_block();
                    break;
                case PHASE_SENDMSG:
                    if (isVSmode())
                    {
                        // Replaces the whole outgoing message with the garbage counts from
                        // send2you.
                        sendMsg = send2you();
                    }
                    nextPhase();
                    break;
                case PHASE_PRESENT_GIZMO:
                    present_gizmo();
                    break;
                case PHASE_GAMEEND_LOSE:
                    endFlag = gameEnd_lose(ref sendMsg);
                    // Choosing Replay in versus mode also asks the opponent to restart.
                    if (endFlag == 1 && isVSmode())
                    {
                        sendMsg.restart = true;
                    }
                    break;
                case PHASE_GAMEEND_WIN:
                    endFlag = gameEnd_win(ref sendMsg);
                    if (endFlag == 1 && isVSmode())
                    {
                        sendMsg.restart = true;
                    }
                    break;
            }
            return endFlag;
        }

        /// <summary>
        /// Toggles pause and returns 2 when the player quits to the title from the pause screen,
        /// otherwise 0. Pause starts on Start, or on its own when the pad is disconnected, but only
        /// after ready/go and outside the end phases.
        /// </summary>
        byte pauseProc(ref cMsg sendMsg)
        {
            byte endFlag = 0;
            bool doPause = false;
            // The !pause_flag check stops a disconnected pad from toggling pause on and off on
            // alternate frames.
            if (keyInputPause(KeyDevice) || (!isPadConnected(KeyDevice) && !pause_flag))
            {
                if (mainPhase != PHASE_GAMEEND_LOSE && mainPhase != PHASE_GAMEEND_WIN && mainPhase > PHASE_READY_GO_WAIT)
                {
                    doPause = true;
                }
            }
            // Start is seen both by keyInputPause and by keyInputEnd here; doPause is a plain
            // flag, so one press toggles pause only once.
            if (pause_flag)
            {
                endFlag = keyInputEnd(KeyDevice);
                switch (endFlag)
                {
                    // A or Start resumes and is not reported as an end; B or Back also leaves
                    // pause but returns 2 so Update's caller goes to the title.
                    case 1:
                        doPause = true;
                        endFlag = 0;
                        break;
                    case 2:
                        doPause = true;
                        Sound.gameEnd();
                        //タイトルに戻る
                        break;
                    default:
                        break;
                }
            }
            if (doPause)
            {
                pauseChange();
                // In versus mode the toggle is sent so that the other field pauses or resumes too,
                // through receive2you.
                if (isVSmode())
                {
                    sendMsg.pause = true;
                }
            }
            // The current pause state is sent on every frame.
            sendMsg.pause_flag = pause_flag;
            return endFlag;
        }
        /// <summary>
        /// Flips pause and tells the sound object, which lowers the BGM while paused.
        /// </summary>
        void pauseChange()
        {
            pause_flag = !pause_flag;
            Sound.BGMVolumeDown(pause_flag);
            Sound.pause(Pan, pause_flag);
        }

        /// <summary>
        /// Applies the opponent's message: win flag, gizmos and rows added to the stocks, a
        /// mirrored pause toggle, and a restart request, which alone makes it return 1.
        /// </summary>
        byte receive2you(cMsg rcvMsg)
        {
            byte endFlag = 0;
            if (rcvMsg.winner)
            {
                stock_winner = true;
            }
            stock_gizmo += rcvMsg.gizmo;
            if (rcvMsg.gizmo > 0)
            {
                // A new arriving batch picks a new column in the range 0 to MAPSIZE_X - 1 for the
                // next present_gizmo and present_block.
                stock_gizmo_rx = (byte)(new Random().Next() % MAPSIZE_X);
            }
            if (rcvMsg.block > 0)
            {
                stock_block += rcvMsg.block;
            }
            if (rcvMsg.pause)
            {
                pauseChange();
            }
            if (rcvMsg.restart)
            {
                endFlag = 1;
            }
            return endFlag;
        }

        /// <summary>
        /// Builds the garbage for the opponent from this turn's score counters. Rows deleted in
        /// both delete phases first cancel pending incoming rows, then one row is dropped: 3 rows
        /// with 1 pending gives 3 - 1 = 2, and 1 row is sent. Busted gizmos cancel pending gizmos
        /// and the rest is divided by 3: 7 busted with 1 pending gives 6 / 3 = 2 gizmos.
        /// </summary>
        cMsg send2you()
        {
            cMsg m = new cMsg();
            byte block = (byte)(score.Delete_line1 + score.Delete_line2);
            if (block > 0)
            {
                calc_sousai(ref stock_block, ref block);
                if (block > 1)
                {
                    m.block = (byte)(block - 1);
                }
            }
            byte gizmo = score.Bust_gizmo;
            if (gizmo > 0)
            {
                calc_sousai(ref stock_gizmo, ref gizmo);
                gizmo /= 3;
                if (gizmo > 0)
                {
                    m.gizmo = gizmo;
                }
            }
            return m;
        }

        /// <summary>
        /// Moves, rolls and fast-drops the current piece. Pressing A or B while the drop reports a
        /// star collects the jewel bonus instead of rolling, holds the machine with a delay and
        /// leaves the drop phase.
        /// </summary>
        void keyInputGame(byte KeyDevice)
        {

            // The 30 passed to get_isPushLeftKey and get_isPushRightKey, and the 0 passed for
            // down, are cKey parameters; their meaning is set inside cKey.
            if (key.get_isPushLeftKey(KeyDevice, 30))
            {

                if (drop.moveLeftDropObject(map))
                {
                    Sound.dropMove(Pan);
                }
            }
            if (key.get_isPushRightKey(KeyDevice, 30))
            {
                if (drop.moveRightDropObject(map))
                {
                    Sound.dropMove(Pan);
                }
            }
            if (key.get_isPushRollAKey(KeyDevice))
            {
                if (drop.star_bonus())
                {
                    getStarBonus();
                    delay.set(1000);
                    nextPhase();
                }
                else
                {
                    // Roll direction 0 is used for the A key and 1 for the B key; the sound plays
                    // only when rollDropObject returns true.
                    if (drop.rollDropObject(map, 0))
                    {
                        Sound.dropRoll(Pan);
                    }
                }
            }
            if (key.get_isPushRollBKey(KeyDevice))
            {
                if (drop.star_bonus())
                {
                    getStarBonus();
                    delay.set(1000);
                    nextPhase();
                }
                else
                {
                    if (drop.rollDropObject(map, 1))
                    {
                        Sound.dropRoll(Pan);
                    }
                }
            }
            if (key.get_isPushDownKey(KeyDevice, 0))
            {
                drop.fastFallDropObject(map);
            }
            key.Common(KeyDevice);
            // While the piece's first cell is still in row 0 with no downward offset, the key
            // counters for this pad are cleared through key.countClear.
            if (drop.objY[0] == 0 && drop.fineY <= 0)
            {
                key.countClear(KeyDevice);
            }
        }

        /// <summary>
        /// Start toggles pause only in the playing phases; before and during ready/go and in the
        /// end phases it returns false.
        /// </summary>
        bool keyInputPause(byte KeyDevice)
        {
            bool ret = false;
            if (mainPhase == PHASE_GAMEEND_LOSE || mainPhase == PHASE_GAMEEND_WIN || mainPhase <= PHASE_READY_GO_WAIT)
            {
                return false;
            }

            if (key.get_isPushStartKey(KeyDevice))
            {
                ret = true;
            }


            return ret;
        }

        bool isPadConnected(byte KeyDevice)
        {
            bool ret = false;
            if (key.get_isConnected(KeyDevice))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Returns 1 for A or Start and 2 for B or Back. The B check comes second, so when both are
        /// pressed, 2 wins. draw_button shows these same choices.
        /// </summary>
        byte keyInputEnd(byte KeyDevice)
        {
            byte endFlag = 0;
            if (key.get_isPushRollAKey(KeyDevice, 255) || key.get_isPushStartKey(KeyDevice, 255))
            {
                endFlag = 1;
            }
            if (key.get_isPushRollBKey(KeyDevice, 255) || key.get_isPushBackKey(KeyDevice, 255))
            {
                endFlag = 2;
            }
            return endFlag;
        }


        /// <summary>
        /// In PHASE_DROP_SET2 a new drop object is made and the previous turn's score is added;
        /// PHASE_DROP_SET1 skips both because no turn has been played yet. It then enters
        /// PHASE_DROP with a short delay and allows one gizmo placement this turn.
        /// </summary>
        void dropSet()
        {
            if (mainPhase == PHASE_DROP_SET2)
            {
                drop.InitDropObject();
                Sound.clear_already_drop();
                // The flag passed to AddScore is true outside versus mode.
                score.AddScore(!isVSmode());
            }
            flag_present_gizmo = true;
            setGamePhase(PHASE_DROP);

            if (drop.get_starDropFlag())
            {
                Sound.starAppear(Pan);
            }

            delay.set(100);
        }
        //フィールド上のオブジェクトを落とす
        void dropMain()
        {
            // fallDropObject returns 2 when the piece can fall no further, 1 for a move that plays
            // the drop sound, and any other value otherwise.
            byte ret = drop.fallDropObject(map);
            if (ret == 2)
            {//もう落とせないとき
                // Per-turn score counters are reset before the landing is resolved, so send2you
                // and the score panel count only this turn.
                score.init_unit_score();
                // takeoffDropObject copies the piece into the grid; it returns true when any piece
                // cell lands on a filled cell, and that ends the game with a loss.
                if (!takeoffDropObject())
                {
                    score.drawCountDown(false);
                    nextPhase();
                }
                else
                {
                    setGamePhase(PHASE_GAMEEND_LOSE);
                    stock_loser = true;
                }
            }
            else if (ret == 1)
            {
                Sound.drop(Pan);
            }
            else
            {
                Sound.clear_already_drop();
            }
        }

        /// <summary>
        /// Subphase 0 repeats every frame until compress_object reports the field settled; subphase
        /// 1 then runs compress_end and leaves the phase.
        /// </summary>
        void compress_phase()
        {
            switch (subPhase)
            {
                case 0:
                    if (compress_object())
                    {
                        nextSubPhase();
                    }
                    break;
                case 1:
                    compress_end();
                    nextPhase();
                    break;
            }
        }

        /// <summary>
        /// Animates one step of gravity and returns true only when nothing moved. In each column,
        /// scanning from the bottom, the first empty cell with a filled cell above (or an empty top
        /// cell) starts a shift. From there upward, each cell's FineY grows by 24 per call through
        /// value_hokan, and when it reaches CHARA_SIZE the cell takes the kind of the cell above
        /// it, with row 0 becoming empty. So each shift to the next row takes two calls.
        /// </summary>
        bool compress_object()
        {
            bool ret = true;
            for (byte i = 0; i < MAPSIZE_X; i++)
            {
                bool flag_end = false;
                for (int j = MAPSIZE_Y_1; j >= 0; j--)
                {
                    if (map[i, j].Kind == MAP_NONE)
                    {
                        if (j > 0)
                        {
                            if (map[i, j - 1].Kind != MAP_NONE)
                            {
                                flag_end = true;
                            }
                        }
                        else
                        {
                            flag_end = true;
                        }
                    }
                    if (flag_end)
                    {
                        byte unit = 0;
                        short fineY = map[i, j].FineY;
                        if (value_hokan(ref unit, ref fineY, CHARA_SIZE, 24))
                        {
                            if (j != 0)
                            {
                                map[i, j].Kind = map[i, j - 1].Kind;
                            }
                            else
                            {
                                map[i, j].Kind = MAP_NONE;
                            }
                            if (map[i, j].Kind != MAP_NONE)
                            {
                                // A shift that moved a real object means the column may still have
                                // gaps, so another pass is needed.
                                ret = false;
                            }
                        }
                        else
                        {
                            // A step only halfway to the next row also keeps the phase running.
                            ret = false;
                        }
                        map[i, j].FineY = fineY;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Sets AllClear when no gizmos or blocks remain and no jewel bonus was taken this turn,
        /// and clears GizmoAllClear so only one of the two bonuses is shown.
        /// </summary>
        void compress_end()
        {
            if (!get_existsField(MAP_GIZMO) && !get_existsField(MAP_BLOCK) && !score.GetStar)
            {//上から詰められたブロックがないとき
                score.AllClear = true;
                score.GizmoAllClear = false;
            }
            Sound.delete_block(Pan);
        }

        /// <summary>
        /// Subphase 0 marks full rows, subphase 1 fades them out, and subphase 2 picks the next
        /// phase.
        /// </summary>
        void delete_block()
        {
            switch (subPhase)
            {
                case 0:
                    delete_block_start();
                    break;
                case 1:
                    delete_block_main();
                    break;
                case 2:
                    delete_block_end();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ブロック消し開始
        /// </summary>
        public void delete_block_start()
        {
            bool flagDrop = false;
            bool seSet = false;
            int y;
            for (y = MAPSIZE_Y_1; y > 0; y--)
            {
                bool isrow = true;
                for (byte x = 0; x < MAPSIZE_X; x++)
                {
                    if (map[x, y].Kind != MAP_BLOCK)
                    {
                        isrow = false;
                        break;
                    }
                }
                if (isrow)
                {
                    flagDrop = true;
                    for (int x = 0; x < MAPSIZE_X; x++)
                    {
                        map[x, y].Kind = MAP_BLOCK_DEL;
                    }
                    if (mainPhase == PHASE_DEL_BLOCK1)
                    {
                        score.Delete_line1++;
                    }
                    else
                    {
                        score.Delete_line2++;
                    }
                    // set_delete_block_se is tried until one call returns true, so its sound is
                    // set at most once per pass.
                    if (!seSet)
                    {
                        seSet = set_delete_block_se();
                    }
                }
            }
            if (flagDrop)
            {
                add_comboBonus();
                Sound.erase_block(Pan);
            }
            nextSubPhase();
        }

        /// <summary>
        /// Returns true and sets up a sound when some marked row has any object left above it in
        /// rows 1 and up. Only column 0 is checked to find a marked row, because marked rows are
        /// full across; assigning 0 to y1 and y ends both loops after the first hit.
        /// </summary>
        bool set_delete_block_se()
        {
            bool sePlay = false;
            for (int y = MAPSIZE_Y_1; y > 0; y--)
            {
                if (map[0, y].Kind == MAP_BLOCK_DEL)
                {
                    for (int y1 = (y - 1); y1 > 0; y1--)
                    {
                        for (byte x = 0; x < MAPSIZE_X; x++)
                        {
                            if (map[x, y1].Kind != MAP_NONE && map[x, y1].Kind != MAP_BLOCK_DEL)
                            {
                                Sound.set_delete_block();
                                sePlay = true;
                                y1 = y = 0;
                                break;
                            }
                        }
                    }
                }
            }
            return sePlay;
        }
        /// <summary>
        /// Fades every marked cell by multiplying Alpha by 0.85 and dropping the fraction; from 255
        /// it goes 216, 183, 155 and so on, and reaches 0 on the 26th call, when the cell is reset
        /// to empty. A cell vanishing in a call adds a delay, and the subphase ends once no marked
        /// cells remain.
        /// </summary>
        private void delete_block_main()
        {
            bool flag_alpha = false;
            for (byte i = 0; i < MAPSIZE_X; i++)
            {
                for (byte j = 0; j < MAPSIZE_Y; j++)
                {
                    if (map[i, j].Kind == MAP_BLOCK_DEL)
                    {
                        map[i, j].Alpha = (byte)(map[i, j].Alpha * 0.85);
                        if (map[i, j].Alpha < 1)
                        {
                            map[i, j].init_cMap();
                            flag_alpha = true;
                        }
                    }
                }
            }
            if (flag_alpha)
            {
                delay.set(500);
            }
            if (!get_existsField(MAP_BLOCK_DEL))
            {
                nextSubPhase();
            }
        }

        /// <summary>
        /// A MAP_WATER cell on the field sends the turn into PHASE_FLOW; otherwise it moves to the
        /// next phase in order. From PHASE_DEL_BLOCK1 that skips PHASE_COMP2 when water is present.
        /// </summary>
        public void delete_block_end()
        {
            if (get_existsField(MAP_WATER))
            {
                setGamePhase(PHASE_FLOW);
            }
            else
            {
                nextPhase();
            }
        }

        /// <summary>
        /// 水の流れ系統
        /// </summary>
        public void water_flow()
        {
            switch (subPhase)
            {
                case 0:
                    start_flow_water();
                    break;
                case 1:
                    flow_main();
                    break;
                case 2:
                    end_water_flow();
                    break;
                case 3:
                    end_water_flow2();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts one flow from the first source found, in priority order: left-flowing water, then
        /// right-flowing water, then a star. get_existsField scans from the bottom row, so the
        /// lowest such cell starts first. The source cell is emptied.
        /// </summary>
        void start_flow_water()
        {
            byte mx = 0;
            byte my = 0;
            bool flag_end = true;
            if (get_existsField(MAP_WATER_LEFT, ref mx, ref my))
            {
                water.set(MAP_WATER_LEFT, mx, my);
                water.taki_set(map, mx, my);
                map[mx, my].init_cMap();
                Sound.water_start(Pan);
            }
            else if (get_existsField(MAP_WATER_RIGHT, ref mx, ref my))
            {
                water.set(MAP_WATER_RIGHT, mx, my);
                water.taki_set(map, mx, my);
                map[mx, my].init_cMap();
                Sound.water_start(Pan);
            }
            else if (get_existsField(MAP_STAR, ref mx, ref my))
            {
                // A star already on the bottom row pays the jewel bonus at once with no sweep, so
                // the flow steps are skipped.
                if (my == MAPSIZE_Y_1)
                {//最下段まで来ていたら終了
                    getStarBonus();
                    delay.set(1000);
                    flag_end = false;
                }
                else
                {
                    // The star sweep begins on the row below the star.
                    water.set(MAP_STAR, mx, (byte)(my + 1));
                    Sound.water_start(Pan);
                }
                map[mx, my].init_cMap();
            }
            else
            {
                flag_end = false;
            }

            // A real flow moves on to subphase 1 and lets stored rows be pushed up later in the
            // turn; with no flow, the two nextSubPhase calls jump straight to subphase 3.
            if (flag_end)
            {
                flag_present_block = true;
                nextSubPhase();
            }
            else
            {
                nextSubPhase();
                nextSubPhase();
            }
        }

        /// <summary>
        /// Water takes one step per frame and afterwards calls drop.set_star_flag; a star sweeps
        /// its rows through star_flow_main.
        /// </summary>
        public void flow_main()
        {
            if (water.Kind == MAP_STAR)
            {
                star_flow_main();
            }
            else
            {
                water_flow_main();
                drop.set_star_flag();
            }
        }

        /// <summary>
        /// Water may pass any cell that is not MAP_BLOCK, so gizmos, water pieces and stars do not
        /// stop it; the grid edges do.
        /// </summary>
        bool water_enable_down(byte x, byte y)
        {
            if (y < MAPSIZE_Y_1 && map[x, (y + 1)].Kind != MAP_BLOCK)
            {
                return true;
            }
            return false;
        }

        bool water_enable_left(byte x, byte y)
        {
            if (x > 0 && map[(x - 1), y].Kind != MAP_BLOCK)
            {
                return true;
            }
            return false;
        }

        bool water_enable_right(byte x, byte y)
        {
            if (x < MAPSIZE_X_1 && map[(x + 1), y].Kind != MAP_BLOCK)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// One frame of water movement. Falling down is always tried first; only when down is
        /// blocked does the water move sideways in its current direction, and when that side is
        /// blocked it reverses with changeVector. Each cell entered is checked for a gizmo and gets
        /// a waterfall mark, and the flow ends once water.turnCount reaches 2.
        /// </summary>
        void water_flow_main()
        {
            bool end = false;
            if (water_enable_down(water.X, water.Y))
            {
                end = true;
                if (water.moveDown())
                {
                    set_blow_gizmo(water.X, water.Y, true);
                    water.taki_set(map, water.X, water.Y);
                }
            }
            if (!end)
            {
                if (water.Kind == MAP_WATER_LEFT)
                {
                    if (water_enable_left(water.X, water.Y))
                    {
                        if (water.moveLeft())
                        {
                            set_blow_gizmo(water.X, water.Y, true);
                            water.taki_set(map, water.X, water.Y);
                        }
                    }
                    else
                    {
                        water.changeVector();
                    }
                }
                else
                {
                    if (water_enable_right(water.X, water.Y))
                    {
                        if (water.moveRight())
                        {
                            set_blow_gizmo(water.X, water.Y, true);
                            water.taki_set(map, water.X, water.Y);
                        }
                    }
                    else
                    {
                        water.changeVector();
                    }
                }
            }
            if (water.turnCount >= 2)
            {
                Sound.water_end(Pan);
                nextSubPhase();
            }
        }

        /// <summary>
        /// Sweeps the star row by row below where it landed. Each call visits one cell: its column
        /// is read from the table row picked by the parity of water.Y, at position turnCount. The
        /// cell is tinted, marked with a waterfall and any gizmo there is blown away.
        /// </summary>
        public void star_flow_main()
        {
            byte[,] route = new byte[,] { { 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5 }, 
                                                { 5, 5, 4, 4, 3, 3, 2, 2, 1, 1, 0, 0 } };
            byte rx = route[water.Y % 2, water.turnCount];
            water.taki_set(map, rx, water.Y);
            map[rx, water.Y].Blue = 150;
            map[rx, water.Y].Green = 150;
            set_blow_gizmo(rx, water.Y, true);
            water.turnCount++;
            // After MAPSIZE_X * 2 - 2 = 10 the count wraps to 0 and the sweep moves down a row;
            // finishing the bottom row ends the sweep.
            if (water.turnCount > (MAPSIZE_X * 2 - 2))
            {
                water.turnCount = 0;
                water.Y++;
                if (water.Y > MAPSIZE_Y_1)
                {
                    Sound.water_stop();
                    Sound.starDrop();
                    drop.star_reset();
                    nextSubPhase();
                }
            }
        }

        /// <summary>
        /// Waits until the waterfall marks and blown gizmos are gone. The water is cleared on every
        /// call, so Draw stops drawing the moving drop even while this step waits.
        /// </summary>
        public void end_water_flow()
        {
            if (!water.get_existsTaki(map) && !get_existsField(MAP_GIZMO_BLOW))
            {
                nextSubPhase();
            }
            water.set(MAP_NONE, 0, 0);
        }

        /// <summary>
        /// Gizmos busted by water, not by a star, count as a combo step; if no gizmos are left, the
        /// gizmo all-clear bonus is set. Tints from the star sweep are removed before the next
        /// phase.
        /// </summary>
        public void end_water_flow2()
        {
            if (score.Bust_gizmo != 0 && !score.GetStar)
            {
                add_comboBonus();
                if (!get_existsField(MAP_GIZMO))
                {
                    score.GizmoAllClear = true;
                }
            }
            delay.set(500);
            init_color();
            nextPhase();
        }
        /// <summary>
        /// Easy-mode preview of the path the current piece's water would take. Each piece cell is
        /// placed on the cell it would land on, the water is traced with the same rules as
        /// water_flow_main, and the placed cells are then removed, so the grid is unchanged apart
        /// from WaterRoot marks.
        /// </summary>
        void waterRootSet()
        {
            int i, j;
            for (i = 0; i < MAPSIZE_X; i++)
            {
                for (j = 0; j < MAPSIZE_Y; j++)
                {
                    map[i, j].WaterRoot = false;
                }
            }
            byte flowKind = MAP_NONE;
            byte x = 0;
            byte y = 0;
            byte[] fx = new byte[4] { 255, 255, 255, 255 };
            byte[] fy = new byte[4] { 255, 255, 255, 255 };
            // Cells are placed from index 3 down to 0, so a cell placed earlier can be the floor
            // another cell lands on.
            for (i = 3; i >= 0; i--)
            {
                if (drop.now[i] != MAP_NONE)
                {
                    for (j = drop.objY[i]; j < MAPSIZE_Y; j++)
                    {
                        if ((j == MAPSIZE_Y_1) || (map[drop.objX[i], (j + 1)].Kind != MAP_NONE))
                        {
                            // If the landing cell is already filled, that piece cell is not placed
                            // and its fx/fy stay 255, so the clean-up loop skips it.
                            if (map[drop.objX[i], j].Kind != MAP_NONE)
                            {
                                break;
                            }
                            map[drop.objX[i], j].Kind = drop.now[i];
                            fx[i] = drop.objX[i];
                            fy[i] = (byte)j;
                            if (drop.now[i] == MAP_WATER_LEFT || drop.now[i] == MAP_WATER_RIGHT)
                            {
                                x = fx[i];
                                y = fy[i];
                                flowKind = drop.now[i];
                                map[x, y].WaterRoot = true;
                            }
                            break;
                        }
                    }
                }
            }
            if (flowKind != MAP_NONE)
            {
                // abortK counts side turns since the last downward move, and two in a row end the
                // trace. For example, water walled in on both sides turns once at each wall and
                // stops.
                int abortK = 0;
                while (abortK < 2)
                {
                    if (water_enable_down(x, y))
                    {
                        y++;

                        abortK = 0;
                        map[x, y].WaterRoot = true;
                    }
                    else if (flowKind == MAP_WATER_LEFT)
                    {
                        if (water_enable_left(x, y))
                        {
                            x--;
                            map[x, y].WaterRoot = true;
                        }
                        else
                        {
                            abortK++;
                            flowKind = MAP_WATER_RIGHT;
                        }
                    }
                    else
                    {
                        if (water_enable_right(x, y))
                        {
                            x++;
                            map[x, y].WaterRoot = true;
                        }
                        else
                        {
                            abortK++;
                            flowKind = MAP_WATER_LEFT;
                        }
                    }
                }
            }
            // Removes the piece cells placed above, so the preview leaves no objects behind.
            for (int kk = 0; kk < 4; kk++)
            {
                if (fx[kk] != 255)
                {
                    map[fx[kk], fy[kk]].Kind = MAP_NONE;
                }
            }
            // The preview alpha fades by 1.5 percent per call and jumps back to 255 once it drops
            // below 130, giving a pulsing overlay.
            if (drop.waterRootAlpha < 130)
            {
                drop.waterRootAlpha = 255;
            }
            drop.waterRootAlpha = (byte)(drop.waterRootAlpha * 0.985);
        }

        /// <summary>
        /// Turns a gizmo at (x, y) into a flying blown gizmo and counts it for this turn and for
        /// the star meter; it returns false and does nothing for any other cell. The horizontal
        /// push follows the water's direction, and every kind except left-flowing water pushes to
        /// the right, including a star sweep.
        /// </summary>
        public bool set_blow_gizmo(byte x, byte y, bool se)
        {
            bool ret = false;
            if (map[x, y].Kind == MAP_GIZMO)
            {
                map[x, y].Kind = MAP_GIZMO_BLOW;
                if (water.Kind == MAP_WATER_LEFT)
                {
                    map[x, y].setDelta(-2, -12);
                }
                else
                {
                    map[x, y].setDelta(2, -12);
                }
                water.gizmo_set(map, x, y);
                score.Bust_gizmo++;
                score.Bust_gizmo_total++;
                if (se)
                {
                    Sound.gizmo_blow(Pan);
                }
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// 解るような配置にする
        /// </summary>
        /// <returns></returns>
        bool takeoffDropObject()
        {
            bool gameOver = false;
            for (int i = 0; i < 4; i++)
            {
                if (drop.now[i] != MAP_NONE)
                {
                    if (map[drop.objX[i], drop.objY[i]].Kind != MAP_NONE)
                    {
                        gameOver = true;
                    }
                    map[drop.objX[i], drop.objY[i]].Kind = drop.now[i];
                    drop.now[i] = MAP_NONE;
                }
            }
            return gameOver;
        }

        /// <summary>
        /// Records the jewel bonus for this turn, resets the drop's star state, and stops the water
        /// sound.
        /// </summary>
        void getStarBonus()
        {
            score.GetStar = true;
            drop.star_reset();
            Sound.getStar(Pan);
            Sound.water_stop();
            Sound.starDrop();
        }

        /// <summary>
        /// Cancels two counts against each other: the larger keeps the difference and the other
        /// becomes 0. With a = 2 and b = 5 the result is a = 0 and b = 3; equal counts both become
        /// 0.
        /// </summary>
        void calc_sousai(ref Byte a, ref Byte b)
        {
            if (a > b)
            {
                a -= b;
                b = 0;
            }
            else
            {
                b -= a;
                a = 0;
            }
        }


        /// <summary>
        /// Jumps to any main phase and restarts its subphase steps at 0.
        /// </summary>
        void setGamePhase(byte phase)
        {
            mainPhase = phase;
            subPhase = 0;
        }
        /// <summary>
        /// Moves to the next phase number; it relies on the constants being in turn order.
        /// </summary>
        void nextPhase()
        {
            mainPhase++;
            subPhase = 0;
        }
        /// <summary>
        /// Steps within a phase; the handlers read subPhase on the next frame.
        /// </summary>
        void nextSubPhase()
        {
            subPhase++;
        }

        /// <summary>
        /// hokan and delta
        /// </summary>
        /// <param name="val"></param>
        /// <param name="hokan"></param>
        /// <param name="goal"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        static public bool value_hokan(ref byte val, ref short hokan, Int16 goal, Int16 delta)
        {
            bool ret = false;
            hokan += delta;
            if (Math.Abs(hokan) >= Math.Abs(goal))
            {
                if (delta > 0)
                {
                    val++;
                }
                else if (delta < 0)
                {
                    val--;
                }
                hokan = 0;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Only asks whether any cell of the given kind exists; the position found is thrown away.
        /// </summary>
        public bool get_existsField(byte kind)
        {
            byte x = 0;
            byte y = 0;
            return get_existsField(kind, ref x, ref y);
        }

        //ブロックがあるかどうか
        public bool get_existsField(byte kind, ref byte x, ref byte y)
        {
            bool ret = false;
            for (int j = MAPSIZE_Y_1; j >= 0 && !ret; j--)
            {
                for (byte i = 0; i < MAPSIZE_X; i++)
                {
                    if (map[i, j].Kind == kind)
                    {
                        ret = true;
                        x = i;
                        y = (byte)j;
                        i = MAPSIZE_X;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Pushes stored garbage rows up from the bottom, one row at a time, and leaves once none
        /// are stored or no flow happened this turn.
        /// </summary>
        void present_block()
        {
            if (stock_block != 0 && flag_present_block)
            {
                // When the field is at rest, every row moves up one index (the top row's contents
                // are overwritten), a full block row with one gizmo at stock_gizmo_rx goes in at
                // the bottom, and every cell gets FineY = CHARA_SIZE so it is still drawn at its
                // old place.
                if (map[0, 0].FineY == 0)
                {
                    for (byte i = 0; i < MAPSIZE_X; i++)
                    {
                        for (byte j = 1; j < MAPSIZE_Y; j++)
                        {
                            map[i, j - 1].Kind = map[i, j].Kind;
                            map[i, j - 1].FineY = CHARA_SIZE;
                        }
                        map[i, MAPSIZE_Y_1].Kind = MAP_BLOCK;
                        map[i, MAPSIZE_Y_1].FineY = CHARA_SIZE;
                    }
                    map[stock_gizmo_rx, MAPSIZE_Y_1].Kind = MAP_GIZMO;
                    Sound.stock_block(Pan);
                }
                else
                {
                    for (byte j = 0; j < MAPSIZE_Y; j++)
                    {
                        for (byte i = 0; i < MAPSIZE_X; i++)
                        {
                            // Later calls slide the cells up 4 pixels at a time; from 48, twelve
                            // calls bring FineY back to 0, and only then is one stored row counted
                            // as delivered.
                            map[i, j].FineY -= 4;
                        }
                    }

                    if (map[0, 0].FineY == 0)
                    {
                        stock_block--;
                    }
                }
            }
            else
            {
                flag_present_block = false;
                nextPhase();
            }
        }

        /// <summary>
        /// Places stored gizmos in the empty cells of the top row, one per column, starting at
        /// stock_gizmo_rx and wrapping: with stock_gizmo_rx = 4 the columns are 4, 5, 0, 1, 2, 3.
        /// At most six can land per turn; the rest stay stored. PHASE_COMP5 then lets them fall.
        /// </summary>
        void present_gizmo()
        {
            if (stock_gizmo > 0)
            {
                Sound.stock_gizmo(Pan);
            }
            if (flag_present_gizmo)
            {
                for (byte i = 0; i < MAPSIZE_X; i++)
                {
                    if (stock_gizmo > 0)
                    {
                        byte x = (byte)((i + stock_gizmo_rx) % MAPSIZE_X);
                        if (map[x, 0].Kind == MAP_NONE)
                        {
                            map[x, 0].Kind = MAP_GIZMO;
                            stock_gizmo--;
                        }
                    }
                }
            }
            flag_present_gizmo = false;
            nextPhase();
        }

        /// <summary>
        /// Up and down move the choice between 0 and DIFFICULTY.MAX_1, and A confirms and goes to
        /// ready/go.
        /// </summary>
        void select_difficulty()
        {
            if (key.get_isPushUpKey(KeyDevice))
            {
                if (score.Difficulty > 0)
                {
                    score.Difficulty--;
                    Sound.title_select(64);
                }
            }
            if (key.get_isPushDownKey(KeyDevice))
            {
                if (score.Difficulty < (byte)DIFFICULTY.MAX_1)
                {
                    score.Difficulty++;
                    Sound.title_select(64);
                }
            }

            if (key.get_isPushRollAKey(KeyDevice))
            {
                nextPhase();
            }
        }

        /// <summary>
        /// Runs once: starts the ready/go animation, resets the sounds, sets up the score for the
        /// chosen difficulty and moves to PHASE_READY_GO_WAIT with a long delay. That wait phase
        /// then just moves on to the first drop.
        /// </summary>
        void ready_go()
        {
            movie[0].start();
            movie[1].stop();
            movie[2].stop();
            Sound.BGMVolumeDown(false);
            Sound.seStop();
            Sound.gizmoStop();
            Sound.readygo(Pan);
            score.init_difficulty(isVSmode());
            nextPhase();
            delay.set(4000);
        }

        /// <summary>
        /// Loss sequence: subphase 0 starts the animation and sound, 1 darkens the field row by
        /// row, 2 waits, 3 handles a new high score, and 4 waits for Replay (1) or Title (2).
        /// </summary>
        byte gameEnd_lose(ref cMsg sendMsg)
        {
            byte endFlag = 0;
            switch (subPhase)
            {
                case 0:
                    gameEnd_blue_start();
                    movie[1].start();
                    Sound.gameEnd();
                    Sound.lose(Pan);
                    nextSubPhase();
                    // updateHighScore gives the 1-based rank this score would take, or 0; it is
                    // read again on each frame in subphase 3.
                    if (updateHighScore() != 0)
                    {
                        Sound.HighScore(64);
                    }
                    break;
                case 1:
                    gameEnd_blue();
                    break;
                case 2:
                    delay.set(1000);
                    nextSubPhase();
                    break;
                case 3:
                    if (updateHighScore() != 0)
                    {
                        // A confirms the entry and sends the rank in UpdateHighScore; Y only sends
                        // KeyBoardOn and stays in this subphase.
                        if (key.get_isPushRollAKey(KeyDevice))
                        {
                            sendMsg.UpdateHighScore = updateHighScore();
                            Sound.pause(Pan, true);
                            nextSubPhase();
                        }
                        if (key.get_isPushYKey(KeyDevice))
                        {
                            sendMsg.KeyBoardOn = true;
                        }
                    }
                    else
                    {
                        nextSubPhase();
                    }
                    break;
                case 4:
                    endFlag = keyInputEnd(KeyDevice);
                    break;
                default:
                    break;
            }
            return endFlag;
        }
        /// <summary>
        /// Win sequence: the animation starts and the rank is sent at once, there is a delay, and
        /// subphase 2 calls nextSubPhase twice, so there is no subphase 3 and the game waits in 4
        /// for Replay or Title.
        /// </summary>
        byte gameEnd_win(ref cMsg sendMsg)
        {
            byte endFlag = 0;
            switch (subPhase)
            {
                case 0:
                    movie[2].start();
                    sendMsg.UpdateHighScore = updateHighScore();
                    Sound.gameEnd();
                    Sound.win(Pan);
                    nextSubPhase();
                    break;
                case 1:
                    delay.set(2400);
                    nextSubPhase();
                    break;
                case 2:
                    nextSubPhase();
                    nextSubPhase();
                    break;
                case 4:
                    endFlag = keyInputEnd(KeyDevice);
                    break;
                default:
                    break;
            }
            return endFlag;
        }
        void gameEnd_blue_start()
        {
            map_blue_y = 0;
        }

        /// <summary>
        /// Each call darkens the current row by 30 per channel; when red falls below 95, the row is
        /// set to 90 on all channels and the next row starts. From 255 that takes six calls per row
        /// (255, 225, ..., 75, then set to 90). The subphase ends after the bottom row.
        /// </summary>
        void gameEnd_blue()
        {
            bool flag = false;
            for (byte x = 0; x < MAPSIZE_X; x++)
            {
                map[x, map_blue_y].Red -= 30;
                map[x, map_blue_y].Green -= 30;
                map[x, map_blue_y].Blue -= 30;
                if (map[x, map_blue_y].Red < 95)
                {
                    map[x, map_blue_y].Red = 90;
                    map[x, map_blue_y].Green = 90;
                    map[x, map_blue_y].Blue = 90;
                    flag = true;
                }
            }
            if (flag)
            {
                map_blue_y++;
            }
            if (map_blue_y > MAPSIZE_Y_1)
            {
                nextSubPhase();
            }
        }
        /// <summary>
        /// Restores each cell's colour, which removes the tint left by the star sweep.
        /// </summary>
        void init_color()
        {
            for (byte i = 0; i < MAPSIZE_X; i++)
            {
                for (byte j = 0; j < MAPSIZE_Y; j++)
                {
                    map[i, j].init_cMap_color();
                }
            }
        }

        /// <summary>
        /// clear field
        /// </summary>
        public void clearField()
        {
            for (byte i = 0; i < MAPSIZE_X; i++)
            {
                for (byte j = 0; j < MAPSIZE_Y; j++)
                {
                    map[i, j].init_cMap();
                }
            }
        }

        void add_comboBonus()
        {
            score.Combo++;
            Sound.comboBonus(Pan, score.Combo);
        }

        /// <summary>
        /// 10の位が9でレベルが10になった時
        /// </summary>
        public bool get_level9to10()
        {
            bool ret = false;
            if ((score.Past_level % 10) == 9 && (score.Level % 10) == 0)
            {
                ret = true;
            }
            score.Past_level = score.Level;
            return ret;
        }

        /// <summary>
        /// Reads ComData, so it needs Update to have stored ComData first.
        /// </summary>
        bool isVSmode()
        {
            return (ComData.gameMode == Game1.MODE_VS);
        }

        /// <summary>
        /// Returns i + 1 for the first of the ten table entries whose score is below
        /// Score_for_draw, or 0 when none is. With entries 500, 300, ... and a score of 400, the
        /// rank is 2.
        /// </summary>
        byte updateHighScore()
        {
            byte ret = 0;
            for (byte i = 0; i < 10; i++)
            {
                if (ComData.highScore[i].score < score.Score_for_draw)
                {
                    ret = (byte)(i + 1);
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Draws the mode menu with a bouncing cursor. yAry holds bounce offsets ending in the
        /// -10000 sentinel. xidx moves the cursor and yidx moves the 2P prompt, and each steps once
        /// per call and wraps to 0 before reaching the sentinel.
        /// </summary>
        public void draw_title_select(SpriteBatch spriteBatch, byte subPhase, cComData ComData)
        {
            Color col_white = new Color((byte)200, (byte)255, (byte)100);
            Color col_black = new Color((byte)70, (byte)180, (byte)50);
            int[] yAry = new int[]{1, 2, 3, 5, 6, 8, 10, 13, 15, 18, 21, 20, 17, 15, 13, 11, 10, 8, 7, 6, 5, 5, 4, 4, 3, 3, 2, 2, 1, -10000};
            xidx = (yAry[xidx + 1] == -10000) ? 0 : (xidx + 1);
            yidx = (yAry[yidx + 1] == -10000) ? 0 : (yidx + 1);
            if (yAry[xidx] == -10000)
            {
                xidx = yidx = 0;
            }
            // Past subphase 1, the step back undoes the step forward, so the cursor bounce stops;
            // past subphase 9 the same happens to the prompt.
            if (subPhase > 1)
            {
                xidx = (xidx == 0) ? 0 : xidx - 1;
            }
            if (subPhase > 9)
            {
                yidx = (yidx == 0) ? 0 : yidx - 1;
            }

            // Subphase 9 dims the menu and shows the prompt to press a button on the second pad.
            if (subPhase == 9)
            {
                col_white = new Color((byte)100, (byte)125, (byte)50);
                col_black = new Color((byte)35, (byte)90, (byte)45);
            }

            int y = 370;
            // The cursor row comes from ComData.gameMode: menu item k is drawn at 370 + 50 * (k +
            // 1), and the cursor is 5 pixels above item gameMode.
            drawSprite(spriteBatch, TEX.WATER_RIGHT1, 440 + yAry[xidx], y + (ComData.gameMode + 1) * 50 - 5, Color.White);
            draw_string(spriteBatch, font_mvboli, ComData.language, new string[] { "1 Player Mode", "ひとりでモード" }, new Vector2(540, y += 50), col_white, col_black);
            draw_string(spriteBatch, font_mvboli, ComData.language, new string[] { "2 Players Mode", "ふたりでモード" }, new Vector2(540, y += 50), col_white, col_black);
            draw_string(spriteBatch, font_mvboli, ComData.language, new string[] { "Versus Mode", "たいせんモード" }, new Vector2(540, y += 50), col_white, col_black);
            draw_string(spriteBatch, font_mvboli, ComData.language, new string[] { "Exit", "おしまい" }, new Vector2(540, y += 50), col_white, col_black);

            if (ComData.trial)
            {
                draw_string(spriteBatch, font_mvboli, ComData.language, new string[] { "Unlock Full Version", "完全版にする" }, new Vector2(540, y += 50), col_white, col_black);
            }
            if (subPhase == 9)
            {
                draw_string(spriteBatch, font_mvboli, ComData.language,
                new string[] { "Push 2P Controller Button", "2Pコントローラのボタンをおして" }, new Vector2(430, 400 + yAry[yidx] / 2), Color.White, Color.Aqua);
            }
            draw_string(spriteBatch, font_segoe, ComData.language, new string[] { "RB   : High Score List", "RB   : ハイスコアリスト" }, new Vector2(930, 450), Color.White, Color.Blue);
            draw_string(spriteBatch, font_segoe, ComData.language, new string[] { "RBx2 : Tutorial", "RBx2 : チュートリアル" }, new Vector2(930, 475), Color.White, Color.Blue);
        }
        /// <summary>
        /// Draws the ten-entry score table from ComData, one row every 20 pixels starting at y =
        /// 440. Each row's shadow colour changes by fixed steps; the first variable in the Color
        /// call goes into the red channel, so row 1 gets (180, 90, 25) and row 10 gets (0, 0, 250).
        /// </summary>
        public void draw_title_score(SpriteBatch spriteBatch, byte subPhase, cComData ComData)
        {
            drawSprite(spriteBatch, TEX.TITLE, 300, 50, Color.White);
            byte basicB = 200;
            byte basicG = 100;
            byte basicR = 0;

            ushort y = 420;
            byte deltaB = 20;
            byte deltaG = 10;
            byte deltaR = 25;
            string s;
            for (int i = 0; i < 10; i++)
            {
                draw_string(spriteBatch, font_segoe, ComData.language, new string[] { string.Format("Rank{0,2:d}.", i + 1), string.Format("{0,2:d}位.", i + 1) }, new Vector2(430, y += 20), Color.White, new Color(basicB -= deltaB, basicG -= deltaG, basicR += deltaR));
                // Names are padded to 35 characters and scores to 11 zero-filled digits, so the
                // columns line up.
                s = string.Format("{0,-35}", ComData.highScore[i].acount);
                draw_string(spriteBatch, font_segoe, ComData.language, new string[] { s, s }, new Vector2(520, y), Color.White, new Color(basicB, basicG, basicR));
                s = string.Format("{0,11:d11}", ComData.highScore[i].score);
                draw_string(spriteBatch, font_segoe, ComData.language, new string[] { s, s }, new Vector2(750, y), Color.White, new Color(basicB, basicG, basicR));
            }
            draw_string(spriteBatch, font_segoe, ComData.language, new string[] { "RB   : Tutorial", "RB   : チュートリアル" }, new Vector2(930, 475), Color.White, Color.Blue);
        }

        /// <summary>
        /// Draws the controls picture, page number and page for tutorial screens. The subPhase
        /// values used here equal the TITLE members minus 2, so TUTO1 - 2 is page 1 and TUTO6 - 2
        /// is page 6, where the prompt changes to going back to the title.
        /// </summary>
        public void draw_title_tuto(SpriteBatch spriteBatch, byte subPhase, cComData ComData)
        {
            int x = 950;
            int y = 150;
            drawSprite(spriteBatch, TEX.CONTROL, x, y, Color.White);
            draw_string(spriteBatch, font_mongol, ComData.language, new string[] { "Song Select", "曲選択" }, new Vector2(x, y), Color.GreenYellow, Color.Navy);
            draw_string(spriteBatch, font_mongol, ComData.language, new string[] { "Pause", "ポーズ" }, new Vector2(x + 180, y), Color.GreenYellow, Color.Navy);
            draw_string(spriteBatch, font_mongol, ComData.language, new string[] { "Move", "移動" }, new Vector2(x + 40, y + 260), Color.GreenYellow, Color.Navy);
            draw_string(spriteBatch, font_mongol, ComData.language, new string[] { "Roll", "回転" }, new Vector2(x + 200, y + 260), Color.GreenYellow, Color.Navy);
            string[] s = new string[] { "", "" };
            s[0] = string.Format("Tutorial ({0:d}/6)", (byte)(subPhase - (byte)(TITLE.TUTO1 - 2) + 1));
            s[1] = string.Format("チュートリアル ({0:d}/6)", (byte)(subPhase - (byte)(TITLE.TUTO1 - 2) + 1));
            draw_string(spriteBatch, font_mvboli, ComData.language, s, new Vector2(80, 90), Color.White, Color.Green);
            if (subPhase != (byte)TITLE.TUTO6 - 2)
            {
                draw_string(spriteBatch, font_segoe, ComData.language, new string[] { "RB   : Next", "RB   : 次" }, new Vector2(930, 475), Color.White, Color.Blue);
            }
            else
            {
                draw_string(spriteBatch, font_segoe, ComData.language, new string[] { "RB   : Back to Title", "RB   : タイトル画面へ" }, new Vector2(930, 475), Color.White, Color.Blue);
            }

            switch (subPhase)
            {
                case (byte)TITLE.TUTO1 - 2:
                    draw_title_tuto1(spriteBatch, ComData);
                    break;
                case (byte)TITLE.TUTO2 - 2:
                    draw_title_tuto2(spriteBatch, ComData);
                    break;
                case (byte)TITLE.TUTO3 - 2:
                    draw_title_tuto3(spriteBatch, ComData);
                    break;
                case (byte)TITLE.TUTO4 - 2:
                    draw_title_tuto4(spriteBatch, ComData);
                    break;
                case (byte)TITLE.TUTO5 - 2:
                    draw_title_tuto5(spriteBatch, ComData);
                    break;
                case (byte)TITLE.TUTO6 - 2:
                    draw_title_tuto6(spriteBatch, ComData);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Each anser array holds one string per language and draw_string picks by
        /// ComData.language. Highlighted words are drawn again in a second colour at a pixel offset
        /// that depends on the language, over spaces or the same word in the line below.
        /// </summary>
        void draw_title_tuto1(SpriteBatch spriteBatch, cComData ComData)
        {

            int x, y, ax;
            string[] anser = new string[] { "", "" };
            drawSprite(spriteBatch, TEX.TUTO1, 100, 170, Color.White);
            x = 110;
            y = 450;
            anser[0] = "       and        fall at random and";
            anser[1] = "ブロックとギズモくんがランダムに落ちてくるので、";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            anser[0] = "Blocks";
            anser[1] = "ブロック";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.Red, Color.Green);
            anser[0] = "Gizmos";
            anser[1] = "ギズモ";
            if (ComData.language == (int)LANGUAGE.ENGLISH)
            {
                ax = x + 206;
            }
            else
            {

                ax = x + 137;
            }
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(ax, y), Color.GreenYellow, Color.Green);
            y = y + 50;
            anser[0] = "pile up at the bottom of the screen. ";
            anser[1] = "それをうまくつみあげてください。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 50;
            anser[0] = "Sometimes a water drop falls ";
            anser[1] = "時々、水が落ちてくるので、それを使って";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            anser[0] = "water";
            anser[1] = "水";
            if (ComData.language == (int)LANGUAGE.ENGLISH)
            {
                ax = x + 226;
            }
            else
            {
                ax = x + 86;
            }
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(ax, y), Color.SkyBlue, Color.Green);
            y = y + 50;
            anser[0] = "that can be used to clear Gizmos.";
            anser[1] = "ギズモくんを流して、やっつけることができます。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(110, y), Color.White, Color.Green);
        }
        void draw_title_tuto2(SpriteBatch spriteBatch, cComData ComData)
        {

            int x, y;
            string[] anser = new string[] { "", "" };
            drawSprite(spriteBatch, TEX.TUTO_WATER, 100, 170, Color.White);
            x = 110;
            y = 460;
            y = y + 45;
            anser[0] = "A water drop will flow in the direction of";
            anser[1] = "水は、まず、矢印の方向に流れます。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 45;
            anser[0] = "the arrow on it. Learn how to use the water";
            anser[1] = "水の動きを理解することが、上達への";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 45;
            anser[0] = "flow to clear as many Gizmos as possible.";
            anser[1] = "近道と言えるでしょう。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 45;
            anser[0] = "   ";
            anser[1] = "";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
        }
        void draw_title_tuto3(SpriteBatch spriteBatch, cComData ComData)
        {

            int x, y;
            string[] anser = new string[] { "", "" };
            drawSprite(spriteBatch, TEX.TUTO_BLOCK, 100, 170, Color.White);
            x = 110;
            y = 530;
            anser[0] = "When a row is completely filled ";
            anser[1] = "ブロックは、横一列にそろえると消えます。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 50;
            anser[0] = "with blocks it will disappear.";
            anser[1] = "";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
        }
        void draw_title_tuto4(SpriteBatch spriteBatch, cComData ComData)
        {

            int x, y;
            string[] anser = new string[] { "", "" };
            drawSprite(spriteBatch, TEX.TUTO_COMBO, 100, 170, Color.White);
            x = 110;
            y = 490;
            anser[0] = "If you clear some Gizmos causing blocks to ";
            anser[1] = "ギズモくんをやっつけ、つづけてブロックを消すと、";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 45;
            anser[0] = "fall and form rows you will receive a x1.5";
            anser[1] = "コンボボーナスとなり、１.５倍になります。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 45;
            anser[0] = "combo bonus.  In addition, x2 Combo bonus・・・";
            anser[1] = "さらに、２倍になるコンボボーナスも・・・";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 45;
            anser[0] = "";
            anser[1] = "";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
        }
        void draw_title_tuto5(SpriteBatch spriteBatch, cComData ComData)
        {
            int x, y;
            string[] anser = new string[] { "", "" };
            drawSprite(spriteBatch, TEX.TUTO_STAR, 50, 170, Color.White);
            x = 460;
            y = 230;
            anser[0] = "The meter in the lower ";
            anser[1] = "ギズモくんをやっつけると、";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 50;
            anser[0] = "right fills as Gizmos";
            anser[1] = "右下のメーターが";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 50;
            anser[0] = "are cleared.  ";
            anser[1] = "たまっていきます。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 50;
            anser[0] = "";
            anser[1] = "メーターがいっぱいになると、";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 50;
            anser[0] = "When full,  a jewel";
            anser[1] = "宝石がふってきます。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            anser[0] = "jewel";
            anser[1] = "宝石";
            if (ComData.language == (int)LANGUAGE.ENGLISH)
            {
                x = x + 240;
            }
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.Yellow, Color.Green);

            x = 90;
            y = 480;
            anser[0] = "appears that will clear all Gizmos below it";
            anser[1] = "宝石を落とすと、それより下のギズモくんを";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 50;
            anser[0] = "when dropped.";
            anser[1] = "すべてやっつけることができます。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 50;
            // The English line leaves spaces where the A and B button icons are drawn below; the
            // icon x positions depend on the language.
            anser[0] = "Push    or    before the star drops to get ";
            anser[1] = "落ちるまえに、   または   ボタンを押すと、";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            if (ComData.language == (int)LANGUAGE.ENGLISH)
            {
                x = x + 90;
            }
            else
            {
                x = x + 210;
            }
            drawSprite(spriteBatch, TEX.BUTTON_A, x, y - 5, Color.White);
            if (ComData.language == (int)LANGUAGE.ENGLISH)
            {
                x = x + 115;
            }
            else
            {
                x = x + 150;
            }
            drawSprite(spriteBatch, TEX.BUTTON_B, x, y - 5, Color.White);
            y = y + 50;
            anser[0] = "a jewel bonus!!";
            anser[1] = "ジュエルボーナスで、高得点!!";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(90, y), Color.White, Color.Green);
        }
        void draw_title_tuto6(SpriteBatch spriteBatch, cComData ComData)
        {
            int x, y;
            string[] anser = new string[] { "", "" };
            drawSprite(spriteBatch, TEX.TUTO_GAMEOVER, 100, 170, Color.White);
            x = 110;
            y = 530;
            anser[0] = "When the screen is full it's game over.";
            anser[1] = "上までつんでしまうと、ゲームオーバーになります。";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
            y = y + 50;
            anser[0] = "";
            anser[1] = "";
            draw_string(spriteBatch, font_mvboli, ComData.language, anser, new Vector2(x, y), Color.White, Color.Green);
        }
        /// <summary>
        /// Draws one full title screen in its own Begin/End batch: the high score, then the score
        /// list, a tutorial page or the mode menu by subPhase, then the language and storage
        /// prompts. A warning is added when storage is not ready.
        /// </summary>
        public void draw_title(SpriteBatch spriteBatch, byte subPhase, cComData ComData, bool storageComp)
        {
            string s = "";

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            s = string.Format("High Score : {0,11:d11}", ComData.highScoreNow);

            draw_string(spriteBatch, font_ipagothic, ComData.language, new string[] { s, s },
                        new Vector2(730, 30), Color.Yellow, Color.Red);

            switch (subPhase)
            {
                case (byte)TITLE.SCORE - 2:
                    drawSprite(spriteBatch, TEX.TITLE, 300, 50, Color.White);
                    draw_title_score(spriteBatch, subPhase, ComData);
                    break;
                case (byte)TITLE.TUTO1 - 2:
                case (byte)TITLE.TUTO2 - 2:
                case (byte)TITLE.TUTO3 - 2:
                case (byte)TITLE.TUTO4 - 2:
                case (byte)TITLE.TUTO5 - 2:
                case (byte)TITLE.TUTO6 - 2:
                    draw_title_tuto(spriteBatch, subPhase, ComData);
                    break;
                default:
                    drawSprite(spriteBatch, TEX.TITLE, 300, 50, Color.White);
                    draw_title_select(spriteBatch, subPhase, ComData);
                    break;
            }

            drawSprite(spriteBatch, TEX.BUTTON_X, 940, 510, 32, 32, Color.White);
            draw_string(spriteBatch, font_segoe, ComData.language, new string[] { " : to Japanese(日本語)", " : 英語版へ(English)" }, new Vector2(974, 516), Color.White, Color.Blue);
            drawSprite(spriteBatch, TEX.BUTTON_Y, 940, 550, 32, 32, Color.White);
            draw_string(spriteBatch, font_segoe, ComData.language, new string[] { " : Select Storage Device.", " : ストレージ機器選択" }, new Vector2(974, 556), Color.White, Color.Blue);
            if (!storageComp)
            {
                draw_string(spriteBatch, font_segoe, ComData.language, new string[] { "Can't save Score", "セーブできません" }, new Vector2(1000, 580), Color.Red, Color.Black);
            }
            int baseY = 620;
            draw_string(spriteBatch, font_segoe, ComData.language, new string[] { "Programmed by calnezo", "Programmed by calnezo" }, new Vector2(965, baseY), Color.White, Color.DarkRed);
            draw_string(spriteBatch, font_segoe, ComData.language, new string[] { "Music & SE by VeldeFen", "Music & SE by VeldeFen" }, new Vector2(965, baseY += 30), Color.White, Color.DarkGreen);
            spriteBatch.End();

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (mainPhase != PHASE_NONE)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                drawSprite(spriteBatch, TEX.RECTANGLE, 0, CHARA_SIZE, Color.White);
                draw_waterMeter(spriteBatch);
                draw_Present(spriteBatch);
                // The falling piece is hidden once the game is won.
                if (mainPhase != PHASE_GAMEEND_WIN)
                {
                    draw_dropObject(spriteBatch);
                }
                draw_NextdropObject(spriteBatch);
                draw_fieldObject(spriteBatch);
                draw_blowGizmo(spriteBatch);
                draw_score(spriteBatch);
                if (water.Kind == MAP_WATER_LEFT || water.Kind == MAP_WATER_RIGHT)
                {//水ブロック
                    draw_WaterFlow(spriteBatch);
                }
                draw_difficulty(spriteBatch);
                draw_movie(spriteBatch);
                // In the end phases, the high-score panel is shown until subphase 4, and then the
                // Replay and Title buttons are shown.
                if (mainPhase == PHASE_GAMEEND_LOSE || mainPhase == PHASE_GAMEEND_WIN)
                {
                    if (subPhase < 4)
                    {
                        draw_highscoreUpdate(spriteBatch);
                    }
                    else
                    {
                        draw_button(spriteBatch, 0);
                    }
                }
                if (pause_flag)
                {
                    draw_button(spriteBatch, 1);
                    draw_pause(spriteBatch);
                }
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                draw_flowTaki(spriteBatch);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Shows the four difficulty choices 70 pixels apart from y = 170; the cursor is placed at
        /// 170 + Difficulty * 70, and yure.hane() gives its horizontal offset.
        /// </summary>
        private void draw_difficulty(SpriteBatch spriteBatch)
        {
            if (mainPhase != PHASE_DIFFICULTY)
            {
                return;
            }
            int y = 100;
            draw_string(spriteBatch, font_mvboli, ComData.language,
                new string[] { "Easy", "かんたん" }, new Vector2(70, y += 70),
                new Color(255, 255, 255), new Color((byte)60, (byte)60, (byte)120));
            draw_string(spriteBatch, font_mvboli, ComData.language,
                new string[] { "Normal", "ふつう" }, new Vector2(70, y += 70),
                new Color(255, 255, 255), new Color((byte)60, (byte)60, (byte)120));
            draw_string(spriteBatch, font_mvboli, ComData.language,
                new string[] { "Hard", "むずかしい" }, new Vector2(70, y += 70),
                new Color(255, 255, 255), new Color((byte)60, (byte)60, (byte)120));
            draw_string(spriteBatch, font_mvboli, ComData.language,
                new string[] { "Heaven", "おに" }, new Vector2(70, y += 70),
                new Color(255, 255, 255), new Color((byte)60, (byte)60, (byte)120));
            drawSprite(spriteBatch, TEX.WATER_RIGHT1, -10 + yure.hane(), 170 + (score.Difficulty * 70), Color.White);
        }
        /// <summary>
        /// Shown only when this score makes the table and is not zero. A new Random is made each
        /// frame, so the rank text changes colour every frame; the name comes from the gamer tag
        /// for this field's pad.
        /// </summary>
        private void draw_highscoreUpdate(SpriteBatch spriteBatch)
        {
            if (updateHighScore() != 0 && score.Score != 0)
            {
                Random r = new Random();
                byte red = (byte)(r.Next() % 100 + 155);
                byte green = (byte)(r.Next() * 6 % 50 + 205);
                byte blue = (byte)(r.Next() * 9 % 220 + 35);
                draw_string(spriteBatch, font_mvboli, ComData.language,
                    new string[] { string.Format("Your Score is rank {0}.", updateHighScore()), string.Format("{0}位にランクインしました", updateHighScore()) },
                    new Vector2(-30, 360 + 30), new Color(red, green, blue), Color.Red);
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { "Your name: ", "お名前 : " },
                    new Vector2(-20, 390 + 85), Color.White, Color.Blue);
                draw_string(spriteBatch, font_mvboli, ComData.language,
                    new string[] { ComData.gamerTag[KeyDevice], ComData.gamerTag[KeyDevice] },
                    new Vector2(110, 430 + 30), Color.Yellow, Color.Red);
                drawSprite(spriteBatch, TEX.BUTTON_A, -20, 390 + 135, Color.White);
                draw_string(spriteBatch, font_mvboli, ComData.language,
                    new string[] { "Ok", "けってい" }, new Vector2(50, 390 + 140), Color.White, Color.SlateBlue);
                drawSprite(spriteBatch, TEX.BUTTON_Y, -20, 390 + 185, Color.White);
                draw_string(spriteBatch, font_mvboli, ComData.language,
                    new string[] { "Change name", "なまえをかえる" }, new Vector2(50, 390 + 190), Color.White, Color.SlateBlue);
            }
        }
        /// <summary>
        /// kind 0 labels A as Replay and kind 1 as Continue; B is always back to the title,
        /// matching the 1 and 2 returned by keyInputEnd.
        /// </summary>
        private void draw_button(SpriteBatch spriteBatch, byte kind)
        {
            string[] s = new string[]{"Replay", "もういっかい"};
            if (kind == 1)
            {
                s = new string[]{"Continue", "つづける"};
            }
            drawSprite(spriteBatch, TEX.BUTTON_A, -20, 390 + 135, Color.White);
            draw_string(spriteBatch, font_mvboli, ComData.language, s,
                new Vector2(50, 390 + 140), Color.White, Color.SlateBlue);
            drawSprite(spriteBatch, TEX.BUTTON_B, -20, 390 + 185, Color.White);
            draw_string(spriteBatch, font_mvboli, ComData.language, new string[] { "Back to Title", "タイトルへもどる" },
                new Vector2(50, 390 + 190), Color.White, Color.SlateBlue);
        }
        private void draw_pause(SpriteBatch spriteBatch)
        {
            draw_string(spriteBatch, font_mvboli, ComData.language,
                new string[] { "PAUSE", "ポーズ" }, new Vector2(80, 210), Color.White, Color.Blue);
        }

        /// <summary>
        /// Shows stored gizmos as half-size icons stacked downward beside the field, and stored
        /// rows as icons stacked upward from the bottom, each list cut off at MAPSIZE_Y * 2 - 2 =
        /// 26 icons.
        /// </summary>
        private void draw_Present(SpriteBatch spriteBatch)
        {
            byte i;
            for (i = 0; i < stock_gizmo; i++)
            {
                if (i >= (MAPSIZE_Y * 2 - 2))
                {
                    break;
                }
                ushort x = (ushort)(px - CHARA_SIZE / 2);
                ushort y = (ushort)(50 + i * CHARA_SIZE / 2 + py);
                spriteBatch.Draw(tex[(byte)TEX.GIZMO1],
                                    new Rectangle(x, y, CHARA_SIZE / 2, CHARA_SIZE / 2),
                                        Color.White);
            }
            for (i = 0; i < stock_block; i++)
            {
                if (i >= (MAPSIZE_Y * 2 - 2))
                {
                    break;
                }
                ushort x = (ushort)(px - CHARA_SIZE);
                ushort y = (ushort)(650 - i * CHARA_SIZE / 2 + py);
                spriteBatch.Draw(tex[(byte)TEX.BLOCK1],
                    new Rectangle(x, y, CHARA_SIZE / 2, CHARA_SIZE / 2),
                        Color.White);
            }
        }

        /// <summary>
        /// Draws every filled cell with its own offset, colour and alpha. On Easy, cells on the
        /// previewed water path also get a half-size water icon, shifted by a quarter cell to
        /// centre it and tinted with the pulsing preview alpha.
        /// </summary>
        private void draw_fieldObject(SpriteBatch spriteBatch)
        {
            for (byte i = 0; i < MAPSIZE_X; i++)
            {
                for (byte j = 0; j < MAPSIZE_Y; j++)
                {
                    if (map[i, j].Kind != MAP_NONE)
                    {
                        draw_FieldSprite(spriteBatch, get_map2Texture(map[i, j].Kind), i, j, 1, 1,
                                            map[i, j].FineX, map[i, j].FineY,
                                            map[i, j].Red, map[i, j].Green, map[i, j].Blue, map[i, j].Alpha);
                    }
                    if (map[i, j].WaterRoot)
                    {
                        draw_FieldSprite(spriteBatch, get_map2Texture(MAP_WATER), i, j, 0.5, 0.5,
                                           map[i, j].FineX + CHARA_SIZE / 4, map[i, j].FineY + CHARA_SIZE / 4,
                                           drop.waterRootAlpha, drop.waterRootAlpha, 255, drop.waterRootAlpha);
                    }
                }
            }
        }
        /// <summary>
        /// The four piece cells share the drop's fineY, so the piece slides between rows as one
        /// unit.
        /// </summary>
        private void draw_dropObject(SpriteBatch spriteBatch)
        {
            for (byte i = 0; i < 4; i++)
            {
                if (drop.now[i] != MAP_NONE)
                {
                    draw_FieldSprite(spriteBatch, get_map2Texture(drop.now[i]),
                                        drop.objX[i], drop.objY[i], 0, drop.fineY, 255);
                }
            }
        }

        private void draw_WaterFlow(SpriteBatch spriteBatch)
        {
            draw_FieldSprite(spriteBatch, TEX.WATER1, water.X, water.Y, water.FineX, water.FineY, 255);
        }

        //表示系
        private void draw_FieldSprite(SpriteBatch spriteBatch, TEX txMap, byte x, byte y, int FineX, int FineY)
        {
            byte alpha = 255;
            byte red = 255;
            byte green = 255;
            byte blue = 255;
            draw_FieldSprite(spriteBatch, txMap, x, y, 1, 1, FineX, FineY, red, green, blue, alpha);
        }

        //表示系
        private void draw_FieldSprite(SpriteBatch spriteBatch, TEX txMap, byte x, byte y, int FineX, int FineY, byte alpha)
        {
            byte red = 255;
            byte green = 255;
            byte blue = 255;
            draw_FieldSprite(spriteBatch, txMap, x, y, 1, 1, FineX, FineY, red, green, blue, alpha);
        }
        //表示系
        private void draw_FieldSprite(SpriteBatch spriteBatch, TEX txMap, byte x, byte y, double sx, double sy, int FineX, int FineY, byte red, byte green, byte blue, byte alpha)
        {
            if (txMap != (TEX)0)
            {
                Int16 fx = (Int16)(x * CHARA_SIZE + FineX);
                Int16 fy = (Int16)(y * CHARA_SIZE + FineY);
                int draw_x = (int)(CHARA_SIZE * sx);
                int draw_y = (int)(CHARA_SIZE * sy);
                Color col = new Color(red, green, blue, alpha);
                if (txMap == TEX.STAR1)
                {
                    if (!drop.get_starFlag())
                    {
                        col = Color.DimGray;
                    }
                    else
                    {
                        col = Color.White;
                        if (star_blink_color == 1)
                        {
                            txMap = TEX.STAR2;
                        }
                    }
                }
                drawSprite(spriteBatch, txMap, fx, fy, draw_x, draw_y, col);
            }
        }

        /// <summary>
        /// Blown gizmos are drawn in a separate pass using their own offsets and alpha.
        /// </summary>
        private void draw_blowGizmo(SpriteBatch spriteBatch)
        {
            for (byte i = 0; i < MAPSIZE_X; i++)
            {
                for (byte j = 0; j < MAPSIZE_Y; j++)
                {
                    if (map[i, j].Kind == MAP_GIZMO_BLOW)
                    {
                        draw_FieldSprite(spriteBatch, TEX.GIZMO_BLOW1,
                                            i, j, map[i, j].FineX, map[i, j].FineY,
                                            map[i, j].Alpha);
                    }
                }
            }
        }

        /// <summary>
        /// Each cell with a nonzero Water_flow counter draws a waterfall frame chosen through the
        /// img table as an offset from TEX.WATER_FLOW1. The cell's colour is used so star-sweep
        /// tints show.
        /// </summary>
        private void draw_flowTaki(SpriteBatch spriteBatch)
        {
            byte[] img = new byte[] { 6, 7, 6, 7, 6, 7, 6, 7, 4, 5, 4, 5, 4, 5, 4, 5, 2, 3, 2, 3, 2, 3, 2, 3, 0, 1, 0, 1, 0, 1, 0, 1 };
            for (byte i = 0; i < MAPSIZE_X; i++)
            {
                for (byte j = 0; j < MAPSIZE_Y; j++)
                {
                    if (map[i, j].Water_flow > 0)
                    {
                        draw_FieldSprite(spriteBatch, (TEX)((byte)TEX.WATER_FLOW1 + img[map[i, j].Water_flow]), i, j, 1, 1,
                                             0, 0,
                                             map[i, j].Red, map[i, j].Green, map[i, j].Blue, 255);
                    }
                }
            }
        }

        /// <summary>
        /// The meter empties from the top as gizmos are busted. point is the empty height out of
        /// 150: with Count_starFlag 30 and 10 busted, point = 20 * 150 / 30 = 100, so the bottom 50
        /// pixels are drawn. The total is capped at Count_starFlag, so the meter never goes past
        /// full.
        /// </summary>
        private void draw_waterMeter(SpriteBatch spriteBatch)
        {
            ushort point = 0;
            ushort t = score.Bust_gizmo_total;
            if (t >= score.Count_starFlag)
            {
                t = score.Count_starFlag;
            }
            point = (ushort)((score.Count_starFlag - t) * 150 / score.Count_starFlag);


            drawSprite(spriteBatch, TEX.BK_WATER, 370, CHARA_SIZE * 10 + 30, Color.White);

            spriteBatch.Draw(tex[(byte)TEX.WATER_METER],
                            new Vector2(px + CHARA_SIZE * 8 - 4, py + CHARA_SIZE * 10 + 40 + point),
                            new Rectangle(0, point, 50, 150 - point),
                            Color.White);
            TEX kind = TEX.GIZMO1;
            byte randX = 0;
            byte randY = 0;
            // While water is flowing and has busted gizmos this turn, the gizmo icon switches to
            // the blown image and shakes by up to 9 pixels each way.
            if (score.Bust_gizmo > 0 && water.Kind != MAP_NONE)
            {
                Random r = new Random();
                randX = (byte)(r.Next() % 10);
                randY = (byte)(r.Next() % 10);
                kind = TEX.GIZMO_BLOW1;
            }
            draw_FieldSprite(spriteBatch, kind, 0, 0, 347 - 7 + randX, 590 + 30 + randY, 255);

            // The star icon goes through draw_FieldSprite, so it is grey until a star is available
            // and then blinks.
            draw_FieldSprite(spriteBatch, TEX.STAR1, 0, 0, 320, 490 + 10, 255);
        }

        /// <summary>
        /// Each playing animation supplies its own TEX index, position and alpha.
        /// </summary>
        public void draw_movie(SpriteBatch spriteBatch)
        {
            for (byte i = 0; i < MOVIE_MAX; i++)
            {
                if (movie[i].Play)
                {
                    drawSprite(spriteBatch, (TEX)movie[i].Sprite, movie[i].X, movie[i].Y, new Color((byte)255, (byte)255, (byte)255, (byte)movie[i].Alpha));
                }
            }
        }

        /// <summary>
        /// Places the next piece in the preview box; each cell's grid position is its offset from
        /// cell 0 of the current piece.
        /// </summary>
        private void draw_NextdropObject(SpriteBatch spriteBatch)
        {
            drawSprite(spriteBatch, TEX.BK_NEXT, 326, 25, Color.White);
            for (byte i = 0; i < 4; i++)
            {
                if (drop.next[i] != MAP_NONE)
                {
                    draw_FieldSprite(spriteBatch, get_map2Texture(drop.next[i]),
                                        (byte)(drop.objX[i] - drop.objX[0]), (byte)(drop.objY[i] - drop.objY[0]),
                                        366, 71, 255);
                }
            }
        }

        /// <summary>
        /// Stacks the score panel from the top, moving y down after each line. In versus mode it
        /// starts 10 pixels lower and leaves out the high score and score. Breakdown lines appear
        /// only for nonzero parts of this turn's score, in a fixed order ending with the sum.
        /// </summary>
        private void draw_score(SpriteBatch spriteBatch)
        {
            ushort y = 160 + 30;
            if (isVSmode()) {
                y += 10;
            }
            draw_string(spriteBatch, font_mongol, ComData.language,
                        new string[] { "Level", "Level" },
                        new Vector2(300, y),
                        new Color(50, 255, 50, 255),
                        new Color(0, 100, 0, 255));
            y += 30;
            string s = string.Format("{0,3:d3}", score.Level);
            draw_string(spriteBatch, font_ipagothic, ComData.language,
                new string[] { s, s },
                new Vector2(320, y),
                new Color(255, 255, 0, 255),
                new Color(200, 100, 0, 255));
            y += 32;

            if (!isVSmode())
            {
                draw_string(spriteBatch, font_mongol, ComData.language,
                            new string[] { "High Score", "High Score" },
                            new Vector2(300, y),
                            new Color(50, 255, 50, 255),
                            new Color(0, 100, 0, 255));
                y += 30;
                if (ComData != null)
                {
                    s = string.Format("{0,11:d11}", ComData.highScoreNow);
                    draw_string(spriteBatch, font_ipagothic, ComData.language,
                        new string[] { s, s },
                        new Vector2(320, y),
                        new Color(255, 255, 0, 255),
                        new Color(200, 100, 0, 255));
                    y += 32;
                }
                draw_string(spriteBatch, font_mongol, ComData.language,
                            new string[] { "Score", "Score" },
                            new Vector2(300, y),
                            new Color(50, 255, 50, 255),
                            new Color(0, 100, 0, 255));
                y += 30;
                s = string.Format("{0,11:d11}", score.Score_for_draw);
                draw_string(spriteBatch, font_ipagothic, ComData.language,
                    new string[] { s, s },
                    new Vector2(320, y),
                    new Color(255, 255, 0, 255),
                    new Color(200, 100, 0, 255));
                y += 16;
            }
            if (score.Delete_line1 > 0)
            {
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[]{
                        string.Format("Block  x {0,-2:d}", score.Delete_line1),
                        string.Format("Block  x {0,-2:d}", score.Delete_line1)
                    },
                        new Vector2(320, y += 19),
                        new Color(255, 150, 150, 255),
                        new Color(150, 0, 0, 255));
                s = string.Format(": {0,-5:d} ", score.block_unit_score(score.Delete_line1));
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { s, s },
                    new Vector2(480, y),
                    new Color(255, 150, 150, 255),
                    new Color(150, 0, 0, 255));
            }
            if (score.Bust_gizmo > 0)
            {
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] {
                        string.Format("Gizmo  x {0,-2:d}", score.Bust_gizmo),
                        string.Format("Gizmo  x {0,-2:d}", score.Bust_gizmo) },
                        new Vector2(320, y += 19),
                        new Color(200, 255, 100, 255),
                        new Color(0, 80, 80, 255));
                s = string.Format(": {0,-5:d}", score.gizmo_unit_score(score.Bust_gizmo));
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { s, s },
                    new Vector2(480, y),
                    new Color(200, 255, 100, 255),
                    new Color(0, 80, 80, 255));
            }
            if (score.Delete_line2 > 0)
            {
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] {
                        string.Format("Block  x {0,-2:d}", score.Delete_line2),
                        string.Format("Block  x {0,-2:d}", score.Delete_line2) },
                        new Vector2(320, y += 19),
                        new Color(255, 150, 150, 255),
                        new Color(150, 0, 0, 255));
                s = string.Format(": {0,-5:d} ", score.block_unit_score(score.Delete_line2));
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { s, s },
                    new Vector2(480, y),
                    new Color(255, 150, 150, 255),
                    new Color(150, 0, 0, 255));
            }

            if (score.GizmoAllClear)
            {
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { "Gizmo  Clear", "Gizmo  Clear" }, new Vector2(320, y += 19),
                    new Color(255, 80, 0, 255),
                    new Color(100, 0, 50, 255));
                s = string.Format(": {0,-5:d}", score.Unit_gizmo_all_clear);
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { s, s },
                    new Vector2(480, y),
                    new Color(255, 80, 0, 255),
                    new Color(100, 0, 50, 255));
            }
            if (score.AllClear)
            {
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { "All Clear", "All Clear" }, new Vector2(320, y += 19),
                    new Color(255, 0, 0, 255),
                    new Color(100, 0, 0, 255));
                s = string.Format(": {0:d}", score.Unit_all_clear);
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { s, s },
                    new Vector2(480, y),
                    new Color(255, 0, 0, 255),
                    new Color(100, 0, 0, 255));
            }
            if (score.GetStar)
            {
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { "Jewel Bonus!!", "Jewel Bonus!!" }, new Vector2(320, y += 19),
                    new Color(255, 255, 0, 255),
                    new Color(0, 0, 255, 255));
                s = string.Format(": {0:d}", score.Unit_star);
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { s, s },
                    new Vector2(480, y),
                    new Color(255, 255, 0, 255),
                    new Color(0, 0, 255, 255));
            }
            // Only a combo count of exactly 2 or 3 shows a multiplier line.
            if (score.Combo == 2)
            {
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { "Combo Bonus", "Combo Bonus" }, new Vector2(320, y += 19),
                    new Color(255, 200, 80, 255),
                    new Color(155, 100, 80, 255));
                s = string.Format(": x {0,2:N1}", score.Combo2_times);
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { s, s },
                    new Vector2(480, y),
                    new Color(255, 200, 80, 255),
                    new Color(155, 100, 80, 255));
            }
            if (score.Combo == 3)
            {
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { "Combo Bonus", "Combo Bonus" }, new Vector2(320, y += 19),
                    new Color(255, 255, 0, 255),
                    new Color(200, 0, 0, 255));
                s = string.Format(": x {0,2:N1}", score.Combo3_times);
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { s, s },
                    new Vector2(480, y),
                    new Color(255, 255, 0, 255),
                    new Color(200, 0, 0, 255));
            }
            long sum = score.SumScore();
            if (sum != 0)
            {
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { "Sum", "合計" }, new Vector2(320, y += 19),
                    new Color(100, 255, 100, 255),
                    new Color(0, 80, 0, 255));
                s = string.Format(": {0,-5:d}", sum);
                draw_string(spriteBatch, font_segoe, ComData.language,
                    new string[] { s, s },
                    new Vector2(480, y),
                    new Color(100, 255, 100, 255),
                    new Color(0, 80, 0, 255));
            }
        }
        public  void bgmStringSet(short frm)
        {
            bgmStringFrm = frm;
        }
        /// <summary>
        /// Shown only in single-player mode. Normally it is the BGM hint; while bgmStringFrm is
        /// counting down, it shows the chosen track for kind 0 to 3, or the trial notice in the
        /// trial version.
        /// </summary>
        public void draw_BGMString(SpriteBatch spriteBatch, byte kind)
        {
            if (ComData == null)
            {
                return;
            }
            if (ComData.gameMode != Game1.MODE_SINGLE)
            {
                return;
            }
            string[] s = new string[] { "LB/RB : Select BGM.", "LB/RB : 曲選択" };
            if (bgmStringFrm > 0)
            {
                bgmStringFrm--;
                s = new string[] { "Can't change BGM in Trial Version.", "体験版では曲選択できません" };
                if (!ComData.trial)
                {
                    switch (kind)
                    {
                        case 0:
                            s[0] = "Silence";
                            s[1] = "Silence";
                            break;
                        case 1:
                            s[0] = "BGM1: Chinju Yuugi";
                            s[1] = "BGM1: 珍獣遊戯";
                            break;
                        case 2:
                            s[0] = "BGM2: Little Planet";
                            s[1] = "BGM2: Little Planet";
                            break;
                        case 3:
                            s[0] = "BGM3: impatient night";
                            s[1] = "BGM3: impatient night";
                            break;
                        default:
                            break;
                    }
                }
            }
            draw_string(spriteBatch, font_segoe, ComData.language, s, new Vector2(460, 640), Color.LightGreen, Color.DarkGreen);
        }

        /// <summary>
        /// Draws a texture stretched to w by h at the field offset.
        /// </summary>
        private void drawSprite(SpriteBatch spriteBatch, TEX tx, int x, int y, int w, int h, Color col)
        {
            spriteBatch.Draw(tex[(byte)tx],
                    new Rectangle(px + x, py + y, w, h),
                        col);
        }
        /// <summary>
        /// Draws a texture at its own size at the field offset.
        /// </summary>
        private void drawSprite(SpriteBatch spriteBatch, TEX tx, long x, long y, Color col)
        {
            spriteBatch.Draw(tex[(byte)tx],
                    new Vector2(px + x, py + y),
                        col);
        }
        /// <summary>
        /// Draws s[lang] with a one-pixel shadow: c2 first at the position, then c1 two pixels left
        /// and one down. The two bolder fonts get a third c1 pass two more pixels left. A null
        /// entry for the language draws nothing.
        /// </summary>
        public void draw_string(SpriteBatch spriteBatch, SpriteFont font, int lang,
            string[] s, Vector2 pos, Color c1, Color c2)
        {
            if (s[lang] == null)
            {
                return;
            }
            spriteBatch.DrawString(font, s[lang], new Vector2(px + pos.X, py + pos.Y), c2);
            spriteBatch.DrawString(font, s[lang], new Vector2(px + pos.X - 2, py + pos.Y + 1), c1);
            if (font == font_mvboli || font == font_ipagothic)
            {
                spriteBatch.DrawString(font, s[lang], new Vector2(px + pos.X - 4, py + pos.Y + 1), c1);
            }
        }
        /// <summary>
        /// Maps a cell kind to its texture; a cell being deleted still looks like a block.
        /// MAP_NONE, MAP_GIZMO_BLOW and unknown kinds give 0, which draw_FieldSprite skips.
        /// </summary>
        private TEX get_map2Texture(byte map)
        {
            TEX ret = 0;
            switch (map)
            {
                case MAP_BLOCK_DEL:
                case MAP_BLOCK:
                    ret = TEX.BLOCK1;
                    break;
                case MAP_GIZMO:
                    ret = TEX.GIZMO1;
                    break;
                case MAP_WATER:
                    ret = TEX.WATER1;
                    break;
                case MAP_WATER_LEFT:
                    ret = TEX.WATER_LEFT1;
                    break;
                case MAP_WATER_RIGHT:
                    ret = TEX.WATER_RIGHT1;
                    break;
                case MAP_STAR:
                    ret = TEX.STAR1;
                    break;
                default:
                    break;
            }
            return ret;
        }

    }
}
