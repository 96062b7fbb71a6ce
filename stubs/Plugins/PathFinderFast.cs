// Stand-in for the outside A* path finder (namespace Algorithms): A* over a byte grid, 0 = blocked.
using System;
using System.Collections.Generic;

namespace Algorithms
{
	public enum HeuristicFormula
	{
		Manhattan = 1,
		MaxDXDY = 2,
	}

	public struct PathFinderNode
	{
		public int X;
		public int Y;
	}

	/// <summary>
	/// Finds paths on grid[x, y]. A cell's byte is the cost of stepping onto it; 0 is a wall.
	/// Moves go to the 8 neighbours; a diagonal step needs both cells beside it open, so paths do
	/// not cut wall corners.
	/// </summary>
	public class PathFinderFast
	{
		static readonly int[] sDX = { 1, 0, -1, 0, 1, -1, -1, 1 };
		static readonly int[] sDY = { 0, 1, 0, -1, 1, 1, -1, -1 };
		const int StepCost = 10;
		const int DiagonalCost = 14;
		const int TurnCost = 5;

		byte[,] mGrid;
		int mW;
		int mH;

		public PathFinderFast(byte[,] grid)
		{
			mGrid = grid;
			mW = grid.GetLength(0);
			mH = grid.GetLength(1);
			Formula = HeuristicFormula.Manhattan;
		}

		/// <summary>Adds a cost to every turn, so paths keep straight where they can.</summary>
		public bool PunishChangeDirection { get; set; }

		public HeuristicFormula Formula { get; set; }

		bool open(int x, int y)
		{
			return x >= 0 && y >= 0 && x < mW && y < mH && mGrid[x, y] != 0;
		}

		int heuristic(int x, int y, int ex, int ey)
		{
			int dx = Math.Abs(x - ex);
			int dy = Math.Abs(y - ey);
			if (Formula == HeuristicFormula.MaxDXDY)
				return StepCost * Math.Max(dx, dy);
			return StepCost * (dx + dy);
		}

		/// <summary>
		/// The cells from start to end, both included; null when either is blocked or no path
		/// joins them.
		/// </summary>
		public List<PathFinderNode> FindPath(int startX, int startY, int endX, int endY)
		{
			if (!open(startX, startY) || !open(endX, endY))
				return null;

			int n = mW * mH;
			int[] cost = new int[n];
			int[] parent = new int[n];
			int[] dir = new int[n];
			bool[] closed = new bool[n];
			for (int i = 0; i < n; ++i)
				cost[i] = int.MaxValue;

			int start = startX + startY * mW;
			int end = endX + endY * mW;
			cost[start] = 0;
			parent[start] = -1;
			dir[start] = -1;
			PriorityQueue<int, int> queue = new PriorityQueue<int, int>();
			queue.Enqueue(start, heuristic(startX, startY, endX, endY));

			while (queue.Count > 0)
			{
				int c = queue.Dequeue();
				if (closed[c])
					continue;
				closed[c] = true;
				if (c == end)
					break;
				int cx = c % mW;
				int cy = c / mW;
				for (int d = 0; d < 8; ++d)
				{
					int nx = cx + sDX[d];
					int ny = cy + sDY[d];
					if (!open(nx, ny))
						continue;
					bool diagonal = d >= 4;
					if (diagonal && (!open(cx + sDX[d], cy) || !open(cx, cy + sDY[d])))
						continue;
					int ni = nx + ny * mW;
					if (closed[ni])
						continue;
					int g = cost[c] + (diagonal ? DiagonalCost : StepCost) * mGrid[nx, ny];
					if (PunishChangeDirection && dir[c] >= 0 && dir[c] != d)
						g += TurnCost;
					if (g >= cost[ni])
						continue;
					cost[ni] = g;
					parent[ni] = c;
					dir[ni] = d;
					queue.Enqueue(ni, g + heuristic(nx, ny, endX, endY));
				}
			}

			if (!closed[end])
				return null;
			List<PathFinderNode> path = new List<PathFinderNode>();
			for (int i = end; i >= 0; i = parent[i])
			{
				PathFinderNode node;
				node.X = i % mW;
				node.Y = i / mW;
				path.Add(node);
			}
			path.Reverse();
			return path;
		}
	}
}
