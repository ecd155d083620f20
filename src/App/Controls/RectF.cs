/*
 * Holds line segments as pairs of points: Line on integer grid cells and LineF in float
 * coordinates, with ToGrid scaling the first into the second.
 */
using System.Drawing;

namespace PelreLia.App.Controls
{
	internal struct Line
	{
		internal readonly Point Start;
		internal readonly Point End;

		public Line(Point start, Point end)
		{
			Start = start;
			End = end;
		}

		public Line(int startX, int startY, int endX, int endY)
		{
			Start = new Point(startX, startY);
			End = new Point(endX, endY);
		}

		public LineF ToGrid(SizeF grid)
		{
			// Each coordinate is multiplied by the cell size, so (1, 2)-(3, 2) on a 10 by 20 grid
			// gives (10, 40)-(30, 40).
			return new LineF(Start.X * grid.Width, Start.Y * grid.Height, End.X * grid.Width, End.Y * grid.Height);
		}
	}

	internal struct LineF
	{
		internal readonly PointF Start;
		internal readonly PointF End;

		public LineF(PointF start, PointF end)
		{
			Start = start;
			End = end;
		}

		public LineF(float startX, float startY, float endX, float endY)
		{
			Start = new PointF(startX, startY);
			End = new PointF(endX, endY);
		}
	}
}
