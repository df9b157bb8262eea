/*
 * Turns raw gamepad polling into per-device press events with an auto-repeat delay. Each
 * get_isPush method maps the device byte to a poller subclass of cPushKey, asks it one query, and
 * then updates two per-device arrays for that button: a held flag and a countdown. A fresh press
 * reports true and loads the countdown. A continued hold reports true again only once Common has
 * counted that countdown down to zero. Common must therefore be called regularly for held buttons
 * to repeat, and every caller of the same button and device shares one flag and one counter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Xbox360Game
{
    /// <summary>
    /// Keeps the press state for every device and button; the nested poller classes only read live
    /// input and hold no press history.
    /// </summary>
    public class cKey
    {
        /// <summary>
        /// Base poller whose every query answers false, so a subclass overrides just the queries it
        /// answers and leaves the rest false.
        /// </summary>
        public class cPushKey
        {
            public virtual bool pushLeft() { return false; }
            public virtual bool pushRight() { return false; }
            public virtual bool pushDown() { return false; }
            public virtual bool pushUp() { return false; }
            public virtual bool pushRollA() { return false; }
            public virtual bool pushRollB() { return false; }
            public virtual bool pushStart() { return false; }
            public virtual bool pushBack() { return false; }
            public virtual bool pushLB() { return false; }
            public virtual bool pushRB() { return false; }
            public virtual bool pushY() { return false; }
            public virtual bool pushX() { return false; }
        }

        public class cPushKeyLeft : cPushKey
        {
            public override bool pushLeft()
            {
                return false;
            }   
        }
        /// <summary>
        /// Reports left when either the D-pad left is pressed or the left thumbstick X is below
        /// -0.5; a reading of exactly -0.5 does not count, while -0.6 does.
        /// </summary>
        public class cPushStickLeft : cPushKey
        {
            /// <summary>
            /// Pad whose state is read, fixed when the poller is built; the state is fetched fresh
            /// for each of the two tests.
            /// </summary>
            PlayerIndex idx;
            public cPushStickLeft(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushLeft()
            {
                // The D-pad is tested first, so a pressed D-pad answers true without the stick
                // being read.
                if (GamePad.GetState(idx).DPad.Left == ButtonState.Pressed)
                {
                    return true;
                }
                if (GamePad.GetState(idx).ThumbSticks.Left.X < -0.5)
                {
                    return true;
                }
                return false;
            }   
        }

        public class cPushKeyRight : cPushKey
        {
            public override bool pushRight()
            {
                return false;
            }
        }
        /// <summary>
        /// Mirror of the left poller: D-pad right, or left stick X strictly above 0.5, so 0.6
        /// counts and 0.5 does not.
        /// </summary>
        public class cPushStickRight : cPushKey
        {
            PlayerIndex idx;
            public cPushStickRight(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushRight()
            {
                if (GamePad.GetState(idx).DPad.Right == ButtonState.Pressed)
                {
                    return true;
                }
                if (GamePad.GetState(idx).ThumbSticks.Left.X > 0.5)
                {
                    return true;
                }
                return false;
            }
        }

        public class cPushKeyUp : cPushKey
        {
            public override bool pushRollB()
            {
                return false;
            }
            public override bool pushUp()
            {
                return false;
            }
        }
        /// <summary>
        /// Uses the stick Y axis, where up is positive in XNA, so Y above 0.5 reads as up; the
        /// D-pad up also counts.
        /// </summary>
        public class cPushStickUp : cPushKey
        {
            PlayerIndex idx;
            public cPushStickUp(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushUp()
            {
                if (GamePad.GetState(idx).DPad.Up == ButtonState.Pressed)
                {
                    return true;
                }
                if (GamePad.GetState(idx).ThumbSticks.Left.Y > 0.5)
                {
                    return true;
                }
                return false;
            }   
        }

        public class cPushKeyDown : cPushKey
        {
            public override bool pushDown()
            {
                return false;
            }   
        }
        /// <summary>
        /// Down is D-pad down or left stick Y below -0.5, the lower half of the axis that the up
        /// poller reads.
        /// </summary>
        public class cPushStickDown : cPushKey
        {
            PlayerIndex idx;
            public cPushStickDown(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushDown()
            {
                if (GamePad.GetState(idx).DPad.Down == ButtonState.Pressed)
                {
                    return true;
                }
                if (GamePad.GetState(idx).ThumbSticks.Left.Y < -0.5)
                {
                    return true;
                }
                return false;
            }   
        }

        /// <summary>
        /// Feeds pushRollA from the A button of the chosen pad only; the sticks and D-pad are not
        /// read.
        /// </summary>
        public class cPushStickButtonA : cPushKey
        {
            PlayerIndex idx;
            public cPushStickButtonA(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushRollA()
            {
                if (GamePad.GetState(idx).Buttons.A == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }
        public class cPushKeySpace : cPushKey
        {
            public override bool pushRollA()
            {
                return false;
            }   
        }

        /// <summary>
        /// Feeds pushRollB from the B button of the chosen pad.
        /// </summary>
        public class cPushStickButtonB : cPushKey
        {
            PlayerIndex idx;
            public cPushStickButtonB(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushRollB()
            {
                if (GamePad.GetState(idx).Buttons.B == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }

        public class cPushKeyButtonStart : cPushKey
        {
            public override bool pushStart()
            {
                return false;
            }
        }
        /// <summary>
        /// Start button of the given pad, read by get_isPushStartKey.
        /// </summary>
        public class cPushStickButtonStart : cPushKey
        {
            PlayerIndex idx;
            public cPushStickButtonStart(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushStart()
            {
                if (GamePad.GetState(idx).Buttons.Start == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }

        public class cPushKeyButtonBack : cPushKey
        {
            public override bool pushBack()
            {
                return false;
            }      
        }
        /// <summary>
        /// Back button of the given pad, read by get_isPushBackKey.
        /// </summary>
        public class cPushStickButtonBack : cPushKey
        {
            PlayerIndex idx;
            public cPushStickButtonBack(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushBack()
            {
                if (GamePad.GetState(idx).Buttons.Back == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }

        public class cPushKeyButtonL : cPushKey
        {
            public override bool pushLB()
            {
                return false;
            }   
        }
        /// <summary>
        /// Reads LeftShoulder, the left bumper button, not the analog left trigger.
        /// </summary>
        public class cPushStickButtonL : cPushKey
        {
            PlayerIndex idx;
            public cPushStickButtonL(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushLB()
            {
                if (GamePad.GetState(idx).Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }

        public class cPushKeyButtonR : cPushKey
        {
            public override bool pushRB()
            {
                return false;
            }      
        }
        /// <summary>
        /// Reads RightShoulder, the right bumper button, not the analog right trigger.
        /// </summary>
        public class cPushStickButtonR : cPushKey
        {
            PlayerIndex idx;
            public cPushStickButtonR(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushRB()
            {
                if (GamePad.GetState(idx).Buttons.RightShoulder == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }

        public class cPushKeyButtonY : cPushKey
        {
            public override bool pushY()
            {
                return false;
            }   
        }
        /// <summary>
        /// Y face button of the given pad.
        /// </summary>
        public class cPushStickButtonY : cPushKey
        {
            PlayerIndex idx;
            public cPushStickButtonY(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushY()
            {
                if (GamePad.GetState(idx).Buttons.Y == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }

        public class cPushKeyButtonX : cPushKey
        {
            public override bool pushX()
            {
                return false;
            }  
        }
        /// <summary>
        /// X face button of the given pad.
        /// </summary>
        public class cPushStickButtonX : cPushKey
        {
            PlayerIndex idx;
            public cPushStickButtonX(PlayerIndex playerIndex) { idx = playerIndex; }
            public override bool pushX()
            {
                if (GamePad.GetState(idx).Buttons.X == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Indexed by the device byte dev; KEY.MAXDEV slots, so dev must be 0 to 4 or indexing
        /// throws.
        /// </summary>
        bool[] keyLeft = new bool[(int)KEY.MAXDEV];
        /// <summary>
        /// Held flags, one array per button. A flag is true while that button was seen down at the
        /// last query for the device, and it is cleared by the first query that sees the button up.
        /// </summary>
        bool[] keyRight = new bool[(int)KEY.MAXDEV];
        bool[] keyUp = new bool[(int)KEY.MAXDEV];
        bool[] keyDown = new bool[(int)KEY.MAXDEV];
        bool[] keyRollA = new bool[(int)KEY.MAXDEV];
        bool[] keyRollB = new bool[(int)KEY.MAXDEV];
        bool[] keyStart = new bool[(int)KEY.MAXDEV];
        bool[] keyBack = new bool[(int)KEY.MAXDEV];
        bool[] keyL = new bool[(int)KEY.MAXDEV];
        bool[] keyR = new bool[(int)KEY.MAXDEV];
        bool[] keyY = new bool[(int)KEY.MAXDEV];
        bool[] keyX = new bool[(int)KEY.MAXDEV];

        /// <summary>
        /// Countdowns, one per button and device. Each is loaded with the chataring argument on a
        /// fresh press and decremented by Common. A held button repeats only when its counter is
        /// zero. Being ushort, the longest delay is 65535 decrements.
        /// </summary>
        ushort[] keyCount_left = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_right = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_up = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_down = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_rollA = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_rollB = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_start = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_back = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_L = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_R = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_Y = new ushort[(int)KEY.MAXDEV];
        ushort[] keyCount_X = new ushort[(int)KEY.MAXDEV];

        /// <summary>
        /// Ticks every countdown of one device down by one and stops at zero, so a ushort never
        /// wraps to 65535. If it is never called, a held button never repeats, because its counter
        /// stays at the loaded value. Example: with 3 loaded, three calls bring the counter to 0,
        /// and the next query of a button that is still held reports true.
        /// </summary>
        public void Common(byte dev)
        {
            // Each counter is tested before the decrement; decrementing a zero ushort would wrap
            // to 65535 and restart the full delay.
            if (keyCount_left[dev] != 0)
            {
                keyCount_left[dev]--;
            }
            if (keyCount_right[dev] != 0)
            {
                keyCount_right[dev]--;
            }
            if (keyCount_up[dev] != 0)
            {
                keyCount_up[dev]--;
            }
            if (keyCount_down[dev] != 0)
            {
                keyCount_down[dev]--;
            }
            if (keyCount_rollA[dev] != 0)
            {
                keyCount_rollA[dev]--;
            }
            if (keyCount_rollB[dev] != 0)
            {
                keyCount_rollB[dev]--;
            }
            if (keyCount_start[dev] != 0)
            {
                keyCount_start[dev]--;
            }
            if (keyCount_back[dev] != 0)
            {
                keyCount_back[dev]--;
            }
            if (keyCount_L[dev] != 0)
            {
                keyCount_L[dev]--;
            }
            if (keyCount_R[dev] != 0)
            {
                keyCount_R[dev]--;
            }
            if (keyCount_Y[dev] != 0)
            {
                keyCount_Y[dev]--;
            }
            if (keyCount_X[dev] != 0)
            {
                keyCount_X[dev]--;
            }
        }

        /// <summary>
        /// Zeros only the left and right countdowns of one device. If either button is still held,
        /// its next query reports true at once. The other ten counters and all held flags are left
        /// untouched.
        /// </summary>
        public void countClear(byte dev)
        {
            keyCount_left[dev] = 0;
            keyCount_right[dev] = 0;
        }

        /// <summary>
        /// Edge-plus-repeat check for up. Trace with chataring 10: the first query with up held
        /// returns true and loads 10. Queries while still held return false until Common has run 10
        /// times. From then on every held query returns true, because the counter stays at 0 and is
        /// reloaded only after a release. With chataring 0, a held button reports true on every
        /// query.
        /// </summary>
        public bool get_isPushUpKey(byte dev, ushort chataring = 65535)
        {
            bool valReturn = false;
            cPushKey pushKey;

            // HOST gets the keyboard-named poller, and P1 to P4 get the pad of the same number.
            // Any other dev polls pad one, but the arrays below are still indexed by dev itself.
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyUp();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickUp(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickUp(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickUp(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickUp(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickUp(PlayerIndex.One);
                    break;
            }
            // A new poller is built on each call, so all lasting state lives in the cKey arrays
            // and not in the poller.
            if (pushKey.pushUp())
            {
                // Passes on a fresh press, where the flag was false, or on a hold whose countdown
                // has run out.
                if ((keyUp[dev] == false) || (keyCount_up[dev] == 0))
                {
                    // Only a fresh press reloads the countdown. During a repeat the counter stays
                    // at zero, so each further held query passes.
                    if (keyUp[dev] == false)
                    {
                        keyCount_up[dev] = chataring;
                    }
                    keyUp[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                // A release clears the flag only. The counter keeps its value and is reloaded on
                // the next fresh press, so a quick re-press always reports true at once.
                keyUp[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// Same flag-and-countdown scheme as the up check, kept in keyDown and keyCount_down, with
        /// the same default delay of 65535.
        /// </summary>
        public bool get_isPushDownKey(byte dev, ushort chataring = 65535)
        {
            bool valReturn = false;
            cPushKey pushKey;

            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyDown();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickDown(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickDown(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickDown(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickDown(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickDown(PlayerIndex.One);
                    break;
            }
            // True here only means the input is down now; whether the call reports a press is
            // decided by the flag and counter below.
            if (pushKey.pushDown())
            {
                if ((keyDown[dev] == false) || (keyCount_down[dev] == 0))
                {
                    if (keyDown[dev] == false)
                    {
                        keyCount_down[dev] = chataring;
                    }
                    keyDown[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                // Release resets only the held flag, leaving keyCount_down as it was.
                keyDown[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// Unlike up and down, the delay has no default and must be passed. Left and right are also
        /// the only two counters that countClear resets.
        /// </summary>
        public bool get_isPushLeftKey(byte dev, ushort chataring)
        {
            bool valReturn = false;
            cPushKey pushKey;
            switch(dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyLeft();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickLeft(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickLeft(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickLeft(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickLeft(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickLeft(PlayerIndex.One);
                    break;
            }
            // Live state from the stick or D-pad poller; either source counts as held.
            if (pushKey.pushLeft())
            {
                // A press that continues through the release branch is impossible here, since any
                // query that sees the button up clears keyLeft first.
                if ((keyLeft[dev] == false) || (keyCount_left[dev] == 0))
                {
                    if (keyLeft[dev] == false)
                    {
                        // Example with chataring 15: the counter becomes 15, and the next true
                        // result while held needs 15 Common calls.
                        keyCount_left[dev] = chataring;
                    }
                    keyLeft[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                keyLeft[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// Right counterpart of get_isPushLeftKey. Holding left and right together sets both flags
        /// independently, since each button has its own arrays.
        /// </summary>
        public bool get_isPushRightKey(byte dev, ushort chataring)
        {
            bool valReturn = false;
            cPushKey pushKey;
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyRight();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickRight(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickRight(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickRight(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickRight(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickRight(PlayerIndex.One);
                    break;
            }
            // The stick test is strict, so a stick resting at exactly 0.5 is treated as released
            // and clears keyRight.
            if (pushKey.pushRight())
            {
                if ((keyRight[dev] == false) || (keyCount_right[dev] == 0))
                {
                    if (keyRight[dev] == false)
                    {
                        keyCount_right[dev] = chataring;
                    }
                    keyRight[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                // Clearing the flag here is what lets the next push be treated as fresh and report
                // true immediately.
                keyRight[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// A button for the pads. With the default delay of 65535, a hold reports one press and
        /// repeats only after 65535 Common calls.
        /// </summary>
        public bool get_isPushRollAKey(byte dev, ushort chataring = 65535)
        {
            bool valReturn = false;
            cPushKey pushKey;
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeySpace();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickButtonA(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickButtonA(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickButtonA(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickButtonA(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickButtonA(PlayerIndex.One);
                    break;
            }
            // Only pushRollA is asked; the other queries of this poller would answer false.
            if (pushKey.pushRollA())
            {
                // A fresh press or an expired countdown passes; otherwise a held A reports false.
                if ((keyRollA[dev] == false) || (keyCount_rollA[dev] == 0))
                {
                    if (keyRollA[dev] == false)
                    {
                        keyCount_rollA[dev] = chataring;
                    }
                    keyRollA[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                keyRollA[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// B button for the pads, tracked in keyRollB and keyCount_rollB with a default delay of
        /// 65535.
        /// </summary>
        public bool get_isPushRollBKey(byte dev, ushort chataring = 65535)
        {
            bool valReturn = false;
            cPushKey pushKey;

            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyUp();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickButtonB(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickButtonB(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickButtonB(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickButtonB(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickButtonB(PlayerIndex.One);
                    break;
            }
            // Only pushRollB is asked of the chosen poller.
            if (pushKey.pushRollB())
            {
                // Same gate as the other buttons: a fresh press, or a hold whose countdown has
                // reached zero.
                if ((keyRollB[dev] == false) || (keyCount_rollB[dev] == 0))
                {
                    if (keyRollB[dev] == false)
                    {
                        keyCount_rollB[dev] = chataring;
                    }
                    keyRollB[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                keyRollB[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// Reports whether the mapped pad is connected and reads or changes no press state. HOST
        /// and P1 both check pad one, as does any unknown dev. This method never touches the
        /// arrays, so it accepts any byte.
        /// </summary>
        public bool get_isConnected(byte dev)
        {
            bool valReturn = false;
            PlayerIndex idx = PlayerIndex.One;
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    idx = PlayerIndex.Two;
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    idx = PlayerIndex.Three;
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    idx = PlayerIndex.Four;
                    break;
                default:
                    idx = PlayerIndex.One;
                    break;
            }

            // GetState is read once here, and only its IsConnected field is used.
            if (GamePad.GetState(idx).IsConnected)
            {
                valReturn = true;
            }
            return valReturn;
        }

        /// <summary>
        /// Start button check, with a default delay of 65535, so a held Start gives one press until
        /// the countdown runs out.
        /// </summary>
        public bool get_isPushStartKey(byte dev, ushort chataring = 65535)
        {
            bool valReturn = false;
            cPushKey pushKey;
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyButtonStart();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickButtonStart(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickButtonStart(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickButtonStart(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickButtonStart(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickButtonStart(PlayerIndex.One);
                    break;
            }
            // Only pushStart is asked of the chosen poller.
            if (pushKey.pushStart())
            {
                if ((keyStart[dev] == false) || (keyCount_start[dev] == 0))
                {
                    if (keyStart[dev] == false)
                    {
                        keyCount_start[dev] = chataring;
                    }
                    keyStart[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                // Release clears keyStart so the next push reports true at once.
                keyStart[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// Back button check; the delay has no default and must be given by the caller.
        /// </summary>
        public bool get_isPushBackKey(byte dev, ushort chataring)
        {
            bool valReturn = false;
            cPushKey pushKey;
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyButtonBack();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickButtonBack(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickButtonBack(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickButtonBack(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickButtonBack(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickButtonBack(PlayerIndex.One);
                    break;
            }
            // Only pushBack is asked of the chosen poller.
            if (pushKey.pushBack())
            {
                if ((keyBack[dev] == false) || (keyCount_back[dev] == 0))
                {
                    if (keyBack[dev] == false)
                    {
                        keyCount_back[dev] = chataring;
                    }
                    keyBack[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                // Release clears keyBack and keeps keyCount_back unchanged.
                keyBack[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// Left bumper check, tracked in keyL and keyCount_L; the delay must be passed.
        /// </summary>
        public bool get_isPushLKey(byte dev, ushort chataring)
        {
            bool valReturn = false;
            cPushKey pushKey;
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyButtonL();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickButtonL(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickButtonL(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickButtonL(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickButtonL(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickButtonL(PlayerIndex.One);
                    break;
            }
            // Only pushLB is asked of the chosen poller.
            if (pushKey.pushLB())
            {
                if ((keyL[dev] == false) || (keyCount_L[dev] == 0))
                {
                    if (keyL[dev] == false)
                    {
                        keyCount_L[dev] = chataring;
                    }
                    keyL[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                keyL[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// Right bumper check, tracked in keyR and keyCount_R; the delay must be passed.
        /// </summary>
        public bool get_isPushRKey(byte dev, ushort chataring)
        {
            bool valReturn = false;
            cPushKey pushKey;
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyButtonR();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickButtonR(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickButtonR(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickButtonR(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickButtonR(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickButtonR(PlayerIndex.One);
                    break;
            }
            // Only pushRB is asked of the chosen poller.
            if (pushKey.pushRB())
            {
                if ((keyR[dev] == false) || (keyCount_R[dev] == 0))
                {
                    if (keyR[dev] == false)
                    {
                        keyCount_R[dev] = chataring;
                    }
                    keyR[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                keyR[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// Y button check, with a default delay of 65535.
        /// </summary>
        public bool get_isPushYKey(byte dev, ushort chataring = 65535)
        {
            bool valReturn = false;
            cPushKey pushKey;
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyButtonY();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickButtonY(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickButtonY(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickButtonY(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickButtonY(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickButtonY(PlayerIndex.One);
                    break;
            }
            // Only pushY is asked of the chosen poller.
            if (pushKey.pushY())
            {
                if ((keyY[dev] == false) || (keyCount_Y[dev] == 0))
                {
                    if (keyY[dev] == false)
                    {
                        keyCount_Y[dev] = chataring;
                    }
                    keyY[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                keyY[dev] = false;
            }
            return valReturn;
        }

        /// <summary>
        /// X button check; unlike Y, the delay has no default.
        /// </summary>
        public bool get_isPushXKey(byte dev, ushort chataring)
        {
            bool valReturn = false;
            cPushKey pushKey;
            switch (dev)
            {
                case (byte)GameCF.PLAYER_TYPE.HOST:
                    pushKey = new cPushKeyButtonX();
                    break;
                case (byte)GameCF.PLAYER_TYPE.P1:
                    pushKey = new cPushStickButtonX(PlayerIndex.One);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P2:
                    pushKey = new cPushStickButtonX(PlayerIndex.Two);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P3:
                    pushKey = new cPushStickButtonX(PlayerIndex.Three);
                    break;
                case (byte)GameCF.PLAYER_TYPE.P4:
                    pushKey = new cPushStickButtonX(PlayerIndex.Four);
                    break;
                default:
                    pushKey = new cPushStickButtonX(PlayerIndex.One);
                    break;
            }
            // Only pushX is asked of the chosen poller.
            if (pushKey.pushX())
            {
                if ((keyX[dev] == false) || (keyCount_X[dev] == 0))
                {
                    if (keyX[dev] == false)
                    {
                        keyCount_X[dev] = chataring;
                    }
                    keyX[dev] = true;
                    valReturn = true;
                }
            }
            else
            {
                // Release clears keyX only, and the countdown is reloaded on the next fresh press.
                keyX[dev] = false;
            }
            return valReturn;
        }
    }
}
