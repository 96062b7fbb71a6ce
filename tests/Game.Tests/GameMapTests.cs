/*
 * Builds small maps in memory in the binary .dat layout, parses them with GameMap.fromBytes, and
 * checks the parsed grids and the path finding over them. mapBytes writes a header of width,
 * height, origin and grid size, then one record per grid point, row by row. world and height give
 * the exact position each grid point must end up at, so the tests can compare whole vectors.
 * pather builds a PathFinderFast over the map's gbs passability array, which every findPath call
 * needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Algorithms;
using UnityEngine;
using Xunit;

// GameMap's .dat parsing and the path finding the bots use, on tiny maps built here.
public class GameMapTests
{
    /// <summary>
    /// Origin and spacing written into every header and reused by world(), so grid (x, z) lies at
    /// (100 + 2x, height, -5 + 2z); (3, 1) is at (106, 13.5, -3).
    /// </summary>
    const float X0 = 100, Z0 = -5, Size = 2;

    /// <summary>
    /// A different height for every grid point, so a grid read from the wrong record shows a wrong
    /// y: (0, 0) gives 0.5 and (2, 1) gives 12.5.
    /// </summary>
    static float height(int x, int z) { return x + 10 * z + 0.5f; }

    // A (w+1) x (h+1) map in the .dat layout; blocked(x, z) makes a grid unpassable.
    static byte[] mapBytes(int w, int h, Func<int, int, bool> blocked, Func<int, int, (byte logic, float rot)> logic = null)
    {
        MemoryStream s = new MemoryStream();
        BinaryWriter b = new BinaryWriter(s);
        b.Write(w); b.Write(h); b.Write(X0); b.Write(Z0); b.Write(Size);
        // z is the outer loop and x the inner, over w + 1 by h + 1 points. Each record is the
        // blocked flag, the logic byte, the height and the rotation, which is the order the parser
        // must read.
        for (int z = 0; z <= h; ++z)
            for (int x = 0; x <= w; ++x)
            {
                (byte l, float rot) = logic != null ? logic(x, z) : ((byte)0, 0f);
                b.Write((byte)(blocked(x, z) ? 1 : 0)); b.Write(l); b.Write(height(x, z)); b.Write(rot);
            }
        return s.ToArray();
    }

    static Vector3 world(int x, int z) { return new Vector3(X0 + x * Size, height(x, z), Z0 + z * Size); }

    static PathFinderFast pather(GameMap m)
    {
        // As GameMaster.loadMapData sets it up.
        PathFinderFast p = new PathFinderFast(m.gbs);
        p.PunishChangeDirection = true;
        p.Formula = HeuristicFormula.MaxDXDY;
        return p;
    }

    [Fact]
    public void FromBytes_ReadsRowByRow_IndexXPlusZTimesWPlusOne_AndBlocksUnpassableGrids()
    {
        // Builds 3 x 2 grids with only (2, 0) blocked. Row z = 1 carries logic bytes 1, 2 and 3,
        // and (0, 1) is rotated by 90 degrees.
        GameMap m = GameMap.fromBytes(mapBytes(2, 1, (x, z) => x == 2 && z == 0,
            (x, z) => z == 1 ? ((byte)(x + 1), x == 0 ? 90f : 0f) : ((byte)0, 0f)));

        Assert.Equal(6, m.grids.Count);
        for (int z = 0; z <= 1; ++z)
            for (int x = 0; x <= 2; ++x)
            {
                // The index is x + z * 3 because a row holds w + 1 = 3 grids, so (1, 1) is
                // grids[4].
                MapGrid g = m.grids[x + z * 3];
                Assert.Equal((x, z), (g.x, g.z));
                Assert.Equal(world(x, z), g.p.v3);
                bool blocked = x == 2 && z == 0;
                Assert.Equal(blocked ? MapGridType.unpassable : MapGridType.normal, g.type);
                // gbs marks a passable grid as 1 and a blocked one as 0, the reverse of the file's
                // flag.
                Assert.Equal(blocked ? 0 : 1, m.gbs[x, z]);
            }
        // grids[3..5] are (0..2, 1), whose logic bytes 1, 2 and 3 read as respawn1, respawn2 and
        // random.
        Assert.Equal(MapGridLogicType.respawn1, m.grids[3].logicType);
        Assert.Equal(MapGridLogicType.respawn2, m.grids[4].logicType);
        Assert.Equal(MapGridLogicType.random, m.grids[5].logicType);
        Assert.Equal(MapGridLogicType.none, m.grids[0].logicType);
        // Spawn facing: rotY degrees about the up axis.
        Vector3 facing = m.grids[3].p.r4 * Vector3.forward;
        // Forward turned 90 degrees about the up axis comes out as +x.
        Assert.True(Vector3.Distance(Vector3.right, facing) < 1e-4f, facing.ToString());
    }

    [Fact]
    public void FindPath_GoesGridByGridAroundWalls_WithoutCuttingCorners()
    {
        // 5 x 3 grids; x = 2 is a wall but for its gap at z = 2.
        Func<int, int, bool> blocked = (x, z) => x == 2 && z < 2;
        GameMap m = GameMap.fromBytes(mapBytes(4, 2, blocked));

        // Start and goal sit less than half a grid (1 unit) off their grid points, so findPath
        // must snap them to (0, 0) and (4, 0).
        List<Vector3> path = m.findPath(pather(m), world(0, 0) + new Vector3(0.6f, 0, -0.7f), world(4, 0) + new Vector3(-0.4f, 0, 0.3f));

        Assert.Equal(world(0, 0), path[0]);
        Assert.Equal(world(4, 0), path[path.Count - 1]);
        Assert.Contains(world(2, 2), path);
        (int x, int z) prev = (-1, -1);
        foreach (Vector3 p in path)
        {
            (int x, int z) g = ((int)Math.Round((p.x - X0) / Size), (int)Math.Round((p.z - Z0) / Size));
            Assert.Equal(world(g.x, g.z), p);
            Assert.False(blocked(g.x, g.z), "path crosses blocked grid " + g);
            if (prev.x >= 0)
            {
                Assert.True(Math.Abs(g.x - prev.x) <= 1 && Math.Abs(g.z - prev.z) <= 1, "jump " + prev + " -> " + g);
                // A diagonal step is allowed only when both of its orthogonal neighbours are open.
                Assert.False(blocked(g.x, prev.z) || blocked(prev.x, g.z), "corner cut " + prev + " -> " + g);
            }
            prev = g;
        }
    }

    [Fact]
    public void NearestPassableGrid_LeavesBlockedGrids_IsNullWhenNone_AndNoWayIsAnEmptyPath()
    {
        // x = 2 walls the map in two.
        GameMap m = GameMap.fromBytes(mapBytes(4, 2, (x, z) => x == 2));

        // (2, 1) is blocked and the point is nudged 0.3 toward x = 3, so the nearest passable grid
        // is (3, 1).
        MapGrid g = m.toNearestPassableGrid(world(2, 1) + new Vector3(0.3f, 0, 0));
        Assert.Equal((3, 1), (g.x, g.z));
        // A point far off the map on its -x, +z side lands on the corner grid (0, 2).
        g = m.toNearestPassableGrid(new Vector3(-1000, 0, 1000));
        Assert.Equal((0, 2), (g.x, g.z));
        // With no route across the full wall, findPath returns an empty list, not null.
        Assert.Empty(m.findPath(pather(m), world(0, 0), world(4, 0)));

        GameMap walls = GameMap.fromBytes(mapBytes(1, 1, (x, z) => true));
        Assert.Null(walls.toNearestPassableGrid(world(0, 0)));
        Assert.Empty(walls.findPath(pather(walls), world(0, 0), world(1, 1)));
    }
}
