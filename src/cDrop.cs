/*
 * Runs the falling 2x2 piece, whose cell colours sit in now in LU, RU, LD, RD order (see DROP),
 * with the preview piece in next, per-cell grid coordinates in objX and objY, and a sub-row offset
 * in fineY. fallDropObject moves the piece down a little on each call and reports when the piece
 * has rested long enough to lock. The move, roll and enable_* methods check that the target cells
 * of a cMap grid are EMPTY before they change position or layout. setNextDropObject builds each
 * new piece and first counts drops, which raises the level through IScoreService and decides
 * whether the piece is a water or star piece.
 */
using System;

namespace Xbox360Game
{
    class cDrop : cField
    {

        /// <summary>
        /// 落下物オブジェクトのY座標（細かく）
        /// </summary>
        public Int16 fineY;
        /// <summary>
        /// Holds the fractional fall distance, and fineY is its truncation. Both are reset together
        /// when a row is crossed or when a roll leaves the piece unable to fall.
        /// </summary>
        private double fineY_double = 0.0;

        /// <summary>
        /// 水が発生するかどうか
        /// </summary>
        public bool flag_water = false;

        /// <summary>
        /// スターブロックが発生するかどうか
        /// </summary>
        private bool flag_star = false;

        IScoreService Score;
            
        /// <summary>
        /// 落ちてくるブロック
        /// </summary>
        public byte[] now = new byte[4];
        /// <summary>
        /// 次落ちてくるブロック
        /// </summary>
        public byte[] next = new byte[4];
        /// <summary>
        /// 落ちてくるオブジェのｘ座標
        /// </summary>
        public byte[] objX = new byte[4];
        /// <summary>
        /// 落下物オブジェクトのY座標
        /// </summary>
        public byte[] objY = new byte[4];

        /// <summary>
        /// Counts the pieces generated so far; dropObjectCount uses it to schedule water pieces and
        /// level-ups.
        /// </summary>
        private long count = 0;

        /// <summary>
        /// Rest timer that fallDropObject raises by 3 on each blocked call. While it is nonzero,
        /// fastFallDropObject does nothing.
        /// </summary>
        public byte freeze = 0;

        /// <summary>
        /// Set by fastFallDropObject and cleared at the end of every fallDropObject call, so fast
        /// fall has to be requested again on every frame.
        /// </summary>
        private bool drop_turbo = false;
        /// <summary>
        /// Starts at the tick count and goes up by one per generated piece, so each
        /// setNextDropObject call seeds its own Random.
        /// </summary>
        private int seed = Environment.TickCount;

        public byte waterRootAlpha = 255;

        /// <summary>
        /// IScoreService must already be registered in game.Services, because initDrop reaches
        /// Score.LevelUp through dropObjectCount.
        /// </summary>
        public cDrop(Game1 game)
        {
            Score = (IScoreService)game.Services.GetService(typeof(IScoreService));

            initDrop(); // 落下物の情報を初期化
        }

        /// <summary>
        /// 落下物の情報を初期化
        /// </summary>
        public void initDrop()
        {
            fineY = 0;
            flag_water = false;
            flag_star = false;
            fineY_double = 0;
            count = 0;
            drop_turbo = false;

            // Two pieces are generated during init, this one and the one made inside
            // InitDropObject. The second call sees count 1, which already raises the level once,
            // and count ends at 2.
            setNextDropObject();		// 新たなブロックの配置を決める

            InitDropObject();
        }


        /// <summary>
        /// 落下物の一つ上にブロックを表示するのと、落下物オブジェクトに
        /// 表示するブロックの色を指定する
        /// </summary>
        public void InitDropObject()
        {

            initDropPosition();	// 座標をセットする

            // The preview piece is promoted to the current piece and then a fresh one is rolled,
            // so next always holds the upcoming piece.
            for (byte i = 0; i < 4; i++)
            {
                now[i] = next[i];
            }

            setNextDropObject();
        }

        /// <summary>
        /// 落下物オブジェクトの座標の初期値を決める
        /// </summary>
        private void initDropPosition()
        {
            // The piece spawns with its upper-left cell at column 2, row 0, and the other cells
            // fill the 2x2 square around it.
            objX[0] =  2;	objY[0] = 0;
            objX[1] = (byte)(objX[0] + 1);	objY[1] = objY[0];
            objX[2] = objX[0];	objY[2] = (byte)(objY[0] + 1);
            objX[3] = (byte)(objX[0] + 1);	objY[3] = (byte)(objY[0] + 1);
        }
        

