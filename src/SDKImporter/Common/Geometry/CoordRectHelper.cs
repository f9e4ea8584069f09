/*
 * Extension methods on CoordRect: a containment test in which a rectangle sharing an edge with
 * self still counts as inside, plus width and height taken as absolute spans so that reversed
 * edges still give non-negative sizes.
 */
using System;
using PCB;

namespace SDKImporter.Common.Geometry
{
	public static class CoordRectHelper
	{
		public static Boolean IsRectOnOrIn(this CoordRect self, CoordRect sourceRect)
		{
			return sourceRect.Left >= self.Left &&
				sourceRect.Bottom >= self.Bottom &&
				sourceRect.Right <= self.Right &&
				sourceRect.Top <= self.Top;
		}

		public static int Width(this CoordRect coordRect)
		{
			return (Math.Abs(coordRect.Right - coordRect.Left));
		}

		public static int Height(this CoordRect coordRect)
		{
			return (Math.Abs(coordRect.Top - coordRect.Bottom));
		}
	}
}
