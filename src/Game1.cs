/*
 * Runs the whole game as a phase machine that advances once per Update. A storage device is chosen
 * first. The title menu then picks a mode and controllers, one or two cField instances play while
 * trading cMsg objects, and the end phase returns to the title. mainPhase and subPhase hold the
 * position, delay holds phase processing back while it counts down, and fadeAlpha with fadeOut
 * drive a black overlay that Draw paints last. High scores live in comData.highScore, a ten-entry
 * table read from and written to a storage container as score and name pairs. A failed save
 * reopens the device selector, and its callback writes the table again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace Xbox360Game
{
    /// <summary>
    /// Guide dialogs are never opened where they are requested. Flags are set instead and polled at
    /// the top of Update, so each dialog waits until no other Guide view is visible.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// These are the values of comData.gameMode in menu order, since title_main moves the
        /// cursor by increment and decrement. MODE_UNLOCK lies past MODE_EXIT, so the cursor can
        /// reach it only while comData.trial raises the cap.
        /// </summary>
        public const byte MODE_SINGLE = 0;
        public const byte MODE_DOUBLE = 1;
        public const byte MODE_VS = 2;
        public const byte MODE_EXIT = 3;
        public const byte MODE_UNLOCK = 4;
        //--- PAD device Kind
        public const byte BUTTON_A = 1;
        public const byte BUTTON_B = 2;

        GraphicsDeviceManager graphicsDeviceManager;
        public SpriteBatch spriteBatch;
        /// <summary>
        /// Indices 0 to 7 are in-game backgrounds picked by changeBackImage, which only yields 0 to
        /// 7. Index 8 is loaded from back5 and is the title and storage background that phaseBranch
        /// and title select.
        /// </summary>
        Texture2D[] txBack = new Texture2D[bgNum];
        /// <summary>
        /// Created in LoadContent as a 1x1 black texel and stretched over the whole screen at
        /// opacity fadeAlpha.
        /// </summary>
        Texture2D txFade;
        const byte bgNum = 9;
        Texture2D txBackTrial;
        /// <summary>
        /// While delay.Dec() returns true, Update skips phaseBranch, so delay.set(n) freezes both
        /// phase changes and title input for that count.
        /// </summary>
        cDelay delay;
        cSound sound;
        /// <summary>
        /// Phases 0 and 1 are the unnamed storage-confirmation steps. nextPhase increments
        /// mainPhase, so these numbers must stay consecutive for 1, TITLE, GAMEINIT, GAME and END
        /// to follow each other. PHASE_UNLOCK is reached only through setPhase.
        /// </summary>
        const byte PHASE_TITLE = 2;
        const byte PHASE_GAMEINIT = 3;
        const byte PHASE_GAME = 4;
        const byte PHASE_END = 5;
        const byte PHASE_UNLOCK = 6;
        /// <summary>
        /// mainPhase selects the case in both phaseBranch and Draw. subPhase is the step inside
        /// that case and is reset to 0 by setPhase and nextPhase.
        /// </summary>
        byte mainPhase;
        byte subPhase;
        /// <summary>
        /// When false, drawFade lowers fadeAlpha toward 0 and the screen appears. When true, it
        /// raises fadeAlpha toward 255 and the screen goes black.
        /// </summary>
        bool fadeOut;
        short    backImg;
        /// <summary>
        /// Starts at 255 with fadeOut false, so the first frames are black and then fade in. The
        /// type is short so that a step below 0 or above 255 can be seen and clamped.
        /// </summary>
        short    fadeAlpha = 255;
        /// <summary>
        /// Background tint level. changeBackImage drops it to 50 and drawBG adds 3 per frame: 50
        /// reaches 251 after 67 frames and is set to 255 on the next one.
        /// </summary>
        ushort   bgBright = 255;
        /// <summary>
        /// GamerSignedIn records a gamertag only while this is null, and GamerSignedOut sets it
        /// back to null.
        /// </summary>
        GamerProfile profile;
        /// <summary>
        /// Counts BACK presses on subPhase 2 of the title. R, L and any start, A or B press reset
        /// it to 0.
        /// </summary>
        byte titleBackCount;

        cKey key = new cKey();

        /// <summary>
        /// field[0] is the first player and also draws the title screen and the BGM name. field[1]
        /// plays only in the two-player modes.
        /// </summary>
        cField[] field = new cField[2];
        private ContentManager contentManager;

        /// <summary>
        /// One message object per field. field[n].Update reads the other field's message and
        /// receives its own by ref, so it may replace it. gameInit1 and gameInit2 create fresh
        /// ones.
        /// </summary>
        cMsg[] msg = new cMsg[2];

        /// <summary>
        /// State shared with the fields: mode, language, trial flag, gamer tags indexed by device
        /// number 1 to 4, the high score table and the displayed best score.
        /// </summary>
        cComData comData = new cComData();
        /// <summary>
        /// Per field: 0 while playing, otherwise the result code returned by cField.Update.
        /// gameInit2 sets entry 1 to 1 in single mode, so field 1 is neither updated nor drawn.
        /// </summary>
        byte[] gameEnd = new byte[2];
        SpriteFont font_mongol;
        /// <summary>
        /// Working values for updateFrm; the title phase clears updateTime every frame.
        /// </summary>
        double nowTime = 0;
        double pastTime = 0;
        double updateTime = 0;
        /// <summary>
        /// Current music track, 0 to 3, wrapped by bgmChangeLR and passed to sound.bgmPlay when a
        /// game starts.
        /// </summary>
        public int bgmKind = 1;

        /// <summary>
        /// Container name and file name of the high score file. DEFAULT_NAME fills every gamer tag
        /// slot until a real tag or a typed name replaces it.
        /// </summary>
        string STORAGECONTAINER = "GizmoThePuzzle";
        string PATHNAME = "highScore";
        string DEFAULT_NAME = "noname";
        /// <summary>
        /// Null until the selector callback returns a device, and reset to null if its container
        /// cannot be opened. While it is null, saveHighScoreStorage returns -1.
        /// </summary>
        private StorageDevice storageDevice = null;
        /// <summary>
        /// False from trig_openStorageSelector until the selector callback finishes. Phase 1 waits
        /// for it, and reselect_storage ignores Y while it is false.
        /// </summary>
        private bool EndStorageDevice = true;
        /// <summary>
        /// Set once the selector returns a device, cleared when a new selection starts, and passed
        /// to draw_title.
        /// </summary>
        private bool storageComp = false;
        /// <summary>
        /// Request polled by Update; openStorageSelector clears it only once the Guide has accepted
        /// the call.
        /// </summary>
        private bool flag_openStorageSelector = false;
        /// <summary>
        /// Copy of a score whose save failed, kept so the selector callback can write it once a
        /// device is chosen.
        /// </summary>
        private cHighScore myHighScore = null;
        /// <summary>
        /// KeyBoardReq[n] means field n wants a name entered. It is set from msg[n].KeyBoardOn,
        /// cleared by the keyboard callback, and set again when the typed name is rejected.
        /// flag_openKeyBoardInput[n] is the matching request to open the dialog, which Update
        /// polls.
        /// </summary>
        private bool[] KeyBoardReq = new bool[2];
        private bool[] flag_openKeyBoardInput = new bool[2];

        /// <summary>
        /// The 17 ms target frame time gives about 58.8 updates a second. GamerServicesComponent
        /// must be added for Guide and SignedInGamer to work. The language is switched to Japanese
        /// only for the ja-JP culture; otherwise comData keeps its initial value.
        /// </summary>
        public Game1()
        {
            //--- Sign in/out event callback 
            SignedInGamer.SignedIn += GamerSignedIn;
            SignedInGamer.SignedOut += GamerSignedOut;
            
            //--- Frame setting (about 60 fps) 
            TargetElapsedTime = TimeSpan.FromMilliseconds(17);

            //--- Screen resolution 
            graphicsDeviceManager = new GraphicsDeviceManager(this);

            graphicsDeviceManager.PreferredBackBufferWidth = (int)SCREEN.WIDTH;
            graphicsDeviceManager.PreferredBackBufferHeight = (int)SCREEN.HEIGHT;

            //--- Add component for using GamerServices 
            this.Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

            //--- Set directory for containing content
            contentManager = new ContentManager(this.Services, "Content");
            // Every asset in this class is loaded through contentManager. Both managers use the
            // same Content root.
            this.Content.RootDirectory = "Content";

            //--- cDelay class for wait processing
            delay = new cDelay();

            //--- set language (English or Japanese) for system message. 
            if (System.Globalization.CultureInfo.CurrentCulture.Name == "ja-JP")
            {
                // select_language toggles the value with 1 - language, and
                // showMessageErrorMarketPlace uses it as an index into two-element arrays, so it
                // must stay 0 or 1.
                comData.language = (int)LANGUAGE.JAPANESE;
            }

        }
        //--- Execute gamer log-in process
        private void GamerSignedIn(object sender, SignedInEventArgs e)
        {
            // The tag is stored by device number 1 to 4, the same index that KeyDevice uses.
            if (profile == null)
            {
                comData.gamerTag[get_PlayerIndex2dev(e.Gamer.PlayerIndex)] = e.Gamer.Gamertag;
            }
        }
        //--- Execute gamer log-off process
        private void GamerSignedOut(object sender, SignedOutEventArgs e)
        {
            // A signed-out slot becomes an empty string, not DEFAULT_NAME, so scores saved
            // afterwards carry an empty name.
            comData.gamerTag[get_PlayerIndex2dev(e.Gamer.PlayerIndex)] = "";
            profile = null;
        }

        /// <summary>
        /// The order matters. base.Initialize calls LoadContent, which uses both fields, so they
        /// must exist first. reset_gamerTag must also run before it, because LoadContent then
        /// overwrites the slots of gamers already signed in. The default high score table is in
        /// place before any storage read replaces it.
        /// </summary>
        protected override void Initialize()
        {
            mainPhase = 0;
            sound = new cSound();

            field[0] = new cField(this);
            field[1] = new cField(this);

            set_highScore();

            reset_gamerTag();

            base.Initialize();
        }
        protected override void LoadContent()
        {
            //--- Graphic
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // File order differs from index order: indices 4 to 7 hold back6 to back9, and index 8
            // holds back5, the title image.
            txBack[0] = contentManager.Load<Texture2D>(@"img\back\back1");
            txBack[1] = contentManager.Load<Texture2D>(@"img\back\back2");
            txBack[2] = contentManager.Load<Texture2D>(@"img\back\back3");
            txBack[3] = contentManager.Load<Texture2D>(@"img\back\back4");
            txBack[4] = contentManager.Load<Texture2D>(@"img\back\back6");
            txBack[5] = contentManager.Load<Texture2D>(@"img\back\back7");
            txBack[6] = contentManager.Load<Texture2D>(@"img\back\back8");
            txBack[7] = contentManager.Load<Texture2D>(@"img\back\back9");
            txBack[8] = contentManager.Load<Texture2D>(@"img\back\back5");

            txBackTrial = contentManager.Load<Texture2D>(@"img\back\backTrial");

            field[0].LoadContent(contentManager);
            field[1].LoadContent(contentManager);

            //--- Black texture for fade
            uint[] buffer = new uint[1];
            // In SurfaceFormat.Color the top byte of 0xFF000000 is alpha, so the single texel is
            // opaque black.
            txFade = new Texture2D(GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            buffer[0] = 0xFF000000;
            txFade.SetData<uint>(buffer);

            //--- Set GamerTag
            for (PlayerIndex idx = PlayerIndex.One; idx <= PlayerIndex.Four; idx++)
            {
                // Overwrites the DEFAULT_NAME slot of every controller already signed in when
                // content loads.
                SignedInGamer gamer = SignedInGamer.SignedInGamers[idx];
                if (gamer != null) comData.gamerTag[get_PlayerIndex2dev(idx)] = gamer.Gamertag;
            }
 
            //--- Font
            font_mongol = this.contentManager.Load<SpriteFont>(@"font/mongolian");
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            sound.Update();

            // Read every frame, so a purchase made from the marketplace takes effect at once in
            // menus and backgrounds.
            comData.trial = Guide.IsTrialMode;

            // Pending Guide dialogs are opened before the phase machine runs. Each opener returns
            // without clearing its flag while the Guide is visible, so it retries on a later
            // frame.
            if (flag_openStorageSelector) openStorageSelector();

            for (int i = 0; i < 2; i++)
            {
                if (flag_openKeyBoardInput[i])
                {
                    openKeyBoardInput(i);
                }
            }

            // Dec is called every frame, so the pending delay counts down even while Guide dialogs
            // are shown.
            if (!delay.Dec())
            {
                phaseBranch();
            }
            //--- Exec Update()
            base.Update(gameTime);
        }
        /// <summary>
        /// Both storage phases run only once at start-up, unless Y on the title screen sends the
        /// machine back to phase 0.
        /// </summary>
        void phaseBranch()
        {
            switch (mainPhase)
            {
                //--- Storage device confirmation
                case 0:
                    // Phase 0 shows the title background, requests the storage selector and moves
                    // straight to phase 1.
                    backImg = 8;
                    trig_openStorageSelector();
                    nextPhase();
                    break;

                case 1:
                    // Phase 1 waits for the selector callback, then holds for delay 100 before the
                    // title starts.
                    if (EndStorageDevice)
                    {
                        delay.set(100);
                        nextPhase();
                    }
                    break;

                //--- Title
                case PHASE_TITLE:
                    updateTime = 0;
                    if ( title() )
                    {
                        if (comData.gameMode == MODE_EXIT)
                        {
                            //--- Game end
                            this.Exit();
                        }
                        if (comData.gameMode == MODE_UNLOCK)
                        {
                            setPhase(PHASE_UNLOCK);
                            break;
                        }
                        else
                        {
                            nextPhase();
                        }
                    }
                    // Y is honoured only after storage selection has finished and no Guide view is
                    // open. setPhase(0) reruns the selection and restarts the title at subPhase 0.
                    if (reselect_storage() && (Guide.IsVisible==false))
                    {
                        setPhase(0);
                    }
                    if (select_language())
                    {
                        // Flips between the two language values, for example 0 to 1 and 1 back to
                        // 0.
                        comData.language = 1 - comData.language;
                    }
                    break;

                //--- In order to start game
                case PHASE_GAMEINIT:
                    // Both fields are reset even in single mode, because gameInit2 is what marks
                    // field 1 as finished there.
                    gameInit1();
                    gameInit2();
                    sound.init();
                    sound.bgmPlay(bgmKind);
                    changeBackImage();
                    nextPhase();
                    break;

                //--- Playing game
                case PHASE_GAME:
                    // Single mode updates only field 0, while both two-player modes update fields
                    // 0 and 1.
                    int numMax = 1;
                    if (comData.gameMode != MODE_SINGLE) numMax = 2; //--- 2-Vs mode

                    // While a Guide view is open no field advances, but gameGoto and the volume
                    // check below still run every frame.
                    if (!Guide.IsVisible)
                    {
                        for (int n = 0; n < numMax; n++)
                        {
                            //--- Update game play of each field
                            if (gameEnd[n] == 0)
                            {
                                // Each field sees the other field's message and may replace its
                                // own. In single mode msg[1] is the fresh object made by
                                // gameInit2.
                                byte gameResult = field[n].Update(msg[1-n],ref msg[n], comData);
                                if (gameResult != 0)
                                {
                                    gameEnd[n] = gameResult;    //--- 1:Game over, 2:Game clear
                                }
                                // The request stays set across frames until the keyboard callback
                                // clears it.
                                if (msg[n].KeyBoardOn == true)
                                {
                                    KeyBoardReq[n] = true;
                                }
                            }

                            //--- If game end, update high score data. 
                            if (msg[n].UpdateHighScore != 0)
                            {
                                // Builds an entry from the field's score and the tag of its
                                // controller, then inserts and writes it through saveHighScore.
                                // Clearing UpdateHighScore makes this happen once per request.
                                cHighScore myScore = new cHighScore();
                                myScore.score = field[n].score.Score;
                                myScore.acount = get_gamerTag(field[n].playerIndex);
                                saveHighScore(comData.highScore, myScore);
                                myScore = null;
                                msg[n].UpdateHighScore = 0;
                            }

                            //--- Show keyboard
                            if (KeyBoardReq[n])
                            {
                                // Raised again each frame while KeyBoardReq[n] holds. Once the
                                // dialog is up, Guide.IsVisible stops this loop from running.
                                trig_openKeyBoardInput(n);
                            }

                            // Either player's controller can change the music with R or L.
                            bgmChangeLR(field[n].KeyDevice);

                        }

                        // Runs after both fields have updated, so the level check and the best
                        // score use this frame's values.
                        updateBackImage();
                    }


                    //--- Exit game playing
                    if (gameGoto(comData.gameMode, gameEnd))
                    {
                        // gameGoto restarts finished fields itself and returns true only when play
                        // should end.
                        nextPhase();
                    }

                    // Lowers the music while the players are paused or a Guide view is open, and
                    // restores it otherwise.
                    sound.BGMVolumeDown(is_BGMVolDown());
                    break;

                //--- Result for playing game
                case PHASE_END:
                    // Returning the mode to MODE_SINGLE puts the menu cursor back at the top for
                    // the next title.
                    sound.bgmStop();
                    setPhase(PHASE_TITLE);
                    comData.gameMode = MODE_SINGLE;
                    break;
                
                //--- Go to marketplace
                case PHASE_UNLOCK:
                    // The controller that chose the unlock entry on the title menu is the one
                    // whose gamer opens the marketplace.
                    unlock(field[0].KeyDevice);
                    break;


            }
        }

        //*** Title method ********************************************************************//
        bool title()
        {
            // Returns true only on subPhase 12, after the start delay and fade-out. subPhase is
            // also passed to draw_title to choose what the title shows.
            bool ret = false;

            switch (subPhase)
            {
                case 0:
                    fadeInStart();
                    backImg = 8;
                    nextSubPhase();
                    break;

                //--- Select 1-player or 2-player or VS mode
                case 1:
                    // A two-player choice goes to subPhase 9 to wait for a second controller; any
                    // other choice goes to subPhase 10.
                    if (title_main())
                    {
                        //--- if select 2-player or VS mode
                        if (is2Pmode())
                        {
                            setSubPhase(9);
                        }
                        else //---if select 1 player mode 
                        {
                            setSubPhase(10);
                        }
                    }

                    //--- Check input R key for how to play screen
                    if (title_R())
                    {
                        // R on the mode menu opens the chain of screens in subPhases 2 to 8.
                        nextSubPhase();
                    }

                    break;

                //--- after game mode is decided
                case 2:
                    //--- Select to look how to play screen and check input R key
                    if (title_R())
                    {
                        // From subPhase 2, R moves on to 3. Start, A, B or L step back to the mode
                        // menu at 1.
                        titleBackCount = 0;
                        nextSubPhase();
                    }
                    else if ((title_etc()) || (title_L()))
                    {
                        titleBackCount = 0;
                        backSubPhase();
                    }


                    //--- if BACK key is pushed more than 9 times, reset high score data. 
                    if (title_back())
                    {
                        // The table resets on the 10th press, when the count reaches 10 and
                        // exceeds 9. Every later press resets and saves it again, because the
                        // count only goes back to 0 on the keys above.
                        titleBackCount++;
                        if (titleBackCount > 9)
                        {                            
                            set_highScore();
                            // Passing null skips the insert, so the default table is just written
                            // to storage.
                            saveHighScore(comData.highScore, null);
                        }
                    }
                    break;

                //--- for look How to play screen in some cases...
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                    //--- input R key
                    if (title_R())
                    {
                        // R moves forward through 3 to 8, and from 8 it wraps to the mode menu. L
                        // steps back one screen, so from 3 it returns to 2.
                        if (subPhase == 8)
                        {
                            setSubPhase(1);  //--- for game mode select
                        }
                        else
                        {
                            nextSubPhase();
                        }
                    }
                    if(title_L())
                    {
                        backSubPhase();
                    }

                    //--- Return "mode select screen" 
                    if (title_etc())
                    {
                        // Start, A or B on any of these screens jumps straight back to the mode
                        // menu.
                        setSubPhase(1);
                    }
                    break;

                //--- Mode select screen in case of 2-PLyaer mode or VS mode
                case 9:
                    // Waits for a second controller. title_main_2nd itself returns to subPhase 1
                    // on B or BACK.
                    if (title_main_2nd())
                    {
                        nextSubPhase();
                    }
                    break;
                    
                //--- Game start
                case 10:
                    // Waits 2000 ms on the delay counter, then fades out for 1000 ms before the
                    // game starts.
                    nextSubPhase();
                    delay.set(2000);
                    break;
                case 11:
                    // After the delay from subPhase 10, the screen fades to black, and a further
                    // delay lets the fade finish.
                    fadeOutStart();
                    nextSubPhase();
                    delay.set(1000);
                    break;
                case 12:
                    // Fade-in restarts at full black, so the first game frames appear out of
                    // black.
                    fadeInStart();
                    ret = true;
                    break;

            }

            return ret;
        }
        //---  Return to reselect storage device screen
        bool reselect_storage()
        {
            // Any device from 1 to KEY.MAXDEV - 1 can press Y. The result is true if at least one
            // did this frame.
            byte n = 1;
            bool ret = false;

            //--- show storage device reselect screen
            if (EndStorageDevice) //--- check device selected
            {
                for (n = 1; n < (byte)KEY.MAXDEV; n++)
                {
                    if (key.get_isPushYKey(n, 65535))
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }
        //--- Select Japanese/English for message
        bool select_language()
        {
            // Each X press plays a sound, but two presses in one frame still give a single true,
            // so the language flips only once.
            byte n = 1;
            bool ret = false;

            //--- Select Japanese/English (X key)
            for (n = 1; n < (byte)KEY.MAXDEV; n++)
            {
                if (key.get_isPushXKey(n, 65535))
                {
                    sound.dropMove(64);		//--- change move sound 
                    ret = true;
                }
            }

            return ret;
        }
        //--- Select 1-player or 2-player or VS mode
        bool title_main()
        {
            bool ret = false;
            byte n = 1;

            for (n = 1; n < (byte)KEY.MAXDEV; n++)
            {
                if (key.get_isPushDownKey(n, 65535))
                {
                    // Down stops at the cap. Outside trial the order is SINGLE 0, DOUBLE 1, VS 2,
                    // EXIT 3, and the cursor stays at 3. In trial it can reach UNLOCK 4. If the
                    // cursor sits at 4 when trial ends, the next Down sets it back to 3.
                    byte mode_max = MODE_EXIT;
                    if (comData.trial) mode_max = MODE_UNLOCK;
                    comData.gameMode = (comData.gameMode < mode_max) ? ++comData.gameMode : mode_max;
                    sound.title_select(64);		//--- change move sound
                }
                if (key.get_isPushUpKey(n, 65535))
                {
                    // Up stops at MODE_SINGLE.
                    comData.gameMode = (comData.gameMode == MODE_SINGLE) ? MODE_SINGLE : --comData.gameMode;
                    sound.title_select(64);		//--- change move sound 
                }

                if (isStartPush(n))
                {
                    // The controller that pressed start or A becomes player 1's device and
                    // PlayerIndex. If several press in one frame, the highest device number wins,
                    // because the loop overwrites.
                    field[0].KeyDevice = n;
                    field[0].playerIndex = get_dev2PlayerIndex(n);
                    if (is2Pmode())
                    {
                        sound.pause(64, true);
                    }
                    else if (comData.gameMode == MODE_EXIT)
                    {
                        sound.pause(64, true);
                    }
                    else
                    {
                        sound.title_start(64);
                    }
                    ret = true;
                }
            }

            return ret;
        }
        //--- Select 1-player or 2-player or VS mode 
        bool title_main_2nd()
        {
            bool ret = false;
            byte n = 1;

            for (n = 1; n < (byte)KEY.MAXDEV; n++)
            {
                if (isCancelPush(n))
                {
                    setSubPhase(1);
                }

                // The second player must use a different controller from player 1. B or BACK on
                // any controller returns to the mode menu.
                if ( (n != field[0].KeyDevice) && (isStartPush(n)) )
                {
                    field[1].KeyDevice = n;
                    field[1].playerIndex = get_dev2PlayerIndex(n);
                    sound.title_start(64);
                    ret = true;
                }
            }

            return ret;

        }
        //--- Input R key on Title
        bool title_R()
        {
            // True if any controller pressed R; a sound plays for each press.
            bool ret = false;
            for (byte n = 1; n < (byte)KEY.MAXDEV; n++)
            {
                if (key.get_isPushRKey(n, 65535))
                {
                    sound.title_select(64);       //--- change move sound
                    ret = true;
                }
            }

            return ret;
        }
        //--- Input L key on Title
        bool title_L()
        {
            bool ret = false;
            for (byte n = 1; n < (byte)KEY.MAXDEV; n++)
            {
                if (key.get_isPushLKey(n, 65535))
                {
                    sound.title_select(64);       //--- change move sound
                    ret = true;
                }
            }

            return ret;
        }
        //--- Input BACK key on Title
        bool title_back()
        {
            // Unlike the other title checks, BACK plays no sound.
            bool ret = false;
            for (byte n = 1; n < (byte)KEY.MAXDEV; n++)
            {
                if (key.get_isPushBackKey(n, 65535))
                {
                    ret = true;
                }
            }

            return ret;
        }
        //--- Input any buttons on Title
        bool title_etc()
        {
            // Start, A or B on any controller counts as the other-buttons press on the title
            // screens.
            bool ret = false;
            for (byte n = 1; n < (byte)KEY.MAXDEV; n++)
            {
                if ((key.get_isPushStartKey(n, 65535)) ||
                (key.get_isPushRollAKey(n, 65535)) ||
                (key.get_isPushRollBKey(n, 65535)))
                {
                    sound.title_select(64);       //--- change move sound
                    ret = true;
                }
            }

            return ret;
        }

        //--- Execute game initialize 
        public void gameInit1()
        {
            // Resets field 0 and its message. A single field is placed at x 420 with pan 64. In
            // both two-player modes it sits at x 77 with pan 48, mirroring field 1 at x 657 with
            // pan 80.
            msg[0] = new cMsg();
            gameEnd[0] = 0;
            field[0].InitPhase();
            switch (comData.gameMode)
            {
                case MODE_SINGLE:
                    field[0].setPosition(420, 4);
                    field[0].setSoundPan(64); //--- default setting
                    break;

                case MODE_DOUBLE:
                    field[0].setPosition(77, 4);
                    field[0].setSoundPan(48); //--- default setting
                    break;

                case MODE_VS:
                    field[0].setPosition(77, 4);
                    field[0].setSoundPan(48);//--- default setting
                    break;
                default:
                    break;
            }
        }
        void gameInit2()
        {
            msg[1] = new cMsg();
            gameEnd[1] = 0;
            field[1].InitPhase();
            switch(comData.gameMode)
            {
			case MODE_SINGLE:
				// Marking field 1 as finished keeps it out of update and draw in single mode.
				// gameGoto has no single-mode branch for a field-1 game over, so it never
				// restarts.
				gameEnd[1] = 1;
				break;

			case MODE_DOUBLE:
                field[1].setPosition(657, 4);
                field[1].setSoundPan(80);//--- default setting
				break;

			case MODE_VS:
                field[1].setPosition(657, 4);
                field[1].setSoundPan(80);//--- default setting
				break;
			default: 
				break;
            }
        }
        //--- Goto exit game playing or retry game pushed
        bool gameGoto(byte gameMode, byte[] gameEnd)
        {
            // Checks field 0, then field 1, every frame in PHASE_GAME. A game over restarts at
            // once: the field alone in single and double, both fields in VS. A clear ends play in
            // single and VS. In double a cleared field restarts when its player presses start or
            // A, and play ends once both fields show 2.
            bool ret = false;
            byte num;

            //--- Field number 0
            num = gameEnd[0];
            switch (num)
            {
                case 1: //--- gameover
                    if (gameMode == MODE_SINGLE)
                    {
                        gameInit1();
                    }
                    if (gameMode == MODE_DOUBLE)
                    {
                        gameInit1();
                    }
                    if (gameMode == MODE_VS)
                    {
                        // Both fields restart, so gameEnd[1] is already 0 when the second switch
                        // below checks it this frame.
                        gameInit1();
                        gameInit2();
                    }
                    break;

                case 2: //--- gameclear
                    if (gameMode == MODE_SINGLE)
                    {
                        ret = true;
                    }
                    if (gameMode == MODE_DOUBLE)
                    {
                        // In double, a field that has cleared waits for its own player's start or
                        // A press to play again.
                        if( isStartPush(field[0].KeyDevice) )
						{
							gameInit1();
						}
						//--- If player2 game clear too, game clear
						if (gameEnd[1] == 2)
						{
							ret = true;
						}
                    }
                    if (gameMode == MODE_VS)
                    {
                        // In VS, the first field to clear ends the match.
                        ret = true;
                    }
                    break;

            }

            //--- Field number 1
            num = gameEnd[1];
            switch (num)
            {
                case 1: //--- gameover
                    if (gameMode == MODE_DOUBLE)
                    {
                        gameInit2();
                    }
                    if (gameMode == MODE_VS)
                    {
                        gameInit1();
                        gameInit2();
                    }
                    break;

                case 2: //--- gameclear
                    if (gameMode == MODE_SINGLE)
                    {
                        ret = true;
                    }
                    if (gameMode == MODE_DOUBLE)
                    {
                        if (isStartPush(field[1].KeyDevice) )
						{
							gameInit2();
						}
                        //--- If player1 game clear too, game clear
                        if (gameEnd[0] == 2)
						{
							ret = true;
						}
                    }
                    if (gameMode == MODE_VS)
                    {
                        ret = true;
                    }
                    break;

            }

            return ret;
        }


        //--- Draw()
        protected override void Draw(GameTime gameTime)
        {
            // The background is drawn first and the fade overlay last, so the fade covers both the
            // title and the play fields.
            this.GraphicsDevice.Clear(Color.Black);
            
            drawBG(spriteBatch);
            
            switch (mainPhase)
            {
                case PHASE_TITLE:
                    // The title is drawn through field[0] at the origin. gameInit1 later moves it
                    // to its play position.
                    field[0].setPosition(0, 0);
                    field[0].draw_title(this.spriteBatch, subPhase, comData, storageComp); //--- Title        
                    break;
                case PHASE_GAME:
                    // A field is drawn only while its gameEnd entry is 0, so field 1 stays hidden
                    // in single mode.
                    if (gameEnd[0] == 0)
                    {
                        field[0].Draw(this.spriteBatch);
                    }
                    if (gameEnd[1] == 0)
                    {
                        field[1].Draw(this.spriteBatch);
                    }
                    this.spriteBatch.Begin();
                    // field[0] draws the track name for both players, using the current bgmKind.
                    field[0].draw_BGMString(this.spriteBatch, (byte)bgmKind);
                    this.spriteBatch.End();
                    break;
            }

            drawFade();                                             //--- fade-in/-out screen
            base.Draw(gameTime);
        }


		/// <summary>
		/// Raises the brightness ramp one step per frame, then draws the background tinted grey by
		/// bgBright. In trial mode every in-game background is replaced by txBackTrial, but the
		/// title image at index 8 is still shown.
		/// </summary>
		void drawBG(SpriteBatch spriteBatch)
		{
            //--- Background
			if (bgBright < 250)
			{
				bgBright+=3;
			}
			else
			{
				bgBright = 255;
			}
			spriteBatch.Begin();
			if( (comData.trial) && (backImg != 8) )
			{
				spriteBatch.Draw(txBackTrial, new Rectangle(0, 0, (int)SCREEN.WIDTH, (int)SCREEN.HEIGHT), new Color((byte)bgBright, (byte)bgBright, (byte)bgBright));						 
			}
			else
			{
                spriteBatch.Draw(txBack[backImg], new Rectangle(0, 0, (int)SCREEN.WIDTH, (int)SCREEN.HEIGHT), new Color((byte)bgBright, (byte)bgBright, (byte)bgBright));						 
			}
			spriteBatch.End();
		}
        /// <summary>
        /// Moves fadeAlpha by 10 each frame. Fading in from 255 takes 26 frames: 5 is left after 25
        /// steps, and the next step goes below 0 and is clamped. Tinting the black texel with white
        /// at alpha fadeAlpha gives black of that opacity.
        /// </summary>
        void drawFade()
        {
            //--- fade-in/-out 
            if (!fadeOut)
            {
                fadeAlpha -= 10;
                if (fadeAlpha < 0)
                {
                    fadeAlpha = 0;
                }
            }
            else
            {
                fadeAlpha += 10;
                if (fadeAlpha > 255)
                {
                    fadeAlpha = 255;
                }
            }

            //--- for improved performance
            if (fadeAlpha != 0)
            {
                // Skipped when fadeAlpha is 0, since the overlay would be invisible.
                spriteBatch.Begin();
                spriteBatch.Draw(txFade, new Rectangle(0, 0, (int)SCREEN.WIDTH, (int)SCREEN.HEIGHT), new Color((byte)255, (byte)255, (byte)255, (byte)fadeAlpha));
                spriteBatch.End();
            }

        }
        /// <summary>
        /// Each start sets fadeAlpha to the far end, so the fade always runs its full length
        /// regardless of where it stood.
        /// </summary>
        void fadeInStart()
        {
            fadeAlpha = 255;
            fadeOut = false;
        }
        void fadeOutStart()
        {
            fadeAlpha = 0;
            fadeOut = true;
        }
        //--- Judge for player stop, will be message.
        bool is_BGMVolDown()
        {
            // In single and VS only player 1's pause flag counts. In double both players must be
            // paused. An open Guide view always lowers the volume.
            bool ret = false;

            switch (comData.gameMode)
            {
                case MODE_SINGLE: 
                case MODE_VS: 
                    if(msg[0].pause_flag) ret = true;
                    break;
                case MODE_DOUBLE: 
                    if( (msg[0].pause_flag) && (msg[1].pause_flag) ) ret = true;
                    break;
            }
            if (Guide.IsVisible) ret = true;

            return ret;
        }

        /// <summary>
        /// The background changes when field[0] reports its level check. Outside VS, highScoreNow
        /// follows the larger displayed score, but only one field can raise it per frame. For
        /// example, with highScoreNow 1000, field 0 at 1200 and field 1 at 1500, it becomes 1200
        /// this frame and 1500 on the next.
        /// </summary>
        void updateBackImage()
        {
            if (field[0].get_level9to10())
            {
                //--- change background image
                changeBackImage();
            }
            if (!isVSmode())
            {
                if (comData.highScoreNow < field[0].score.Score_for_draw)
                {
                    comData.highScoreNow = field[0].score.Score_for_draw;
                }
                else if (comData.highScoreNow < field[1].score.Score_for_draw)
                {
                    comData.highScoreNow = field[1].score.Score_for_draw;
                }
            }
        }

        //--- Convert PlayerIndex to device number
		byte get_PlayerIndex2dev(PlayerIndex idx)
        {
            // Maps One to Four onto device numbers 1 to 4. The 0 default is returned for no other
            // PlayerIndex value.
            byte ret=0;

            switch (idx)
            {
                case PlayerIndex.One:
                    ret = 1;
                    break;
                case PlayerIndex.Two:
                    ret = 2;
                    break;
                case PlayerIndex.Three:
                    ret = 3;
                    break;
                case PlayerIndex.Four:
                    ret = 4;
                    break;
            }

            return ret;
        }
        //--- Get GamerTag
        string get_gamerTag(PlayerIndex idx)
        {
            // Gives the name that a saved score entry records for a player.
            return comData.gamerTag[get_PlayerIndex2dev(idx)]; 
        }

        //--- Pickup background image number
        void changeBackImage()
        {
            // Adds an offset from 1 to 6 and wraps modulo 8, so the result is always 0 to 7 and
            // never the same in-game image again. For example, title index 8 plus 3 gives 11 % 8 =
            // 3. bgBright 50 starts the brightening ramp in drawBG.
            Random rand = new Random();
            int re = rand.Next(6) + 1;
            backImg = (byte)((re + backImg) % 8);
            bgBright = 50;
        }
        //--- Judge  VS mode
        bool isVSmode()
        {
            if (comData.gameMode == MODE_VS) return true;

            return false;
        }
        //--- Judge  2-player game or VS mode
        bool is2Pmode()
        {
            if ((comData.gameMode == MODE_DOUBLE) || (comData.gameMode == MODE_VS)) return true;

            return false;
        }
        //--- Judge pushed start key or A button
        bool isStartPush(byte dev)
        {
            // Used both on the title screens and by gameGoto, where it lets a cleared player in
            // double mode restart.
            if ((key.get_isPushRollAKey(dev, 65535)) ||
                (key.get_isPushStartKey(dev, 65535)) )
            {
                return true;
            }

            return false;
        }
        //--- Judge pushed back key or B button
        bool isCancelPush(byte dev)
        {
            if ((key.get_isPushRollBKey(dev, 65535)) ||
                (key.get_isPushBackKey(dev, 65535)))
            {
                return true;
            }

            return false;
        }
        //--- Convert device number to PlayerIndex
		PlayerIndex get_dev2PlayerIndex(byte dev)
        {
            // Devices 0 and 1, and any unknown number, all map to PlayerIndex.One.
            switch (dev)
            {
                case 0:
                case 1:
                    return PlayerIndex.One;
                case 2:
                    return PlayerIndex.Two;
                case 3:
                    return PlayerIndex.Three;
                case 4:
                    return PlayerIndex.Four;
            }

            return PlayerIndex.One;
        }
		
        //******* Storage Device action method *****************************************//
        private void CallbackStorageDeviceSelector(IAsyncResult ar)
        {
            //--- Set storageDevice (Information for drive where data is storage )
            storageDevice = Guide.EndShowStorageDeviceSelector(ar);
            // Runs when the selector closes. A returned device has its container opened and the
            // ten entries read. If the file is missing, the current table is written so the device
            // gets one. A container that fails to open drops the device and asks for a new
            // selection. Cancelling the selector leaves storageDevice null, and the title still
            // goes on.
            bool loaded = false;
            if (storageDevice != null)
            {
                //--- Prepare container for usong storge access
                StorageContainer container = null;

                storageComp = true;
                try
                {
                    container = storageDevice.OpenContainer(STORAGECONTAINER);
                }
                catch
                {
                    storageDevice = null;
                    trig_openStorageSelector();
                }

                //--- load highScore[]
                if (container != null)
                {
                    string file = Path.Combine(container.Path, PATHNAME);

                    if (File.Exists(file))
                    {
                        // The read format must match saveHighScoreStorage: ten pairs of an Int64
                        // score and a length-prefixed string.
                        FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read);
                        BinaryReader bRead = new BinaryReader(fs);
                        try
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                comData.highScore[i].score = bRead.ReadInt64();
                                comData.highScore[i].acount = bRead.ReadString();
                            }
                        }
                        catch
                        {
                            // Any read error restores the whole default table, including entries
                            // already read before the failure.
                            set_highScore();
                        }
                        fs.Close();
                        loaded = true;
                        // highScoreNow is taken from the top entry after a read, or after defaults
                        // are restored on error.
                        comData.highScoreNow = comData.highScore[0].score;
                    }
                    container.Dispose();
                    // Checked after Dispose using only the path string, so a device without the
                    // file gets the current table written through a new container.
                    if (!File.Exists(file))
                    {
                        saveHighScore(comData.highScore, null);
                    }
                }
            }
            // Writes back a score that an earlier save could not store because no device was
            // chosen; the table still holds it unless the table was just read from the file.
            if (myHighScore != null)
            {
                saveHighScore(comData.highScore, loaded ? myHighScore : null);
                myHighScore = null;
            }
            // Set in every case, including a cancelled selection, so phase 1 and reselect_storage
            // can proceed.
            EndStorageDevice = true;
        }
        //--- Update high scor  Because are included in highScore.
        private void updateHighScore(cHighScore myScore)
        {

            //--- Search ranking of scores
            int pos = -1;
            // Finds the first entry with a lower score, so a tie goes below the existing equal
            // entries. For example, with scores 900, 800, 700 and so on, 850 gets pos 1. Entries 1
            // to 8 shift to 2 to 9, the old entry 9 is dropped, and 850 goes into slot 1. A score
            // not above any entry leaves the table unchanged.
            for (int i = 0; i < 10; i++)
            {
                if (comData.highScore[i].score < myScore.score)
                {
                    pos = i;
                    break;
                }
            }
            //--- Insert score
            if (pos != -1)
            {
                // The copy runs from the bottom up, so each entry is moved before the one above
                // overwrites it.
                for (int i = 8; i >= pos; i--)
                {
                    comData.highScore[i + 1].scoreCopy(comData.highScore[i]);
                }
                comData.highScore[pos].scoreCopy(myScore);
            }

        }
        /// <summary>
        /// Clearing both flags makes phase 1 wait and the title show no device until the callback
        /// runs again.
        /// </summary>
        private void trig_openStorageSelector()
        {
            EndStorageDevice = false;
            storageComp = false;
            flag_openStorageSelector = true;
        }
        /// <summary>
        /// Returns -1 while a Guide view is open, or when the Guide refuses the call; in that case
        /// the flag is set again so Update retries. Returns 0 once the selector has been started.
        /// </summary>
        private int openStorageSelector()
        {
            int ret = -1;

            //--- Wait until back from XBOX dashboard
            if (Guide.IsVisible) return ret;

            flag_openStorageSelector = false;
            ret = 0;

            //--- Show select storage device by guide
            try
            {
                Guide.BeginShowStorageDeviceSelector(CallbackStorageDeviceSelector, null);
            }
            catch
            {
                ret = -1;
                flag_openStorageSelector = true;
            }

            return ret;
        }
        //--- Save high score
        private void saveHighScore(cHighScore[] highScore, cHighScore saveScore)
        {

            // The entry goes into the table before the write, so it stays ranked in memory even if
            // the write fails. On failure a copy is parked in myHighScore and the selector is
            // reopened, and its callback writes again.
            if (saveScore != null)
            {
                updateHighScore(saveScore);
            }
            if (saveHighScoreStorage(highScore) != 0)
            {
                myHighScore = new cHighScore();
                myHighScore.scoreCopy(saveScore);
                trig_openStorageSelector();
            }
        }
        //--- Secure storage
        private int saveHighScoreStorage(cHighScore[] highScore)
        {
            // Returns 0 only when a container opened and all ten pairs were written. The write
            // sits in finally, so it runs after either outcome of OpenContainer, but only when a
            // container was obtained.
            int ret = -1;
            StorageContainer container = null;

            if (storageDevice != null)
            {
                try
                {
                    container = storageDevice.OpenContainer(STORAGECONTAINER);
                }
                catch
                {
                    ret = -1;
                }
                finally 
                {
                    if (container != null)
                    {
                        //--- Store data save file into container for path features instance of StorgeContainer
                        string file = Path.Combine(container.Path, PATHNAME);
                        ret = 0;
                        FileStream fs = null;
                        try
                        {
                            // OpenOrCreate does not truncate, so a file that was longer before
                            // keeps its old tail. The reader stops after ten pairs and never
                            // reaches it.
                            fs = File.Open(file, FileMode.OpenOrCreate, FileAccess.Write);
                            BinaryWriter bWrite = new BinaryWriter(fs);
                            for (int i = 0; i < 10; i++)
                            {
                                bWrite.Write(highScore[i].score);
                                bWrite.Write(highScore[i].acount);
                            }
                        }
                        catch
                        {
                            // A failed write is a failed save, as when no container opens.
                            ret = -1;
                        }
                        finally
                        {
                            if (fs != null) fs.Close();
                            container.Dispose();
                        }
                    }
                }
            }
            return ret;
        }
        //---- KeyBoard method
        private void trig_openKeyBoardInput(int i)
        {
            // Only sets the flag. Update opens the dialog once no Guide view is visible.
            flag_openKeyBoardInput[i] = true;
        }
        /// <summary>
        /// The prompt follows comData.language, and the default text is the gamer tag of the
        /// field's controller. The flag is cleared before the call and set again if the Guide
        /// throws, so Update retries next frame.
        /// </summary>
        private void openKeyBoardInput(int i)
        {

            //--- Wait until back from XBOX dashboard
            if (Guide.IsVisible) return;

            string title = "";
            string description="";

            if (comData.language == (int)LANGUAGE.ENGLISH)
            {
                title = "High Score Updated";
                description = "Input your name. \n (within 15 characters, \n  only A-Z/ a-z/ 0-9/ @/ _ / -/ ./)";
            }
            else
            {
                title = "ハイスコア更新";
                description = "名前を入力して下さい。\n (15文字以内、A-Z/ a-z/ 0-9/ @/ _ / -/ ./ のみ)";
            }

            flag_openKeyBoardInput[i] = false;
            try
            {
                Guide.BeginShowKeyboardInput(field[i].playerIndex, title, description, comData.gamerTag[field[i].KeyDevice], CallbackShowKeyBoardInput, null); //--- KeyDevice = 1 - 4
            }
            catch
            {
                flag_openKeyBoardInput[i] = true;
            }
        }
        /// <summary>
        /// The result carries no field number, so it goes to the lowest-numbered field with
        /// KeyBoardReq set. A null result from a cancelled dialog just clears the request and
        /// leaves the tag unchanged.
        /// </summary>
        private void CallbackShowKeyBoardInput(IAsyncResult ar)
        {

            for (int i = 0; i < 2; i++)
            {              
                if (KeyBoardReq[i])
                {
                    KeyBoardReq[i] = false;
                    string ret = Guide.EndShowKeyboardInput(ar);
                    if (ret != null)
                    {
                        if (ret.Length > 15)
                        {
                            // Keeps the first 15 characters; a 17-character entry loses its last
                            // two.
                            ret = ret.Remove(15, ret.Length - 15);
                        }
                        // An accepted name replaces the gamer tag of that field's controller,
                        // which later score entries use.
                        if (get_okstring(ret))
                        {
                            comData.gamerTag[field[i].KeyDevice] = ret;
                        }
                        else
                        {
                            // A rejected name, such as one containing '!', sets the request again,
                            // so PHASE_GAME reopens the keyboard.
                            KeyBoardReq[i] = true;
                        }
                    }
                    break;
                }
            }
        }
        //--- Launch marketplace
        void unlock(byte dev)
        {
            // Step 0 waits for any Guide view to close. Step 1 finds the signed-in gamer on the
            // chosen controller and opens the marketplace for a Live account, or shows an error
            // otherwise. Step 2 moves to PHASE_END, which returns to the title.
            SignedInGamer gamer = null;

            switch (subPhase)
            {
                case 0: //--- User

                    //--- Wait until back from XBOX dashboard
                    if (Guide.IsVisible) break;

                    nextSubPhase();
                    break;

                case 1:


                    for (int i = 0; i < SignedInGamer.SignedInGamers.Count; i++)
                    {
                        if (SignedInGamer.SignedInGamers[i].PlayerIndex == get_dev2PlayerIndex(dev))
                        {
                            gamer = SignedInGamer.SignedInGamers[i];
                            break;
                        }
                    }

                    //--- Launch  MarketPlace
                    if (gamer != null)
                    {
                        if (gamer.IsSignedInToLive)
                        {
                            Guide.ShowMarketplace(gamer.PlayerIndex);
                        }
                        else
                        {
                            showMessageErrorMarketPlace();
                        }
                    }
                    else
                    {
                        showMessageErrorMarketPlace();
                    }

                    nextSubPhase();
                    break;
                case 2:
                    setPhase(PHASE_END);
                    break;
            }
        }
        //--- Show error message
        void showMessageErrorMarketPlace()
        {
            // Index 0 holds the English text and index 1 the Japanese, chosen by comData.language.
            string[] caption = new string[2];
            string[] message = new string[2];
            string[][] buttons = new string[2][];

            caption[0] = "Error";
            caption[1] = "Error";

            message[0] = "Please retry on Xbox Live account.";
            message[1] = "Xbox LIVE用アカウントで実行して下さい。";

            buttons[0] = new string[1];
            buttons[0][0] = "Continue";

            buttons[1] = new string[1];
            buttons[1][0] = "続ける";

            // Holds the thread until no Guide view is shown, because the message box is opened
            // right after.
            do { } while (Guide.IsVisible);

            // delay 30 keeps the unlock steps from running on the next frames after the box opens.
            Guide.BeginShowMessageBox(caption[comData.language], message[comData.language], buttons[comData.language], 0, MessageBoxIcon.Alert, null, null);
            delay.set(30);
        }

        /// <summary>
        /// Both setPhase and nextPhase restart the new phase from subPhase 0.
        /// </summary>
        void setPhase(byte phase)
        {
            mainPhase = phase;
            subPhase = 0;
        }
        void nextPhase()
        {
            mainPhase++;
            subPhase = 0;
        }
        void setSubPhase(byte phase)
        {
            subPhase = phase;
        }
        void nextSubPhase()
        {
            subPhase++;
        }
        /// <summary>
        /// Stops at 0, so the byte cannot wrap to 255.
        /// </summary>
        void backSubPhase()
        {
            if (subPhase != 0)
            {
                subPhase--;
            }
        }
        /// <summary>
        /// Keeps the largest increase between successive frame durations, stored as 0.151 when
        /// above 0.15. For example, frames of 16.7 and then 33.4 ms give an increase of 16.7, which
        /// is stored as 0.151.
        /// </summary>
        void updateFrm(GameTime gameTime)
        {
            nowTime = gameTime.ElapsedGameTime.TotalMilliseconds;
            if (updateTime < nowTime - pastTime)
            {
                updateTime = nowTime - pastTime;
                if (updateTime > 0.15f)
                {
                    updateTime = 0.151f;
                }
            }
            pastTime = nowTime;
        }

        int framePerSec = 0;
        double t = 0;
        /// <summary>
        /// Counts calls and elapsed milliseconds, and clears both once 1000 ms have built up.
        /// </summary>
        void drawFps(GameTime gameTime, SpriteBatch spriteBatch)
        {
            framePerSec++;
            t += gameTime.ElapsedGameTime.TotalMilliseconds;
            if (t >= 1000)
            {
                framePerSec = 0;
                t = 0;
            }
        }        


        /// <summary>
        /// Fills all ten entries with the DEFAULT scores and fixed names in rank order, then shows
        /// the top score as the best.
        /// </summary>
        void set_highScore()
        {
            comData.highScore[0].score = (long)DEFAULT.HIGHSCORE1;
            comData.highScore[1].score = (long)DEFAULT.HIGHSCORE2;
            comData.highScore[2].score = (long)DEFAULT.HIGHSCORE3;
            comData.highScore[3].score = (long)DEFAULT.HIGHSCORE4;
            comData.highScore[4].score = (long)DEFAULT.HIGHSCORE5;
            comData.highScore[5].score = (long)DEFAULT.HIGHSCORE6;
            comData.highScore[6].score = (long)DEFAULT.HIGHSCORE7;
            comData.highScore[7].score = (long)DEFAULT.HIGHSCORE8;
            comData.highScore[8].score = (long)DEFAULT.HIGHSCORE9;
            comData.highScore[9].score = (long)DEFAULT.HIGHSCORE10;

            comData.highScore[0].acount = "Nova42";
            comData.highScore[1].acount = "Pebble88";
            comData.highScore[2].acount = "Quill3";
            comData.highScore[3].acount = "McDo_maiuu";
            comData.highScore[4].acount = "kakuhen777";
            comData.highScore[5].acount = "Tone Works";
            comData.highScore[6].acount = "Beethoven92";
            comData.highScore[7].acount = "Ichiro200";
            comData.highScore[8].acount = "Comet55";
            comData.highScore[9].acount = "Gizmo";

            comData.highScoreNow = comData.highScore[0].score;
        }
        /// <summary>
        /// Fills slots 0 to KEY.MAXDEV - 1 with DEFAULT_NAME; LoadContent and the sign-in events
        /// later put real tags into slots 1 to 4.
        /// </summary>
        void reset_gamerTag()
        {
            for (int i = 0; i < (int)KEY.MAXDEV; i++)
            {
                comData.gamerTag[i] = DEFAULT_NAME;
            }
        }
        /// <summary>
        /// R steps the track forward, 3 wrapping to 0. L steps it back, 0 wrapping to 3. In trial
        /// mode the track stays the same, but the track name is still shown through bgmStringSet.
        /// </summary>
        void bgmChangeLR(byte dev)
        {
            if (key.get_isPushRKey(dev, 65535))
            {
                if(comData.trial == false)
                {
                    bgmKind = (bgmKind < 3) ? ++bgmKind : 0;
                    sound.bgmPlay(bgmKind);
                }
                //---block noise                 
                field[0].bgmStringSet(180);
            }
            if (key.get_isPushLKey(dev, 65535))
            {
                if (comData.trial == false)
                {
                    bgmKind = (bgmKind > 0) ? --bgmKind : 3;
                    sound.bgmPlay(bgmKind);
                }
                //---block noise 
                field[0].bgmStringSet(180);
            }
        }

        //--- Judge correct character string
        bool get_okstring(string str)
        {
            // Allows ASCII letters, digits, '_', '-', '@', '.' and space. Any other character
            // makes the result false. An empty string passes, because the loop never runs.
            if (str == null) return false;

            bool ret = true;
            for (int i = 0; i < str.Length; i++)
            {
                if (!((str[i] >= 'a') && (str[i] <= 'z')))
                {
                    if (!((str[i] >= 'A') && (str[i] <= 'Z')))
                    {
                        if (!((str[i] >= '0') && (str[i] <= '9')))
                        {
                            if ((str[i] != '_') && (str[i] != '-') && (str[i] != '@') && (str[i] != '.') && (str[i] != ' '))
                            {
                                ret = false;
                            }
                        }
                    }
                }
            }

            return ret;
        }

    }
}
