/*
 * Defines the shared enumerations: screen size, language and texture ids, block colours, piece
 * cell slots, water-flow and roll directions, starting levels and star bonuses per difficulty,
 * default high scores, difficulty indices, combo bonus levels and title states. Several enums give
 * two names the same value, so a cast back from the number cannot tell those names apart.
 */
using System;

enum SCREEN : UInt16
{
    WIDTH = 1280,
    HEIGHT = 720,
    
}

enum LANGUAGE : int
{
    ENGLISH = 0,
    JAPANESE = 1,
    MAX
}

enum KEY : byte
{
    MAXDEV = 5
}

enum TEX : long
{
    /*corpo2*/
    BK_WATER = 1,
    BK_NEXT,

    /*corpo3*/
    GIZMO1,
    GIZMO_BLOW1,
    BLOCK1,
    WATER1,
    WATER_LEFT1,
    WATER_RIGHT1,
    STAR1,
    STAR2,
    RECTANGLE,
    WATER_FLOW1,
    WATER_FLOW2,
    WATER_FLOW3,
    WATER_FLOW4,
    WATER_FLOW5,
    WATER_FLOW6,
    WATER_FLOW7,
    WATER_FLOW8,
    WATER_METER,
    READY,
    GO,
    WIN,
    LOSE,
    BUTTON_A,
    BUTTON_B,
    BUTTON_Y,
    BUTTON_X,
    BUTTON_L,
    BUTTON_R,
    TITLE,
    CONTROL,

    TUTO1,
    TUTO_WATER,
    TUTO_BLOCK,
    TUTO_COMBO,
    TUTO_STAR,
    TUTO_GAMEOVER,

    FINAL,
}

namespace Xbox360Game
{
    //UPDATE処理内でしか使っていないもの
    enum BLOCK_COLOR : byte
    {
        NONE = 0,
        LIGHT_BLUE,
        YELLOW_GREEN,
        YELLOW,
        BLUE,
        GLAY,
        RED,
        PURPLE,
        STAR,
        /// <summary>
        /// IN_WARP and THUNDER share the values of YELLOW_GREEN and RED; cDrop adds 0 or 1 to them,
        /// which gives colours 2 to 3 and 6 to 7.
        /// </summary>
        IN_WARP = 2,
        THUNDER = 6,
    }

    enum DROP : byte
    {
        LU = 0,
        RU,
        LD,
        RD
    }
    //LEVELが切り替わるときだけに処理に使うもの
    enum LEVEL : UInt16
    {
        /// <summary>
        /// cScore.init_difficulty takes its starting level from these. EASY, NORMAL and VS are all
        /// 1, and HELL starts at 999, the cap that LevelUp enforces.
        /// </summary>
        EASY = 1,
        NORMAL = 1,
        HARD = 30,
        HELL = 999,
        VS = 1
    }
    //スターフィールドに行くレベルに達した時しか使っていないもの
    enum STAR_BONUS : Int64
    {
        EASY = 50000,
        NORMAL = 100000,
        HARD = 200000,
        HELL = 300000,
        VS = 100000
    }

    enum WATER_FLOW : byte
    {
        NONE = 0,
        LEFT,
        RIGHT,
        BOTH
    }
    enum ROLL_VECT : byte
    {
        LEFT = 0,
        RIGHT
    }
}

//DEFAULT.txtを読み込むときしか使っていないもの
enum DEFAULT : Int64
{
    HIGHSCORE1 = 1000000,
    HIGHSCORE2 = 500000,
    HIGHSCORE3 = 300000,
    HIGHSCORE4 = 200000,
    HIGHSCORE5 = 100000,
    HIGHSCORE6 = 90000,
    HIGHSCORE7 = 80000,
    HIGHSCORE8 = 70000,
    HIGHSCORE9 = 60000,
    HIGHSCORE10 = 50000,
}

enum DIFFICULTY : UInt16
{
    EASY = 0,
    NORMAL,
    HARD,
    HELL,
    /// <summary>
    /// MAX counts the four difficulties, while MAX_1 is the last valid index into cScore's
    /// per-difficulty tables.
    /// </summary>
    MAX,
    MAX_1 = 3,
}

namespace Xbox360Game
{
    enum COMBO_BONUS : byte
    {
        YEAH = 2,
        AMAZING
    }
}

enum TITLE : byte
{
    /// <summary>
    /// Title states begin at 3, so WAIT ends at 13.
    /// </summary>
    START = 3,
    SCORE,
    TUTO1,
    TUTO2,
    TUTO3,
    TUTO4,
    TUTO5,
    TUTO6,
    SELECT2P,
    WAIT,
}
