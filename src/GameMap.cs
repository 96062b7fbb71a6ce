using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Algorithms;

// Map file (StreamingAssets maps/<scene>.dat), read by GameMap.fromBytes. Little-endian:
//   int32   w       largest grid x; grids run x = 0..w
//   int32   h       largest grid z; grids run z = 0..h
//   float32 x0, z0  world x and z of grid (0, 0)
//   float32 size    world distance between neighbouring grids
//   then (w + 1) * (h + 1) grids, row by row: z = 0..h, and x = 0..w within a row
//   (index = x + z * (w + 1)), each 10 bytes:
//     byte    type       MapGridType: 0 normal, 1 unpassable
//     byte    logicType  MapGridLogicType: 0 none, 1 respawn1, 2 respawn2, 3 random (road point),
//                        4 resource, 5 flag1, 6 flag2, 7 prop
//     float32 y          world height of the grid's point
//     float32 rotY       spawn facing, degrees about the up axis
// Grid (x, z) stands at world (x0 + x * size, y, z0 + z * size).

/// <summary>
/// A map grid's world point and the rotation a tank spawned there takes.
/// </summary>
public struct MapPoint
{
	public Vector3 v3;
	public Quaternion r4;
}

/// <summary>
/// One grid of a GameMap.
/// </summary>
public class MapGrid
{
	public int x;
	public int z;
	public MapGridType type;
	public MapGridLogicType logicType;
	public MapPoint p;
}

/// <summary>
/// The logical map of a scene: a (w + 1) x (h + 1) lattice of grids, and the grid the path finder
/// uses (gbs[x, z], 0 = blocked, 1 = open).
/// </summary>
public class GameMap
{
	public int w;
	public int h;
	public List<MapGrid> grids;
	public byte[,] gbs;

	float mX0;
	float mZ0;
	float mSize;

	public static GameMap fromBytes(byte[] data)
	{
		GameMap m = new GameMap();
		using (BinaryReader r = new BinaryReader(new MemoryStream(data)))
		{
			m.w = r.ReadInt32();
			m.h = r.ReadInt32();
			m.mX0 = r.ReadSingle();
			m.mZ0 = r.ReadSingle();
			m.mSize = r.ReadSingle();
			m.grids = new List<MapGrid>((m.w + 1) * (m.h + 1));
			m.gbs = new byte[m.w + 1, m.h + 1];
			for (int z = 0; z <= m.h; ++z)
			{
				for (int x = 0; x <= m.w; ++x)
				{
					MapGrid g = new MapGrid();
					g.x = x;
					g.z = z;
					g.type = (MapGridType)r.ReadByte();
					g.logicType = (MapGridLogicType)r.ReadByte();
					float y = r.ReadSingle();
					g.p.v3 = new Vector3(m.mX0 + x * m.mSize, y, m.mZ0 + z * m.mSize);
					g.p.r4 = Quaternion.Euler(0, r.ReadSingle(), 0);
					m.grids.Add(g);
					m.gbs[x, z] = (byte)(g.type == MapGridType.unpassable ? 0 : 1);
				}
			}
		}
		return m;
	}

	/// <summary>The grid nearest to pos on the x-z plane, or null when none is passable.</summary>
	public MapGrid toNearestPassableGrid(Vector3 pos)
	{
		int x = Mathf.Clamp(Mathf.RoundToInt((pos.x - mX0) / mSize), 0, w);
		int z = Mathf.Clamp(Mathf.RoundToInt((pos.z - mZ0) / mSize), 0, h);
		MapGrid g = grids[x + z * (w + 1)];
		if (g.type != MapGridType.unpassable)
			return g;
		MapGrid best = null;
		float bestDist = float.MaxValue;
		for (int i = 0; i < grids.Count; ++i)
		{
			g = grids[i];
			if (g.type == MapGridType.unpassable)
				continue;
			float dx = g.p.v3.x - pos.x;
			float dz = g.p.v3.z - pos.z;
			if (dx * dx + dz * dz < bestDist)
			{
				bestDist = dx * dx + dz * dz;
				best = g;
			}
		}
		return best;
	}

	/// <summary>
	/// World points of the grids from the one nearest to from to the one nearest to to (blocked
	/// ends move to their nearest passable grid); empty when no path joins them.
	/// </summary>
	public List<Vector3> findPath(PathFinderFast pather, Vector3 from, Vector3 to)
	{
		List<Vector3> path = new List<Vector3>();
		MapGrid s = toNearestPassableGrid(from);
		MapGrid e = toNearestPassableGrid(to);
		if (s == null || e == null)
			return path;
		List<PathFinderNode> nodes = pather.FindPath(s.x, s.z, e.x, e.z);
		if (nodes == null)
			return path;
		for (int i = 0; i < nodes.Count; ++i)
			path.Add(grids[nodes[i].X + nodes[i].Y * (w + 1)].p.v3);
		return path;
	}
}