        /// <summary>
        /// レベルから落下速度を求める
        /// </summary>
        private double level2speed(long level)
        {
            double speed = 0;

            // Only level modulo 100 counts, so level 125 falls like level 25. Example at level 25:
            // 25 * 0.02 + 0.1 = 0.6, plus 5 squared divided by 30/2, which is 25/15. That is about
            // 2.27 fine units per call.
            level = level % 100;

            speed = level * 0.02 + 0.1;
            // Below level 10 the integer division level / 10 gives 0, and 30.0 / 0 is positive
            // infinity, so this term adds 0; level 5 gives just 0.2. At multiples of 10 the term
            // also adds 0, because level % 10 is 0.
            speed += System.Math.Pow((level % 10), 2) / (30.0 / (level / 10));

            return speed;
        }

        /// <summary>
        /// 各ブロックの下に他のブロックがあるか、または自ブロックの最下層に達したらでオブジェクトを止める
        /// そうでなければ、オブジェクトのY座標をインクリメントして、現在地を表示 
        /// </summary>
        public byte fallDropObject(cMap[,] map)
        {
            // Returns 0 while the piece falls and 1 while it rests on something. It returns 2 once
            // freeze passes 90, which takes 31 blocked calls in a row (31 * 3 = 93), and freeze
            // then restarts from 0.
            byte ret = 0;
            double speed = level2speed(Score.Level);

            if (enable_drop(map))
            {
                freeze = 0;
                // Fast fall adds a fixed 12 per call but never slows a piece whose level speed is
                // already above 12.
                if (drop_turbo && speed <= 12)
                {
                    fineY_double = fineY_double + 12;
                }
                else
                {
                    fineY_double = fineY_double + speed;
                }
                fineY = (Int16)fineY_double;

                // A row is 48 fine units. Passing 47 moves every cell down one row, and the
                // remainder is dropped rather than carried over.
                if (fineY > 47)
                {
                    fineY = 0;
                    fineY_double = 0;
                    IncObjY();
                }
            }
            else
            {
                ret = 1;
                freeze += 3;
                if (freeze > 90)
                {
                    freeze = 0;
                    ret = 2;
                }
            }
            // Clearing this on every call limits a turbo request to the single call that follows
            // it.
            drop_turbo = false;
            return ret;
        }
        /// <summary>
        /// 高速で落下させる
        /// </summary>
        public void fastFallDropObject(cMap[,] map)
        {
            // Fast fall is ignored while the piece is resting, that is, while freeze is above 0.
            if (freeze == 0)
            {
                drop_turbo = true;
            }
        }

        /// <summary>
        /// 新たなブロックの配置を決める
        /// </summary>
        public void setNextDropObject()
        {
            // dropObjectCount runs first, so flag_water already describes the piece being built
            // here.
            dropObjectCount();
            Random rand = new Random(seed++);

            // r picks the first of four consecutive slots, wrapped with & 3, so the empty slot
            // moves around. For example, r = 3 fills slots 3, 0 and 1 and leaves slot 2 empty.
            int r = rand.Next(4);

            if (get_waterFlag())
            {
                if (get_starFlag())		//スターブロック
                {
                    // A star piece is a single STAR cell in the upper-left slot with the other
                    // three slots empty.
                    next[0] = (int)BLOCK_COLOR.STAR;
                    next[1] = (int)BLOCK_COLOR.NONE;
                    next[2] = (int)BLOCK_COLOR.NONE;
                    next[3] = (int)BLOCK_COLOR.NONE;
                }
                else                        //ミスブロックの発生
                {
                    // A water piece without a star swaps one coloured cell for THUNDER plus 0 or 1
                    // (value 6 or 7). The other two filled cells are 2 or 3, and one slot stays
                    // empty.
                    next[(r++) & 3] = (byte)(rand.Next(2) + (int)BLOCK_COLOR.THUNDER);
                    next[(r++) & 3] = (byte)(rand.Next(2) + (int)BLOCK_COLOR.IN_WARP);
                    next[(r++) & 3] = (byte)(rand.Next(2) + (int)BLOCK_COLOR.IN_WARP);
                    next[(r++) & 3] = (int)BLOCK_COLOR.NONE;
                }
            }
            else //通常のブロックの配置
            {
                // An ordinary piece has three cells of value 2 or 3 and one empty cell.
                next[(r++) & 3] = (byte)(rand.Next(2) + (int)BLOCK_COLOR.IN_WARP);
                next[(r++) & 3] = (byte)(rand.Next(2) + (int)BLOCK_COLOR.IN_WARP);
                next[(r++) & 3] = (byte)(rand.Next(2) + (int)BLOCK_COLOR.IN_WARP);
                next[(r++) & 3] = (int)BLOCK_COLOR.NONE;
            }
        }
        /// <summary>
        /// 各ブロックのY座標をインクリメント
        /// </summary>
        public void IncObjY()
        {
            objY[0]++;
            objY[1]++;
            objY[2]++;
            objY[3]++;
        }

