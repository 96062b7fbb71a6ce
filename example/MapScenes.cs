// The start: the map scenes (one per MapDesc.name), built as their root objects with the inspector values the code reads.
using UnityEngine;
using UnityStandIn;

public static class MapScenes
{
	// The ground of "valley": 48 x 48 units from the origin (where the decals take the terrain to be), flat
	// at height 0, walled in. Its grids, StreamingAssets/maps/valley.dat, are 4 units apart: the outer ring
	// (by the walls) unpassable, team 1 respawns at z 4-12, team 2 at z 36-44, road points at z 24.
	const float Size = 48f;

	public static void Register()
	{
		Engine.RegisterScene("valley", BuildValley);
	}

	public static void BuildValley()
	{
		GameObject gm = new GameObject("GameMaster");
		GameMaster master = gm.AddComponent<GameMaster>();
		GameUI ui = gm.AddComponent<GameUI>();
		ui.btnClick = gm.AddComponent<AudioSource>();
		ui.cdOverSound = gm.AddComponent<AudioSource>();
		ui.reliveSound = gm.AddComponent<AudioSource>();
		ui.headshotSound = gm.AddComponent<AudioSource>();
		ui.awpzoomSound = gm.AddComponent<AudioSource>();
		master.gameUI = ui;

		Transform map = new GameObject("Map").transform;
		GameObject terrain = new GameObject("Terrain");
		terrain.transform.parent = map;
		TerrainData td = new TerrainData();
		td.size = new Vector3(Size, 10f, Size);
		terrain.AddComponent<Terrain>().terrainData = td;
		Box(terrain.transform, "ground", new Vector3(Size / 2, -0.5f, Size / 2), new Vector3(Size, 1f, Size)).tag = "ground";
		Box(map, "wall", new Vector3(-0.5f, 1.5f, Size / 2), new Vector3(1f, 3f, Size));
		Box(map, "wall", new Vector3(Size + 0.5f, 1.5f, Size / 2), new Vector3(1f, 3f, Size));
		Box(map, "wall", new Vector3(Size / 2, 1.5f, -0.5f), new Vector3(Size, 3f, 1f));
		Box(map, "wall", new Vector3(Size / 2, 1.5f, Size + 0.5f), new Vector3(Size, 3f, 1f));

		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(Size / 2, 18f, Size / 2 - 8f);
		cam.transform.LookAt(new Vector3(Size / 2, 0f, Size / 2));
		cam.AddComponent<Camera>();
		cam.AddComponent<SmoothFollow>();
	}

	static GameObject Box(Transform parent, string name, Vector3 center, Vector3 size)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.position = center;
		go.AddComponent<BoxCollider>().size = size;
		return go;
	}
}
