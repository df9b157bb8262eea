using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game
{
	class cWaterThread
	{
		private cMap map;

		public cWaterThread(cMap data)
		{
			map = data;
		}

		public void thd_flow_taki()
		{
#if XBOX
			System.Threading.Thread thread = System.Threading.Thread.CurrentThread;
			thread.SetProcessorAffinity(new int[] { 4 });
#endif

			while (map.Water_flow > 0)
			{
				// Each 25 ms sleep drains one unit, so a flow of 40 empties in about one second.
				map.Water_flow -= 1;
				System.Threading.Thread.Sleep(25);
			}
		}

	}

	class cGizmoThread
	{
		private cMap map;

		public cGizmoThread(cMap data)
		{
			map = data;
		}

		public void thd_blo_gizmo()
		{
#if XBOX
			System.Threading.Thread thread = System.Threading.Thread.CurrentThread;
			thread.SetProcessorAffinity(new int[] { 5 });
#endif

			while (map.FineY < 500)
			{
				// Delta_y grows by 1 each step, so the piece falls faster every tick, e.g. a start
				// of -10 rises for ten steps, then drops.
				map.FineX += map.Delta_x;
				map.FineY += map.Delta_y;
				map.Delta_y += 1;
				System.Threading.Thread.Sleep(18);
			}
			// Runs only after FineY reaches 500, resetting the cell.
			map.init_cMap();
		}
	}
}
