/*
 * Keeps the running score, the level and the counters for one turn, and turns those counters into
 * points. Game code fills Delete_line1/2, Bust_gizmo, Combo and the clear and star flags through
 * IScoreService. AddScore totals them with SumScore, adds the result and starts a 180-step
 * countdown, and drawCountDown calls init_unit_score when that countdown runs out. init_difficulty
 * loads the starting level and star settings for the selected difficulty.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game
{
    /// <summary>
    /// スコア用インターフェース
    /// </summary>
    public interface IScoreService
    {
        long Score
        {
            get;
        }

        long Score_for_draw
        {
            get;
        }

        long Level
        {
            get;
            set;
        }

        byte Bust_gizmo
        {
            get;
            set;
        }

        byte Bust_gizmo_total
        {
            get;
            set;
        }

        byte Delete_line1
        {
            get;
            set;
        }

        byte Delete_line2
        {
            get;
            set;
        }

        byte Combo
        {
            get;
            set;
        }

        bool GizmoAllClear
        {
            get;
            set;
        }

        bool AllClear
        {
            get;
            set;
        }

        bool GetStar
        {
            get;
            set;
        }

        long Unit_star
        {
            get;
        }

        long Unit_all_clear
        {
            get;
        }

        long Unit_gizmo_all_clear
        {
            get;
        }

        long Delta_score
        {
            get;
        }

        double Combo2_times
        {
            get;
        }
        double Combo3_times
        {
            get;
        }
        void LevelUp();

        ushort Difficulty
        {
            get;
            set;
        }

        ushort Count_starFlag
        {
            get;
        }
    }

    public class cScore : IScoreService
    {
        // 各ユニットあたりの加算点：ブロック系
        private const UInt16 UNIT_BLOCK = 1000;
        private const UInt16 SERVICE_BLOCK = 500;

        // 各ユニットあたりの加算点：ガジェット系
        private const UInt16 UNIT_GIZMO = 100;
        private const UInt16 SERVICE_GIZMO = 50;

        // 全消しボーナス
        private const Int64 UNIT_ALL_CLEAR = 50000;
        // 全ガジェットボーナス
        private const Int64 UNIT_GIZMO_ALL_CLEAR = 5000;

        //連消しボーナス
        private const double COMBO2_TIMES = 1.5;
        private const double COMBO3_TIMES = 2.0;

        /// <summary>
        /// Steps left before the turn counters are cleared. AddScore sets it to 180 and
        /// drawCountDown lowers it.
        /// </summary>
        private long drawCount;
        private long score;

        /// <summary>
        /// Displayed score, which Score_for_draw raises toward score. Only init_score moves it back
        /// down.
        /// </summary>
        private long score_for_draw;

        private long level;			            // 全開プレイしたときのレベル

        private long past_level;					// 直前のレベル

        private byte delete_line1 = 0;				// 一つ目に消したブロックの数
        private byte delete_line2 = 0;				// 二つ目に消したブロックの数
        private byte bust_gizmo = 0;				// 今回壊したガジェットの数
        private byte bust_gizmo_total = 0;		    // 今までに壊したガジェットの数
        private byte combo = 0;		                // コンボ

        private bool gizmoAllClear = false;		    // 全ガジェット消去フラグ
        private bool allClear = false;		        // 全消去フラグ

        private bool getStar = false;             // スターブロック獲得済み

        private long delta_score;

        public long[] past_score = new long[10];


        //スター関係
        private long unit_star_bonus = 100000L;	//スターボーナス（starflagonでどんな条件の時も上がる）
        /// <summary>
        /// Threshold that cDrop.set_star_flag compares with the gizmo total; init_difficulty
        /// replaces this default of 1.
        /// </summary>
        private ushort count_starFlag = 1;		//スターフィールドが発生する基礎の数

        //難易度設定に応じて変動するもの
        private ushort difficulty = (ushort)DIFFICULTY.NORMAL;           // 難易度設定 0:EASY 1:NORMAL 2:HARD 3:HELL

        public long Unit_gizmo_all_clear
        {
            get { return UNIT_GIZMO_ALL_CLEAR; }
        }
        public long Unit_all_clear
        {
            get { return UNIT_ALL_CLEAR;}
        }

        public long Unit_star
        {
            get { return unit_star_bonus; }
        }
        public double Combo2_times
        {
            get { return COMBO2_TIMES; }
        }
        public double Combo3_times
        {
            get { return COMBO3_TIMES; }
        }

        public long Score
        {
            get { return score; }
        }

        public long Score_for_draw
        {
            get
            {
                // Reading this property changes it: each get adds 234 until the real score is
                // reached, and it is clamped so it never overshoots. Going from 0 to 1000, the
                // reads return 234, 468, 702, 936 and then 1000.
                if (score > score_for_draw)
                {
                    score_for_draw += 234;
                    if (score < score_for_draw)
                    {
                        score_for_draw = score;
                    }
                }
                return score_for_draw;
            }
        }

        public long Level
        {
            get { return level; }
            set { level = value; }
        }

        public long Past_level
        {
            get { return past_level; }
            set { past_level = value; }
        }

        public byte Delete_line1
        {
            get { return delete_line1; }
            set { delete_line1 = value; }
        }

        public byte Delete_line2
        {
            get { return delete_line2; }
            set { delete_line2 = value; }
        }

        public byte Bust_gizmo
        {
            get { return bust_gizmo; }
            set { bust_gizmo = value; }
        }

        public byte Bust_gizmo_total
        {
            get { return bust_gizmo_total; }
            set { bust_gizmo_total = value; }
        }

        public byte Combo
        {
            get { return combo; }
            set { combo = value; }
        }

        public bool GizmoAllClear
        {
            get { return gizmoAllClear; }
            set { gizmoAllClear = value; }
        }

        public bool AllClear
        {
            get { return allClear; }
            set { allClear = value; }
        }

        public bool GetStar
        {
            get { return getStar; }
            set { getStar = value; }
        }

        public long Delta_score
        {
            get { return delta_score; }
            set { delta_score = value; }
        }

        public ushort Difficulty
        {
            get { return difficulty; }
            set { difficulty = value; }
        }

        public ushort Count_starFlag
        {
            get { return count_starFlag; }
        }

        public cScore()
        {
            init_score();
        }

        public void init_score()
        {
            score = 0;
            score_for_draw = score;
            level = 0;
            past_level = level;
            delta_score = 0;

            Bust_gizmo_total = 0;

            // Difficulty is reset to NORMAL here, so a chosen difficulty must be stored after this
            // call and before init_difficulty.
            difficulty = (ushort)DIFFICULTY.NORMAL;
            init_unit_score();
        }

        /// <summary>
        /// 1ターン毎に呼ばれる
        /// </summary>
        public void init_unit_score()
        {
            delete_line1 = 0;
            delete_line2 = 0;
            bust_gizmo = 0;

            allClear = false;
            gizmoAllClear = false;
            getStar = false;
            combo = 0;
        }

        /// <summary>
        /// 難易度設定に従って変化する数値を書き換える。ユニットスコアリセットの前に処理する。
        /// </summary>
        public void init_difficulty(bool vsmode)
        {
            ushort[] needGzFlag = { (ushort)STAR_COUNT_GIZMO.EASY, (ushort)STAR_COUNT_GIZMO.NORMAL,
                                    (ushort)STAR_COUNT_GIZMO.HARD, (ushort)STAR_COUNT_GIZMO.HELL };
            // These tables are indexed by difficulty, which therefore has to be 0 to 3;
            // DIFFICULTY.MAX (4) would index past the end.
            ushort[] levelTable = { (ushort)LEVEL.EASY, (ushort)LEVEL.NORMAL, (ushort)LEVEL.HARD, (ushort)LEVEL.HELL };
            long[] starTable = { (long)STAR_BONUS.EASY, (long)STAR_BONUS.NORMAL, (long)STAR_BONUS.HARD, (long)STAR_BONUS.HELL };

            // VS mode ignores difficulty and always uses the VS entries.
            if (!vsmode)
            {
                count_starFlag = needGzFlag[difficulty];
                level = levelTable[difficulty];
                unit_star_bonus = starTable[difficulty];
            }
            else
            {
                count_starFlag = (ushort)STAR_COUNT_GIZMO.VS;
                level = (long)LEVEL.VS;
                unit_star_bonus = (long)STAR_BONUS.VS;
            }
        }

        /// <summary>
        /// 消したブロックの数からスコアを計算する
        /// </summary>
        public ushort block_unit_score(byte line)
        {
            ushort ret = 0;

            // Block i adds 1000 + 500 * i, so n blocks give 1000n + 250n(n-1); three blocks give
            // 1000 + 1500 + 2000 = 4500. The ushort total wraps past 65535, which first happens at
            // 15 blocks (67,500).
            for (byte i = 0; i < line; i++)
            {
                ret += (ushort)(UNIT_BLOCK + (i * SERVICE_BLOCK));
            }
            return ret;
        }

        /// <summary>
        /// ガジェットの数からスコアを計算
        /// </summary>
        public ushort gizmo_unit_score(byte gizmo)
        {
            ushort ret = 0;

            // Gizmo i adds 100 + 50 * i, so three gizmos give 100 + 150 + 200 = 450.
            for (byte i = 0; i < gizmo; i++)
            {
                ret += (ushort)(UNIT_GIZMO + (i * SERVICE_GIZMO));
            }
            return ret;
        }

        /// <summary>
        /// 自分たちの加算点計算してアニメーション用の変数をセットする
        /// </summary>
        public void AddScore(bool add)
        {
            // Passing add as false still computes delta_score and restarts the countdown, but
            // leaves score unchanged.
            delta_score = SumScore();
            if(delta_score > 0)
            {
                if (add)
                {
                    score += delta_score;
                }
                // The 99,999,999,999 cap is checked only when delta_score is positive.
                if (score > 99999999999)
                {
                    score = 99999999999;
                }
                drawCount = 180;

            }
        }

        /// <summary>
        /// 得点が増えるアニメーションカウンター。
        /// </summary>
        public void drawCountDown(bool onoff)
        {
            // Passing false forces the count to 1, so this same call reaches 0 and clears the turn
            // counters at once. With true and a count already at 0, nothing happens.
            if (onoff == false)
            {
                drawCount = 1;
            }

            if (drawCount > 0)
            {
                drawCount--;
                if (drawCount == 0)
                {
                    init_unit_score();
                }
            }
        }

        /// <summary>
        /// スコア合計を算出する
        /// </summary>
        public long SumScore()
        {
            long sum = 0;

            // The two deletion lines are priced separately: 3 blocks then 2 blocks give 4500 +
            // 2500 = 7000, not the 10000 that 5 blocks would earn at once.
            sum  = block_unit_score(delete_line1);
            sum += gizmo_unit_score(bust_gizmo);
            sum += block_unit_score(delete_line2);
            // Each clear and star bonus adds a fixed amount, and the star amount comes from
            // init_difficulty.
            if (allClear)
            {
                sum += UNIT_ALL_CLEAR;
            }
            if (gizmoAllClear)
            {
                sum += UNIT_GIZMO_ALL_CLEAR;
            }
            if (getStar){
                sum += unit_star_bonus;
            }
            // Only combo values 2 and 3 scale the sum, by 1.5 and 2.0 with truncation; for
            // example, 4750 at combo 2 becomes 7125. Any other combo value leaves the sum
            // unchanged.
            if (combo == 2)
            {
                sum = (long)(sum * COMBO2_TIMES);
            }
            if (combo == 3)
            {
                sum = (long)(sum * COMBO3_TIMES);
            }

            return sum;
        }
        /// <summary>
        /// レベルをアップさせて、レベルの上限チェックをする
        /// </summary>
        public void LevelUp()
        {
            level++;
            // The level stops at 999.
            if(level > 999)
            {
                level = 999;
            }
        }
    }
}
