/*
 * Declares the per-cell state of a map block: a Kind byte, fine position and deltas, a delete mark
 * and water-flow values. cDrop's collision checks read Kind from cMap cells and compare it with
 * MAP_BLOCK.EMPTY.
 */
namespace Xbox360Game
{
    /// <summary>
    /// ゲームフィールドのブロック用のインターフェース
    /// </summary>
    public interface IMapService
    {
         byte Kind
         {
             get;
             set;
         }
        
        short FineX
        {
            get;
            set;
        }
        short FineY
        {
            get;
            set;
        }

        short Delta_x
        {
            get;
            set;
        }

        short Delta_y
        {
            get;
            set;
        }

        bool Delete
        {
            get;
            set;
        }

        short Water_flow
        {
            get;
            set;
        }

        bool WaterRoot
        {
            get;
            set;
        }
    }
}