        /// <summary>
        /// 各ブロックのX座標をインクリメント
        /// </summary>
        public void IncObjX()
        {
            objX[0]++;
            objX[1]++;
            objX[2]++;
            objX[3]++;
        }

        /// <summary>
        /// 各ブロックのX座標をディクリメント
        /// </summary>
        public void DecObjX()
        {
            objX[0]--;
            objX[1]--;
            objX[2]--;
            objX[3]--;
        }

        /// <summary>
        /// 10ブロック落とすごとにレベルアップ
        /// </summary>
        public void dropObjectCount()
        {
            // count % 5 == 4 marks every fifth piece (counts 4, 9, 14, ...) as a water piece.
            if (count % 5 == 4)
            {
                flag_water = true;
            }
            else
            {
                flag_water = false;
            }

            // (count - 1) % 10 is 0 at counts 1, 11, 21 and so on. At count 0 the C# remainder is
            // -1, so the very first call never levels up.
            if ((count - 1) % 10 == 0)
            {
                Score.LevelUp();
            }
            count++;
        }

        /// <summary>
        /// 現在落ちてくるブロックが、マップの左にいけるか判断する
        /// </summary>
        public bool enable_moveLeft(cMap[,] map)
        {
            bool flag = true;
            byte limitX = 0;
            byte upShift = 0;

            // The left stop is objX[0] == 0 when the left column holds a cell, and objX[0] == 1
            // when both left cells are empty.
            if (now[0] == (int)BLOCK_COLOR.NONE && now[2] == (int)BLOCK_COLOR.NONE)
            {
                limitX = 1;
            }
            else
            {
                limitX = 0;
            }

            if (objX[0] <= limitX)
            {
                flag = false;
            }
            else
            {
                // While fineY is nonzero the piece reaches into the next row down, so the
                // neighbour checks look at objY + 1.
                if (fineY > 0)
                {
                    upShift = 1;
                }

                // Each row checks the cell left of its leftmost filled cell. That is LU's left
                // neighbour if LU is filled, otherwise RU's left neighbour, which is the cell LU
                // occupies now. A row with no filled cell is not checked.
                if (now[0] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[0] - 1, objY[0] + upShift].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }
                else if (now[1] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[1] - 1, objY[1] + upShift].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }

                if (now[2] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[2] - 1, objY[2] + upShift].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }
                else if (now[3] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[3] - 1, objY[3] + upShift].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 現在落ちてくるブロックが、マップの右にいけるか判断する
        /// </summary>
        public bool enable_moveRight(cMap[,] map)
        {
            bool flag = true;
            byte limitX = 0;
            byte upShift = 0;

            // With an empty right column the left column may reach the last column.
            if (now[1] == (int)BLOCK_COLOR.NONE && now[3] == (int)BLOCK_COLOR.NONE)
            {
                limitX = MAPSIZE_X;
            }
            else
            {
                limitX = MAPSIZE_X_1;
            }
            // objX[1] is the right column, and movement stops once it reaches limitX.
            if (objX[1] >= limitX)
            {
                flag = false;
            }
            else
            {
                if (fineY > 0)
                {
                    upShift = 1;
                }

                // Mirrors the left-hand test: each row checks the cell right of its rightmost
                // filled cell.
                if (now[1] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[1] + 1, objY[1] + upShift].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }
                else if (now[0] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[0] + 1, objY[0] + upShift].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }

