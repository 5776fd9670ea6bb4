using System.Collections.Generic;

/// <summary>
/// A* over a byte grid in 4 directions. A cell is free when its value equals layer (and, if given,
/// the extra map has 0 there). Coordinates are map cells; the grid index adds the offsets. With
/// end_may_be_busy the target cell itself may be taken (walking into a house).
/// </summary>
public class GJPathFinder
{
	private byte[,] map, extra_map;
	private int w, h, off_x, off_y, layer;
	private bool end_may_be_busy;
	private int sx, sy, ex, ey, max_iterations;

	private static readonly int[] DX = { 1, -1, 0, 0 };
	private static readonly int[] DY = { 0, 0, 1, -1 };

	public GJPathFinder(byte[,] map, byte[,] extra_map, int w, int h, int off_x, int off_y, int layer, bool end_may_be_busy)
	{
		this.map = map;
		this.extra_map = extra_map;
		this.w = w;
		this.h = h;
		this.off_x = off_x;
		this.off_y = off_y;
		this.layer = layer;
		this.end_may_be_busy = end_may_be_busy;
	}

	public void StartNewSearch(int sx, int sy, int ex, int ey, int max_iterations)
	{
		this.sx = sx; this.sy = sy; this.ex = ex; this.ey = ey;
		this.max_iterations = max_iterations;
	}

	private bool IsFree(int x, int y)
	{
		int ix = x + off_x, iy = y + off_y;
		if (ix < 0 || iy < 0 || ix >= w || iy >= h) return false;
		if (x == ex && y == ey && end_may_be_busy) return true;
		if (map != null && map[ix, iy] != layer) return false;
		return extra_map == null || extra_map[ix, iy] == 0;
	}

	/// <summary>
	/// The path from the start cell (on top) to the target, or null when the target is not reached
	/// within the iteration limit.
	/// </summary>
	public Stack<GJPathFinderNode> DoSearch()
	{
		var open = new List<GJPathFinderNode>();
		var nodes = new Dictionary<long, GJPathFinderNode>();
		var closed = new HashSet<long>();
		var start = new GJPathFinderNode(sx, sy) { h = Dist(sx, sy) };
		open.Add(start);
		nodes[Key(sx, sy)] = start;
		for (int it = 0; open.Count > 0 && it < max_iterations; it++)
		{
			int best = 0;
			for (int i = 1; i < open.Count; i++)
				if (open[i].f < open[best].f || (open[i].f == open[best].f && open[i].h < open[best].h)) best = i;
			GJPathFinderNode cur = open[best];
			open.RemoveAt(best);
			if (cur.x == ex && cur.y == ey)
			{
				var path = new Stack<GJPathFinderNode>();
				for (GJPathFinderNode n = cur; n != null; n = n.parent) path.Push(n);
				return path;
			}
			closed.Add(Key(cur.x, cur.y));
			for (int d = 0; d < 4; d++)
			{
				int nx = cur.x + DX[d], ny = cur.y + DY[d];
				long k = Key(nx, ny);
				if (closed.Contains(k) || !IsFree(nx, ny)) continue;
				GJPathFinderNode n;
				if (!nodes.TryGetValue(k, out n))
				{
					n = new GJPathFinderNode(nx, ny) { g = cur.g + 1, h = Dist(nx, ny), parent = cur };
					nodes[k] = n;
					open.Add(n);
				}
				else if (cur.g + 1 < n.g)
				{
					n.g = cur.g + 1;
					n.parent = cur;
				}
			}
		}
		return null;
	}

	private int Dist(int x, int y)
	{
		return System.Math.Abs(x - ex) + System.Math.Abs(y - ey);
	}

	private static long Key(int x, int y)
	{
		return ((long)x << 32) ^ (uint)y;
	}
}
