// Unity stand-in: Terrain, TerrainData (a heightfield: size, heightmap resolution, heights) and TerrainCollider (rays and the CharacterController meet its surface).
using System;

namespace UnityEngine
{
	public class TerrainData : Object
	{
		Vector3 mSize = new Vector3(1000f, 600f, 1000f);
		int mResolution = 33;
		float[,] mHeights = new float[33, 33];

		// World size: x and z span the heightmap, y is the height of a heightmap value of 1.
		public Vector3 size { get { return mSize; } set { mSize = value; } }

		// Samples per side; setting it clears the heights.
		public int heightmapResolution
		{
			get { return mResolution; }
			set
			{
				mResolution = Math.Max(2, value);
				mHeights = new float[mResolution, mResolution];
			}
		}

		// Height in world units above the terrain's position at normalized coordinates (0..1 across x and z), bilinear.
		public float GetInterpolatedHeight(float x, float y)
		{
			float fx = Mathf.Max(0f, Mathf.Min(1f, x)) * (mResolution - 1);
			float fy = Mathf.Max(0f, Mathf.Min(1f, y)) * (mResolution - 1);
			int x0 = Math.Min((int)fx, mResolution - 2), y0 = Math.Min((int)fy, mResolution - 2);
			float tx = fx - x0, ty = fy - y0;
			float a = mHeights[y0, x0] + (mHeights[y0, x0 + 1] - mHeights[y0, x0]) * tx;
			float b = mHeights[y0 + 1, x0] + (mHeights[y0 + 1, x0 + 1] - mHeights[y0 + 1, x0]) * tx;
			return (a + (b - a) * ty) * mSize.y;
		}
	}

	public class Terrain : Behaviour
	{
		TerrainData mTerrainData;

		public TerrainData terrainData { get { return mTerrainData; } set { mTerrainData = value; } }
	}

	public class TerrainCollider : Collider
	{
		TerrainData mTerrainData;

		// Its own data, or else that of the Terrain on the same object.
		public TerrainData terrainData { get { return mTerrainData; } set { mTerrainData = value; } }

		internal override Shape GetShape()
		{
			TerrainData td = mTerrainData;
			if (td == null) {
				Terrain t = GetComponent<Terrain>();
				if (t != null) td = t.terrainData;
			}
			if (td == null) return new Shape();
			Shape s = new Shape();
			s.kind = Shape.Heightfield;
			s.td = td;
			s.tpos = transform.position;
			s.min = s.tpos;
			s.max = s.tpos + td.size;
			return s;
		}
	}
}