                if (now[3] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[3] + 1, objY[3] + upShift].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }
                else if (now[2] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[2] + 1, objY[2] + upShift].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 落下物オブジェクトを左に移動
        /// </summary>
        public bool moveLeftDropObject(cMap[,] map)
        {
            // Moves the piece only after enable_moveLeft passes, and the return value reports
            // whether it moved.
            bool flag = false;
            if (enable_moveLeft(map))
            {
                DecObjX();
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 落下物オブジェクトを右に移動
        /// </summary>
        public bool moveRightDropObject(cMap[,] map)
        {
            bool flag = false;
            if (enable_moveRight(map))
            {
                IncObjX();
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 落下物オブジェクトを回転
        /// </summary>
        public bool rollDropObject(cMap[,] map, byte vect)
        {
            bool flag = true;
            byte[] tmpNow = new byte[4];

            // Left roll: RU goes to LU, RD to RU, LU to LD and LD to RD, which is a quarter turn
            // counterclockwise. The else branch is the clockwise inverse.
            if (vect == (byte)ROLL_VECT.LEFT)
            {
                tmpNow[0] = now[1];
                tmpNow[1] = now[3];
                tmpNow[2] = now[0];
                tmpNow[3] = now[2];
            }
            else
            {
                tmpNow[0] = now[2];
                tmpNow[1] = now[0];
                tmpNow[2] = now[3];
                tmpNow[3] = now[1];
            }

            // The roll fails if any filled cell of the new layout lands on a map cell that is not
            // EMPTY at the current objX and objY. Unlike the move checks, this test ignores fineY.
            for (int i = 0; i < 4; i++)
            {
                if (tmpNow[i] != (byte)BLOCK_COLOR.NONE)
                {
                    if (map[objX[i], objY[i]].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                        break;
                    }
                }
            }

            if (flag)
            {
                now[0] = tmpNow[0];
                now[1] = tmpNow[1];
                now[2] = tmpNow[2];
                now[3] = tmpNow[3];

                // If the new layout cannot fall, the sub-row offset is cleared so the piece sits
                // exactly on its row.
                if(!enable_drop(map))
                {
                    fineY = 0;
                    fineY_double = 0;
                }
            }
            return flag;
        }

        /// <summary>
        /// 現在の落下物にスターブロックが入っているか問い合わせる
        /// </summary>
        public bool star_bonus()
        {
            bool ret = false;

            // True as soon as any of the four current cells is STAR.
            for (byte i = 0; i < 4; i++)
            {
                if (now[i] == (int)BLOCK_COLOR.STAR)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }
                
        /// <summary>
        /// 落下物の下にブロックがあるかどうか調べる
        /// </summary>
        public bool enable_drop(cMap[,] map)
        {
            byte limitY = 0;
            bool flag = true;

            // When both lower cells are empty, the limit on objY[LD] is MAPSIZE_Y_1; otherwise it
            // is MAPSIZE_Y_2.
            if (now[(int)DROP.LD] == (int)BLOCK_COLOR.NONE && now[(int)DROP.RD] == (int)BLOCK_COLOR.NONE)
            {
                limitY = MAPSIZE_Y_1;
            }
            else
            {
                limitY = MAPSIZE_Y_2;
            }

            if (objY[(int)DROP.LD] > limitY)
            {
                flag = false;
            }
            else
            {
                // Each column checks its lowest filled cell. If LD is filled, the test looks at
                // the cell below LD (objY[LD] + 1). Otherwise it looks at LD's own cell, which LU
                // would move into. A column with no filled cell imposes nothing.
                if (now[(int)DROP.LD] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[(int)DROP.LD], objY[(int)DROP.LD] + 1].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }
                else if (now[(int)DROP.LU] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[(int)DROP.LD], objY[(int)DROP.LD]].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }

                if (now[(int)DROP.RD] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[(int)DROP.RD], objY[(int)DROP.RD] + 1].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }
                else if (now[(int)DROP.RU] != (int)BLOCK_COLOR.NONE)
                {
                    if (map[objX[(int)DROP.RD], objY[(int)DROP.RD]].Kind != (byte)cMap.MAP_BLOCK.EMPTY)
                    {
                        flag = false;
                    }
                }
            }
            return flag;
        }


        //ゲッタ・セッタ

        public bool get_waterFlag()
        {
            return flag_water;
        }

        public bool get_starFlag()
        {
            return flag_star;
        }

        public void set_star_flag()
        {
            // The star flag turns on only once the shared gizmo total is strictly greater than
            // Count_starFlag; with a threshold of 1, two busted gizmos are needed.
            if (Score.Bust_gizmo_total > Score.Count_starFlag)
            {
                flag_star = true;
            }
        }

        public bool get_starDropFlag()
        {
            bool ret = false;

            // True only when the water slot and the star flag coincide, which is the same
            // condition that makes setNextDropObject build a star piece.
            if (get_waterFlag() && get_starFlag())
            {
                ret = true;
            }
            return ret;
        }
        
        public void star_reset()
        {
            // Empties the current piece and zeroes the shared gizmo total, so set_star_flag needs
            // a new run of busted gizmos before the star flag can turn on again.
            now[(int)DROP.LU] = (int)BLOCK_COLOR.NONE;
            now[(int)DROP.RU] = (int)BLOCK_COLOR.NONE;
            now[(int)DROP.LD] = (int)BLOCK_COLOR.NONE;
            now[(int)DROP.RD] = (int)BLOCK_COLOR.NONE;

            Score.Bust_gizmo_total = 0;
            flag_star = false;
        }
    }
}
