/*
 * Runs one tank match as a scene singleton, in either single-player mode with locally spawned bots
 * or online mode, where most state changes arrive as calls from the server layer. Start loads
 * pooled missiles and effects, decals, the two name/health plane batches and, in single mode, the
 * map grid and bot names. The first Update then either creates the local player and schedules bot
 * spawning, or enters the server scene. Players are kept both in mPlayers (by id) and in
 * mPlayerList (join order); the create methods add to both and destroyPlayer removes from both.
 * Local actions such as onFire or onFireMissile apply results directly in single mode, or send a
 * packet when needNetwork reports that the main player acted online.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[AddComponentMenu("TankLogic/GameMaster")]
public class GameMaster : MonoBehaviour {
	/// <summary>
	/// Static handle set by the first GameMaster to wake. A later instance returns early from
	/// Awake, so it neither replaces this reference nor subscribes to scene loads.
	/// </summary>
	public static GameMaster Instance;
	
	public GameServer gameServer;
	public GameUI gameUI;
	
	[HideInInspector]
	public bool singleGame = true;
	[HideInInspector]
	public int singleGameHardLevel;
	[HideInInspector]
	public int maxBotNumber = 1;
	[HideInInspector]
	public int winMode = 1;
	
	/// <summary>
	/// Each registry below is keyed by id; the matching remove method destroys the stored object
	/// and drops the entry.
	/// </summary>
	private Dictionary<int, SceneObject> mSceneObjects = new Dictionary<int, SceneObject>();
	private Dictionary<int, Transform> mBBoxes = new Dictionary<int, Transform>();
	private Dictionary<int, Transform> mLMines = new Dictionary<int, Transform>();
	private Dictionary<int, Transform> mDroppedGuns = new Dictionary<int, Transform>();
	
	/// <summary>
	/// Prefabs looked up by effect name and filled in Start. They are instantiated for each use,
	/// not pooled.
	/// </summary>
	private Dictionary<string, GameObject> mGrenadeEfxs = new Dictionary<string, GameObject>();
	
	/// <summary>
	/// Full 0..1 UV rectangle passed to every health-bar plane.
	/// </summary>
	private Vector4 mHealthBarUV = new Vector4(0, 0, 1, 1);
	
	/// <summary>
	/// Collider found by onSceneWasLoaded; used to project explosions and scene objects onto the
	/// ground.
	/// </summary>
	private Collider mGround;
	private Transform mMainPlayer;
	
	/// <summary>
	/// Join-ordered list shared with DataMgr.players; chat cycling and respawn distance checks
	/// iterate it.
	/// </summary>
	private List<Player> mPlayerList;
	/// <summary>
	/// Same players keyed by id, shared by reference with BotAI.players, so bots see additions and
	/// removals at once.
	/// </summary>
	private Dictionary<int, Player> mPlayers;
	
	protected bool mGameInited = false;
	protected bool mRanksListShow = false;
	
	/// <summary>
	/// Pools created in Start with 30 missiles, 3 ice shatters, 10 death fires and 20 muzzle
	/// flashes.
	/// </summary>
	private CachePool mMissilePool;
	private CachePool mIceBrokenEfxs;
	private CachePool mDeathFireEfxs;
	private CachePool mShootFireEfxs;
	
	/// <summary>
	/// One NamePlane batch draws every health bar and the other draws every name; each player owns
	/// the entries "hp:id" and "name:id".
	/// </summary>
	private NamePlane mHealthBarPlane;
	
	private NamePlane mNamePlane;
	
	private ArrayList mBoyNameList;    
	private ArrayList mGirlNameList;
    
	private SmoothFollow mSmoothFollow;
   
	private GameMap mMap;
	/// <summary>
	/// Grid at the middle index of the grid list; spawned and respawned single-mode players turn to
	/// face it.
	/// </summary>
	private MapGrid mMapCenter;

	// logical map grids for spawning player
	private List<MapGrid> mRespawns1 = new List<MapGrid>(10);
	/// <summary>
	/// randomRespawnPoint picks mRespawns1 for teamid 8 and this list otherwise; callers pass team
	/// + 7, so team 1 uses list 1.
	/// </summary>
	private List<MapGrid> mRespawns2 = new List<MapGrid>(10);
	// Points for spawning Object and Bonus
	private List<MapGrid> mRoadPoint = new List<MapGrid>(100);
	
	// flag decal
	public Texture2D flag1Texture;
	/// <summary>
	/// Both flag textures are rebuilt by createDynamicObjects when the room is in flag sub-mode.
	/// </summary>
	public Texture2D flag2Texture;
	/// <summary>
	/// One decal batch holding a ground circle under every player, colored by relation to the main
	/// player.
	/// </summary>
	private DecalObject mCharCircle;
	/// <summary>
	/// Decal batch for scorch marks that playBoomEffect adds on ground hits and clearBoomEffect
	/// fades.
	/// </summary>
	private DecalObject mExplosionDecal;
	
	private void Awake() {
		if (Instance != null) {
			return;
		}
		Instance = this;
		//init
		SceneManager.sceneLoaded += onSceneWasLoaded;
	}
	
	/// <summary>
	/// Initialization order matters: the pools, decals and planes must exist before the first
	/// Update creates players, and in single mode the map must be loaded because onInitSingleGame
	/// calls randomRespawnPoint.
	/// </summary>
	private void Start() {
		winMode = 1;
		mMainPlayer = null;
		mGameInited = false;
		mPlayers = new Dictionary<int, Player>(16);
		mPlayerList = new List<Player>(16);
		// Hands the live dictionary to the bot AI rather than a copy of its contents.
		BotAI.players = mPlayers;
		//cache pool
		GameObject tmsl = Resources.Load("props/tank_missile") as GameObject;
		mMissilePool = new CachePool(30, tmsl.transform);
		
		GameObject ice = Resources.Load("misc/icebroken") as GameObject;
		mIceBrokenEfxs = new CachePool(3, ice.transform);
		
		GameObject df = Resources.Load("efx/deathfire") as GameObject;
		mDeathFireEfxs = new CachePool(10, df.transform);
		
		GameObject sf = Resources.Load("efx/shootfire") as GameObject;
		mShootFireEfxs = new CachePool(20, sf.transform);
		
		mGrenadeEfxs["missile_ground"] = Resources.Load("misc/boomefx_ground") as GameObject;
		mGrenadeEfxs["missile_air"] = Resources.Load("misc/boomefx_air") as GameObject;
		mGrenadeEfxs["aura9"] = Resources.Load("efx/aura_9") as GameObject;
		// The main camera must carry a SmoothFollow; camera targeting throughout the class goes
		// through it.
		mSmoothFollow = Camera.main.GetComponent<SmoothFollow>();
		// The scene must contain an object named "Map" with a Terrain among its children for
		// decals to project onto.
		DecalObjectManager.terrain = GameObject.Find("Map").GetComponentInChildren<Terrain>();
		mCharCircle = DecalObjectManager.createDecalObject("CharCircle", 0.2f, 3.75f, 3.75f, 5, 5, 20);
		mCharCircle.render.material = Resources.Load("materials/charcircle", typeof(Material)) as Material;
		mCharCircle.needRefreshVertexs = true;
		mCharCircle.needRefreshAlphas = true;
		mExplosionDecal = DecalObjectManager.createDecalObject("ExplosionDecal", 0.1f, 4f, 4f, 5, 5, 10);
		mExplosionDecal.render.material = Resources.Load("materials/explosiondecal", typeof(Material)) as Material;
		mExplosionDecal.needRefreshAlphas = true;
		// Reads DataMgr.gameServer.myPlyData.room, so room data must already be set when the scene
		// starts.
		createDynamicObjects();
		if (this.singleGame) {
			this.loadMapData();
			this.preLoad();
		}
	}

	/// <summary>
	/// The first frame performs one-time setup; every later frame recomputes visibility and death
	/// handling for all players.
	/// </summary>
	private void Update() {
		if (!mGameInited) {
			if (this.singleGame) {
				gameUI.onGameInited();
				mGameInited = true;
				onInitSingleGame();
			} else {
				// Online the scene is entered with the local player's server id; players then
				// arrive through createMainPlayer and createPlayer calls.
				gameServer.enterScene(gameServer.myPlyData.id);
				gameUI.onGameInited();
				gameUI.onMyItemsChanged();
				mGameInited = true;
			}
		} else {
			for (Dictionary<int, Player>.Enumerator enu = mPlayers.GetEnumerator(); enu.MoveNext(); ) {
				Player ply = enu.Current.Value;
				// A player counts as visible when viewport x and y both lie within 0..1; for
				// example (0.5, 1.2) is above the screen and not visible.
				Vector3 vp = Camera.main.WorldToViewportPoint(ply.ts.position);
				ply.visible = vp.x >= 0 && vp.x <= 1.0 && vp.y >= 0 && vp.y <= 1.0;
				ply.ba.updateDeath();
			}
		}
	}
	
	/// <summary>
	/// Collects garbage, then finds the first child of "Map" whose lowercase name contains
	/// "terrain", and under it the first child tagged or named "ground"; that child's collider
	/// becomes mGround.
	/// </summary>
	private void onSceneWasLoaded(Scene s, LoadSceneMode m) {
		System.GC.Collect();
		Transform ter = null;
		Transform map = GameObject.Find("Map").transform;
		for (int i = 0; i < map.childCount; ++i) {
			Transform t = map.GetChild(i);
			if (t.name.ToLower().Contains("terrain")) {
				ter = t;
				break;
			}
		}
		for (int i = 0; i < ter.childCount; ++i) {
			Transform t = ter.GetChild(i);
			if (t.gameObject.CompareTag("ground") || t.name.ToLower().Equals("ground")) {
				mGround = t.GetComponent<Collider>();
				return;
			}
		}
	}
	
	// android focus change
	private void OnApplicationFocus(bool lose) {
		DataMgr.gameServer.mainThreadLoop.post(new Job(recreateCharNames));
	}

	private void OnEnable() {
		Debug.Log("[GameMaster] OnEnable");
		// Paired with the removal in OnDisable. A rebuilt font atlas moves glyph UVs, so every
		// name plane must be regenerated.
		Font.textureRebuilt += fontTexRebuiltEvent;
	}

	private void OnDisable() {
		Debug.Log("[GameMaster] OnDisable");
		Font.textureRebuilt -= fontTexRebuiltEvent;
	}
	
	/// <summary>
	/// Instantiates the name-plane prefab twice. The health-bar copy keeps only the renderer's
	/// second material and the name copy only its first, which is then given the system font's
	/// atlas texture.
	/// </summary>
	private void createDynamicObjects() {
		Material[] mats = new Material[1];
		GameObject rgo = Resources.Load("misc/nameplane") as GameObject;
		GameObject rgoIns = GameObject.Instantiate(rgo);
		mHealthBarPlane = rgoIns.GetComponent<NamePlane>();
		mHealthBarPlane.name = "dynamicobject-healthbar";
		mHealthBarPlane.transform.parent = this.transform;
		mats[0] = mHealthBarPlane.GetComponent<Renderer>().materials[1];
		mHealthBarPlane.GetComponent<Renderer>().materials = mats;
		mHealthBarPlane.GetComponent<Renderer>().material.color = Color.white;
		rgoIns = GameObject.Instantiate(rgo);
		mNamePlane = rgoIns.GetComponent<NamePlane>();
		mNamePlane.name = "dynamicobject-nameplane";
		mNamePlane.transform.parent = this.transform;
		mNamePlane.font = DataMgr.sysFont;
		mats[0] = mNamePlane.GetComponent<Renderer>().materials[0];
		mNamePlane.GetComponent<Renderer>().materials = mats;
		mNamePlane.GetComponent<Renderer>().material.color = Color.white;
		mNamePlane.GetComponent<Renderer>().material.mainTexture = mNamePlane.font.material.mainTexture;
		
		// flag
		Room room = DataMgr.gameServer.myPlyData.room;
		// Clan matches whose clans have different flags use the clans' own flags; every other case
		// builds two plain single-color flags.
		if (room.subMode == Room.SubMode.flag) {
			flag1Texture = null;
			flag2Texture = null;
			if (room.mode == Room.Mode.clan && room.clan1.flag != room.clan2.flag) {
				flag1Texture = Utility.flagTextureFromInt64(room.clan1.flag);
				flag2Texture = Utility.flagTextureFromInt64(room.clan2.flag);
			} else {
				// Example: if the local player is on team 1 of a team match, flag1 is green and
				// flag2 red; in every other case flag1 is red and flag2 green.
				bool t1red = DataMgr.gameServer.myPlyData.team == 1 && room.isTeamMatch();
				long flag1 = Utility.flagToInt64(1, 1, 1, t1red ? Color.green : Color.red, Color.clear, Color.clear);
				long flag2 = Utility.flagToInt64(1, 1, 1, t1red ? Color.red : Color.green, Color.clear, Color.clear);
				flag1Texture = Utility.flagTextureFromInt64(flag1);
				flag2Texture = Utility.flagTextureFromInt64(flag2);
			}
			flag1Texture.name = "Team1 Flag";
			flag2Texture.name = "Team2 Flag";
		}
	}
	
	public void onGraphicLevelChanged() {
		
	}

	/// <summary>
	/// Builds the local single-player character (id 0, team 1), gives it a random body and a
	/// matching weapon, records the three props as equipped slots, spawns it and starts the bot
	/// spawner.
	/// </summary>
	private void onInitSingleGame() {
		singleGameHardLevel = gameServer.singleGameHardLevel;

		Debug.Log("[onInitSingleGame] name is " + DataMgr.cfg.userName);
		
		Player ply = new Player();
		ply.id = 0;
		ply.teamid = 1;
		// Uses the configured name and falls back to the operating-system user name when that is
		// empty.
		ply.name = string.IsNullOrEmpty(DataMgr.cfg.userName) ? System.Environment.UserName : DataMgr.cfg.userName;
		ply.ctry = "US";
		ply.kills = 0;
		ply.death = 0;
		ply.headshot = 0;
		ply.rank = 1;

		PlayerTmpl t = DataMgr.gameServer.myPlyData.tmpl;
		t.props = new int[10];
		// Integer Random.Range excludes the upper bound, so the body is 1000, 1001 or 1002; the
		// weapon is that value plus 2000, for example 1001 becomes 3001.
		t.props[0] = 1000 + Random.Range(0, 3);
		t.props[1] = 2000;
		t.props[2] = t.props[0] + 2000;
		// When the weapon is known, its damage is added to the template and its speed rate
		// multiplies the template speed.
		Weapon w = DataMgr.weapon(t.props[2]);
		if (w != null) {
			t.damage += w.damage;
			t.speed *= w.speedrate;
		}

		ArrayList slots = DataMgr.gameServer.slots;
		List<int> equipedProps = DataMgr.gameServer.usedProps;
		Slot s = new Slot();
		s.tmpl = t.props[0];
		slots.Add(s);
		equipedProps.Add(s.tmpl);
		s = new Slot();
		s.tmpl = t.props[1];
		equipedProps.Add(s.tmpl);
		slots.Add(s);
		s = new Slot();
		s.tmpl = t.props[2];
		equipedProps.Add(s.tmpl);
		slots.Add(s);

		// With teamid 1 this passes 8, which randomRespawnPoint maps to mRespawns1.
		MapGrid rp = randomRespawnPoint(ply.teamid + 7, this.winMode);
		createMainPlayer(ply, rp.p.v3, rp.p.r4, t);
		ply.ts.LookAt(mMapCenter.p.v3);
		
		// First bot after 0.01 s, then one every 0.4 s until startCreateBOT cancels itself.
		InvokeRepeating("startCreateBOT", .01f, .4f);
		
		DataMgr.gameServer.myPlyData.team = 1;
		DataMgr.gameServer.myPlyData.room.id = 1;
		DataMgr.gameServer.myPlyData.room.status = Room.Status.ready;
		// The single-player match clock starts at 720 seconds.
		DataMgr.gameServer.myPlyData.room.timeleft = 720f;
	}
	
	/// <summary>
	/// Each tick adds one bot until the count limit is passed, then stops repeating, starts the
	/// game UI, points the camera at the main player and moves the room to game status.
	/// </summary>
	private void startCreateBOT() {
		// Trace with maxBotNumber 1: mPlayers holds the main player (1), 1 > 1 fails and a bot is
		// created (2); on the next tick 2 > 1 ends spawning.
		if (mPlayers.Count > this.maxBotNumber) {
			CancelInvoke("startCreateBOT");
			
			gameUI.onGameStarted();
			mSmoothFollow.setFollowTarget(DataMgr.mainPlayer.ts);
			
			DataMgr.pop.hide();
			DataMgr.gameServer.myPlyData.room.status = Room.Status.game;
		} else {
			ArrayList pList = new ArrayList();
			// Bodies 1001, 1005 and 1006 get names from the girl list, all others from the boy
			// list.
			pList.Add(1001);
			pList.Add(1005);
			pList.Add(1006);
			PlayerTmpl t = new PlayerTmpl();
			// Body 1000..1009, skin 2000..2007, weapon = body + 2000, color 10000..10007 and decal
			// 11000..11015.
			t.props[0] = 1000 + Random.Range(0, 10);
			t.props[1] = 2000 + Random.Range(0, 8);
			t.props[2] = t.props[0] + 2000;
			t.props[3] = 10000 + Random.Range(0, 8);
			t.props[4] = 11000 + Random.Range(0, 16);
			t.speed = 4.0f;
			Player ply = new Player();
			// Ids follow the current count, so the main player is 0 and bots get 1, 2 and so on
			// while nobody leaves.
			ply.id = mPlayers.Count;
			// In winMode 1, even ids join team 1 and odd ids team 2; in any other mode every bot
			// is on team 2. Bot 1 is therefore the main player's opponent.
			ply.teamid = ply.id % 2 == 0 && this.winMode == 1 ? 1 : 2;
			ply.name = pList.Contains(t.props[0]) ? randGirlName() : randBoyName();
			ply.ctry = "ZZ";
			ply.kills = 0;
			ply.death = 0;
			ply.headshot = 0;
			ply.rank = 1;
			Weapon w = DataMgr.weapon(t.props[2]);
			if (w != null) {
				t.damage += w.damage;
				t.speed *= w.speedrate;
			}
			MapGrid rp = randomRespawnPoint(ply.teamid + 7, this.winMode);
			createBOT(ply, rp.p.v3, rp.p.r4, t);
			ply.ts.LookAt(mMapCenter.p.v3);
		}
	}

	/// <summary>
	/// Teardown before leaving the scene: unhooks server and scene events, disables all player
	/// controllers, cancels Invoke calls and coroutines, then unloads unused assets and collects
	/// garbage.
	/// </summary>
	private void clear() {
		gameServer.onMyItemsChanged -= onMyItemsChanged;
		gameServer.onSvrMsgRec -= onSvrMsgRec;
		SceneManager.sceneLoaded -= onSceneWasLoaded;
		unload();
		CancelInvoke();
		StopAllCoroutines();
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	/// <summary>
	/// Uniform pick among road points; with an empty list, Random.Range(0, 0) returns 0 and the
	/// indexer throws.
	/// </summary>
	public Vector3 randomRPPosition {
		get {
			return mRoadPoint[Random.Range(0, mRoadPoint.Count)].p.v3;
		}
	}
	
	public Transform mainPlayer() {
		return mMainPlayer;
	}
	
	public Transform cameraPlayer() {
		return mSmoothFollow.getFollowTarget();
	}
	
	/// <summary>
	/// Only a pause does anything: a tilted main player is set upright and its movement is stopped;
	/// resuming changes nothing.
	/// </summary>
	public void networkPaused(bool b) {
		if (b && DataMgr.mainPlayer != null) {
			if (DataMgr.mainPlayer.ts.up != Vector3.up) {
				DataMgr.mainPlayer.ts.rotation = Quaternion.identity;
			}
			DataMgr.mainPlayer.mc.stopMovement();
		}
	}
	
	public void quitRoom() {
		gameServer.exitRoom();
		gameUI.onQuitRoom();
	}
	
	/// <summary>
	/// Online, disconnects first; then tears down, resets the local player data and loads the menu.
	/// The static DataMgr references are cleared so the menu does not keep this match's players.
	/// </summary>
	public void returnMainMenu() {
		if (!this.singleGame) {
			gameServer.disconnect();
		}

		this.clear();
		gameServer.myPlyData.reset();
		SceneManager.LoadScene("MainMenu");
		DataMgr.btnClickedSound = null;
		DataMgr.mainPlayer = null;
		DataMgr.players = null;
		DataMgr.cacheRoomData.clear();
	}
	
	/// <summary>
	/// Both branches tear down and load the menu. Online, it also leaves the room and requests
	/// server info and items before the mode is set.
	/// </summary>
	public void returnRoomList() {
		if (this.singleGame) {
			this.clear();
			gameServer.mode = 0;
			SceneManager.LoadScene("MainMenu");
		} else {
			this.clear();
			gameServer.exitRoom();
			gameServer.requestServerInfo();
			gameServer.mode = GameServer.GAME_MODE_SINGLE;
			gameServer.requestMyItems();
			SceneManager.LoadScene("MainMenu");
		}
		DataMgr.btnClickedSound = null;
		DataMgr.mainPlayer = null;
		DataMgr.players = null;
		DataMgr.cacheRoomData.clear();
	}
	
	/// <summary>
	/// Unlike the two methods above, this one keeps DataMgr.cacheRoomData and sets the server mode
	/// the menu starts in.
	/// </summary>
	public void returnRoomListAndAutoJoin() {
		this.clear();
		if (!this.singleGame) {
			gameServer.exitRoom();
			gameServer.requestMyItems();
			gameServer.requestServerInfo();
			gameServer.mode = GameServer.GAME_MODE_MULTI;
		} else {
			gameServer.mode = GameServer.GAME_MODE_STARTUP;
		}
		SceneManager.LoadScene("MainMenu");
		DataMgr.btnClickedSound = null;
		DataMgr.mainPlayer = null;
		DataMgr.players = null;
	}

	// money relive
	public void reqMoneyRelive() {
	}

	/// <summary>
	/// In a free-for-all, every other player is moved to layer 9 and collisions between layers 9
	/// and 11 are turned on; in team matches that layer pair ignores collisions.
	/// </summary>
	public void gameStarted() {
		if (!DataMgr.gameServer.myPlyData.room.isTeamMatch()) {
			for (Dictionary<int, Player>.Enumerator enu = mPlayers.GetEnumerator(); enu.MoveNext(); ) {
				if (enu.Current.Key != gameServer.myPlyData.id) {
					enu.Current.Value.ts.gameObject.layer = 9;
				}
			}
			Physics.IgnoreLayerCollision(9, 11, false);
		} else {
			Physics.IgnoreLayerCollision(9, 11, true);
		}
		gameUI.onGameStarted();
	}

	/// <summary>
	/// Only valid in single mode. The higher room score wins (team 1 or 2) and a tie reports -1;
	/// for example 5 to 3 gives winner 1. Controllers are then disabled and coroutines stopped.
	/// </summary>
	public void onSingleGameOver() {
		if (!this.singleGame) {
			return;
		}
		Room r = DataMgr.gameServer.myPlyData.room;
		r.status = Room.Status.end;
		int winner = -1;
		if (r.score1 > r.score2) {
			winner = 1;
		} else if (r.score1 < r.score2) {
			winner = 2;
		}
		gameUI.onGameOver(winner, 0, 0, false);
		unload();
		StopAllCoroutines();
	}
	
	/// <summary>
	/// This callback and the next two are the buttons of the game-over popup opened by onGameOver.
	/// </summary>
	private void onReturnRoomList(PopFrame.Button btn) {
		gameUI.onBtnClicked("ScoreFrame_Closed");
		DataMgr.pop.hide();
	}
	
	private void onShowScores(PopFrame.Button btn) {
		// Reads back the GameOverData that onGameOver stored in the popup.
		GameOverData data = DataMgr.pop.data(0) as GameOverData;
		gameUI.onGameOver(data.winner, data.money, data.exp, data.levelup);
		DataMgr.pop.hide();
	}
	
	private void onPlayAgain(PopFrame.Button btn) {
		gameUI.onBtnClicked("ScoreFrame_PlayAgain");
		DataMgr.pop.hide();
	}
	
	/// <summary>
	/// Ignored when there is no main player; otherwise shows the result popup and freezes all
	/// players.
	/// </summary>
	public void onGameOver(int winner, int rewardMoney, int rewardExp, bool levelup) {
		Debug.Log("[onGameOver] winner : " + winner + "; rewardMoney : " + rewardMoney + "; rewardExp : " + rewardExp + "; levelup : " + levelup);
		if (DataMgr.mainPlayer == null)
			return;
		GameOverData data = new GameOverData();
		data.winner = winner;
		data.money = rewardMoney;
		data.exp = rewardExp;
		data.levelup = levelup;
		DataMgr.pop.showGameOver(data, onReturnRoomList, onShowScores, onPlayAgain);
		unload();
		StopAllCoroutines();
	}
	
	/// <summary>
	/// Single mode launches a pooled missile at once; online, only the main player's shot is
	/// reported, and no missile is spawned here.
	/// </summary>
	public void onFireMissile(Player ply, Vector3 start, Vector3 dir) {
		int tsl = ply.fc.currWeapon.tmpl;
		if (singleGame) {
			CacheObject co = mMissilePool.fetch();
			GameObject go = co.obj.gameObject;
			Grenade gre = go.GetComponent<Grenade>();
			// The grenade keeps its pool entry so onGrenadeExplode can return it.
			gre.cacheObj = co;
			gre.thrower = ply;
			gre.tmpl = tsl;
			gre.maxLifeTime = 30.0f;
			gre.layer = ply.ts.gameObject.layer;
			// The grenade object sits two layers above its thrower, while gre.layer keeps the
			// thrower's own layer.
			gre.gameObject.layer = ply.ts.gameObject.layer + 2;
			gre.transform.parent = null;
			gre.transform.position = start;
			gre.transform.forward = dir;
			// Launch speed is 30 units per second along dir; the object is activated after it is
			// positioned and aimed.
			gre.shoot(dir * 30.0f);
			go.SetActive(true);
			gameUI.onUpdatePlayerWeapons();
		} else {
			if (!needNetwork(ply.ts)) {
				return;
			}
			Packet packet = new Packet();
			packet.writeInt32((int)NetCode.CMD_SEND.USER_ONE_SHOOT);
			packet.writeInt32(ply.id);
			// The weapon template is written as a 16-bit value, followed by the turret and cannon
			// forward vectors.
			packet.writeInt16(tsl);
			packet.writeVector3(ply.fc.mainWeaponTransform.forward.x, ply.fc.mainWeaponTransform.forward.y, ply.fc.mainWeaponTransform.forward.z);
			packet.writeVector3(ply.fc.cannonTransform.forward.x, ply.fc.cannonTransform.forward.y, ply.fc.cannonTransform.forward.z);
			DataMgr.gameServer.sendPacket(packet);
		}
	}
	
	public void onThrowAGrenade(Player ply, Transform hand, float offset, int grenadeID) {
		
	}
	
	/// <summary>
	/// Returns the missile to the pool first, in both modes. Single mode then plays the blast and
	/// damages enemies near it; online, only the main player's missile reports the explosion point.
	/// </summary>
	public void onGrenadeExplode(Grenade gre) {
		mMissilePool.free(gre.cacheObj);
		if (singleGame) {
			playBoomEffect(gre.transform.position, gre.tmpl);
			Weapon grenadeInfo = DataMgr.weapon(gre.tmpl);
			foreach (Player ply in mPlayers.Values) {
				GameData gd = ply.gd;
				GameData attackerGD = gre.thrower.gd;
				// Dead players, team-mates and the thrower are skipped. In a free-for-all,
				// checkPlayerTeam returns Enemy for everyone but the thrower.
				if (gd.dead) {
					continue;
				}
				PlayerTeam pt = checkPlayerTeam(gd.ply, attackerGD.ply);
				if (pt == PlayerTeam.Friend || pt == PlayerTeam.Self) {
					continue;
				}
				float range = 3f; //target blast radius 
				// Distance is measured to a point one unit above the tank along its up axis.
				// Example: tank upright at the origin, blast at (0,0,2): difVec = (0,1,-2),
				// squared length 5 ≤ 9, so it is hit.
				Vector3 difVec = ply.ts.position - gre.transform.position + ply.ts.up;
				if (difVec.sqrMagnitude <= range * range) {
					float factor = 2.0f * (range - difVec.magnitude) / range;
					if (pt == PlayerTeam.Self)
						factor *= 0.5f;
					factor = 1;
					gd.onDamaged(gre.thrower.ts, grenadeInfo.damage * factor, HurtType.Grenade, gre.tmpl);
				}
			}
		} else {
			if (!needNetwork(gre.thrower.ts)) {
				return;
			}
			Packet packet = new Packet();
			packet.writeInt32((int)NetCode.CMD_SEND.GAME_BOOM_EXPLODE);
			packet.writeInt32(gre.thrower.id);
			packet.writeInt16(gre.tmpl);
			packet.writeVector3(gre.transform.position.x, gre.transform.position.y, gre.transform.position.z);
			gameServer.sendPacket(packet);
		}
	}
	
	public void onShootState(Transform ts, bool isShoot, bool isStart) {
		
	}

	/// <summary>
	/// Firing reveals a stealthed shooter and plays the shot. For the main player it refreshes the
	/// weapon panel and toggles the sniper view when DataMgr.isUsingAWP is true. Online, only the
	/// main player's shots are handled.
	/// </summary>
	public void onFire(Vector3 p, Player ply) {
		if (this.singleGame) {
			ply.gd.delAura(GameAura.Type.Stealth);
			ply.fc.simulateFireByTargetPosition(p);
			if (ply == DataMgr.mainPlayer) {
				gameUI.onUpdatePlayerWeapons();
				if (DataMgr.isUsingAWP(ply)) {
					gameUI.toggleSniperGlass();
				}
			}
		} else {
			if (!needNetwork(ply.ts)) {
				return;
			}
			ply.gd.delAura(GameAura.Type.Stealth);
			ply.fc.simulateFireByTargetPosition(p);
			if (ply == DataMgr.mainPlayer) {
				gameUI.onUpdatePlayerWeapons();
				if (DataMgr.isUsingAWP(ply)) {
					gameUI.toggleSniperGlass();
				}
			}
		}
	}
	
	/// <summary>
	/// Variant with a raycast hit. Colliders tagged "hitbox" are children of a BotAI tank and count
	/// as headshots with double damage; a tank tagged "Player" takes the template damage. Only
	/// enemies are affected.
	/// </summary>
	public void onFire(Vector3 p, Player ply, RaycastHit hit) {
		if (this.singleGame) {
			ply.gd.delAura(GameAura.Type.Stealth);
			ply.fc.simulateFireByTargetPosition(p);
			if (ply == DataMgr.mainPlayer) {
				gameUI.onUpdatePlayerWeapons();
				if (DataMgr.isUsingAWP(ply)) {
					gameUI.toggleSniperGlass();
				}
			}
			if (hit.transform.CompareTag("hitbox")) {
				Player hp = hit.transform.parent.GetComponent<BotAI>().ply;
				if (checkPlayerTeam(ply, hp) != PlayerTeam.Enemy) {
					return;
				}
				// Already-dead targets take no further damage.
				if (!hp.gd.dead) {
					hp.gd.onDamaged(ply.ts, ply.gd.template.damage * 2, HurtType.Weapon, ply.fc.currWeapon.tmpl, true);
				}
			} else if (hit.transform.CompareTag("Player")) {
				Player hp = hit.transform.GetComponent<BotAI>().ply;
				if (checkPlayerTeam(ply, hp) != PlayerTeam.Enemy) {
					return;
				}
				if (!hp.gd.dead) {
					hp.gd.onDamaged(ply.ts, ply.gd.template.damage, HurtType.Weapon, ply.fc.currWeapon.tmpl);
				}
			}
		} else {
			// Online nothing is applied locally. The packet carries the shooter and target ids,
			// the shooter's pose, the aim point, the target position and whether a hitbox was
			// struck.
			if (!needNetwork(ply.ts)) {
				return;
			}
			ply.fc.simulateFireByTargetPosition(p);
			if (ply == DataMgr.mainPlayer) {
				gameUI.onUpdatePlayerWeapons();
				if (DataMgr.isUsingAWP(ply)) {
					gameUI.toggleSniperGlass();
				}
			}
			if (hit.transform.CompareTag("hitbox")) {
				Player hp = hit.transform.parent.GetComponent<BotAI>().ply;
				Packet packet = new Packet();
				packet.writeInt32((int)NetCode.CMD_SEND.USER_ONE_SHOOT);
				packet.writeInt32(ply.id);
				packet.writeInt32(hp.id);
				packet.writeVector3(ply.ts.position.x, ply.ts.position.y, ply.ts.position.z);
				packet.writeVector4(ply.ts.rotation.x, ply.ts.rotation.y, ply.ts.rotation.z, ply.ts.rotation.w);
				packet.writeVector3(p.x, p.y, p.z);
				packet.writeVector3(hp.ts.position.x, hp.ts.position.y, hp.ts.position.z);
				packet.writeBool(true);
				Instance.gameServer.sendPacket(packet);
			} else if (hit.transform.CompareTag("Player")) {
				Player hp = hit.transform.GetComponent<BotAI>().ply;
				Packet packet = new Packet();
				packet.writeInt32((int)NetCode.CMD_SEND.USER_ONE_SHOOT);
				packet.writeInt32(ply.id);
				packet.writeInt32(hp.id);
				packet.writeVector3(ply.ts.position.x, ply.ts.position.y, ply.ts.position.z);
				packet.writeVector4(ply.ts.rotation.x, ply.ts.rotation.y, ply.ts.rotation.z, ply.ts.rotation.w);
				packet.writeVector3(p.x, p.y, p.z);
				packet.writeVector3(hp.ts.position.x, hp.ts.position.y, hp.ts.position.z);
				packet.writeBool(false);
				Instance.gameServer.sendPacket(packet);
			}
		}
	}
	
	/// <summary>
	/// Both overloads play the hurt animation; the screen hurt effect appears only when the victim
	/// is the main player and the camera is following it.
	/// </summary>
	public void playerHurtEffect(GameData gd, Vector3 p, Vector3 d) {
		gd.ply.anim.setHurt();
		if (gd.ply == DataMgr.mainPlayer && cameraPlayer() == gd.transform) {
			gameUI.showHurtEfx();
		}
	}

	public void playerHurtEffect(GameData gd) {
		gd.ply.anim.setHurt();
		if (gd.ply == DataMgr.mainPlayer && cameraPlayer() == gd.transform) {
			gameUI.showHurtEfx();
		}
	}

	/// <summary>
	/// The status panel tracks the followed player, or the main player while the camera follows
	/// nothing.
	/// </summary>
	public void onPlayerStatsChanged(Player ply) {
		Transform actCam = mSmoothFollow.getFollowTarget();
		if (ply.ts == actCam || (ply == DataMgr.mainPlayer && actCam == null)) {
			gameUI.onUpdateStatus(ply);
		}
	}
	
	/// <summary>
	/// Dead users cannot pick up boxes. Single mode applies the aura and lets the box play its
	/// dying animation; online, only the main player's pickup is sent to the server.
	/// </summary>
	public void onBonusBoxUsed(Transform user, Transform box, GameAura aura) {
		if (this.singleGame) {
			GameData gd = user.GetComponent<GameData>();
			if (gd.dead) {
				return;
			}
			gd.onAura(aura);
			box.GetComponent<BonusBox>().makeDying();
		} else {
			if (user.GetComponent<GameData>().dead) {
				return;
			}
			if (needNetwork(user)) {
				Packet packet = new Packet(12);
				packet.writeInt32((int)NetCode.CMD_SEND.GAME_REMOVE_BBOX);
				packet.writeInt32(user.GetComponent<GameData>().ply.id);
				packet.writeInt32(box.GetComponent<BonusBox>().id);
				gameServer.sendPacket(packet);
			}
		}
	}
	
	public void onLandMineUsed(Transform user, Transform box, int owner, int layer) {
		
	}
	
	/// <summary>
	/// Picks a random grid from the mode's list and returns it if no player other than ply is
	/// within 3.5 units. Otherwise it scans nearby cells for the first passable, unoccupied one,
	/// and returns null if none is found. An empty list throws.
	/// </summary>
	public MapGrid randomRespawnPoint(int teamid, int mode, Player ply = null) {
		List<MapGrid> rps = null;
		if (mode == 2) {
			rps = mRoadPoint;
		} else {
			rps = teamid == 8 ? mRespawns1 : mRespawns2;
		}
		float range = 3.5f;
		MapGrid available = null;
		MapGrid grid = rps[Random.Range(0, rps.Count)];
		bool canRelive = true;
		for (int i = 0; i < mPlayerList.Count; ++i) {
			Player p = mPlayerList[i];
			if ((grid.p.v3 - p.ts.position).sqrMagnitude < range * range && ply != p) {
				canRelive = false;
				break;
			}
		}
		if (canRelive) {
			return grid;
		}
		// CeilToInt(3.5) = 4, so the search covers a 9 × 9 block of cells around the chosen grid,
		// row by row, starting from the lowest z.
		int rangeint = Mathf.CeilToInt(range);
		for (int z = -rangeint; z <= rangeint && available == null; ++z) {
			int c = grid.z + z;
			if (c < 0 || c > mMap.h)
				continue;
			for (int x = -rangeint; x <= rangeint; ++x) {
				int r = grid.x + x;
				if (r < 0 || r > mMap.w)
					continue;
				// Grids are stored with w + 1 per row, so valid columns are 0..w and rows 0..h.
				// Example with w = 99: cell (6, 1) is at index 6 + 1 * 100 = 106.
				MapGrid g = mMap.grids[r + c * (mMap.w + 1)];
				if (g.type == MapGridType.unpassable)
					continue;
				canRelive = true;
				for (int i = 0; i < mPlayerList.Count; ++i) {
					Player p = mPlayerList[i];
					if ((g.p.v3 - p.ts.position).sqrMagnitude < range * range && ply != p) {
						canRelive = false;
						break;
					}
				}
				if (canRelive) {
					available = g;
					break;
				}
			}
		}
		return available;
	}
	
	public void sendChatMessage(ChatTarget ct, string cm) {
		// Ids 0 and -1 are the broadcast targets. Only player ids (above 0) that are missing from
		// mPlayers are reported as lost.
		if (ct.id > 0 && !mPlayers.ContainsKey(ct.id)) {
			gameUI.onChatTarMiss(ct);
			return;
		}
		if (singleGame) {
			// Id 0 means everyone and -1 the allies; both reach receChatMsg as a null target.
			gameUI.receChatMsg(DataMgr.mainPlayer, ct.id <= 0 ? null : mPlayers[ct.id], cm);
		} else {
			gameServer.sendChatMsg(ct.id, cm, true);
		}
	}
	
	/// <summary>
	/// Shows a green line for a reward won by a known player. The localized template receives the
	/// player name, the item name, a star string for the item level and the count; a positive day
	/// value appends a duration.
	/// </summary>
	public void onKillingReward(int plyid, int tmpl, int count, int day) {
		Player pl = null;
		if (!mPlayers.TryGetValue(plyid, out pl)) {
			return;
		}
		PropData pd = DataMgr.prop(tmpl);
		if (pd == null) {
			return;
		}
		string str = string.Format(
			DataMgr.localString("Youget{0}countitem{1}"),
			pl.name,
			pd.localName,
			Utility.numToStars(pd.level),
			count);
		if (day > 0) {
			str = string.Format("{0} [{1}]", str, Utility.timeToString(day));
		}
		gameUI.addMessage(str, Color.green, 0);
	}
	
	/// <summary>
	/// Messages are dropped when chat is hidden or the sender is unknown. A receiver id that
	/// matches no player, such as a broadcast id, is passed on as a null target.
	/// </summary>
	public void onRecChatMsg(int sender, int to, string msg) {
		if (!DataMgr.cfg.showChat) 
			return;
		Player ply = null;
		if (!mPlayers.TryGetValue(sender, out ply)) {
			return;
		}
		Player tot = null;
		if (!mPlayers.TryGetValue(to, out tot)){
			tot = null;
		}
		gameUI.receChatMsg(ply, tot, msg);
	}

	/// <summary>
	/// Steps the chat target through player indices 0..Count-1, then -2 (all players), then -1
	/// (allies), then back to 0. Fewer than two players leaves the target unchanged.
	/// </summary>
	public void nextChatTarget(ref ChatTarget ct) {
		if (mPlayerList.Count < 2) {
			return;
		}
		int index = ct.index + 1 >= mPlayerList.Count ? -2 : ct.index + 1;
		// Free-for-all rooms have no allies, so -1 is skipped straight to index 0.
		if (!DataMgr.gameServer.myPlyData.room.isTeamMatch() && index == -1) {
			index = 0;
		}
		if (index == -2) {
			ct.id = 0;
			ct.index = index;
			ct.name = DataMgr.localString("allplayers");
		} else if (index == -1) {
			ct.id = -1;
			ct.index = index;
			ct.name = DataMgr.localString("allallies");
		} else {
			Player ply = mPlayerList[index];
			ct.id = ply.id;
			ct.index = index;
			ct.name = ply.name;
			// The main player's own slot is skipped by advancing once more. Example: with three
			// players and the main player at index 0, a free-for-all moves from -2 to index 1.
			if (ct.id == DataMgr.mainPlayer.id) {
				nextChatTarget(ref ct);
			}
		}
	}
	
	public void toggleWatchedPlayer(bool next) {
	}
	
	/// <summary>
	/// Rebuilding is posted to the main thread loop rather than done inside the font callback.
	/// </summary>
	private void fontTexRebuiltEvent(Font font) {
		Debug.Log("fontTexRebuiltEvent");
		DataMgr.gameServer.mainThreadLoop.post(new Job(recreateCharNames));
	}
	
	/// <summary>
	/// A dead player's name drops 1.2 units below its anchor. The health bar shares the name's
	/// center, and the ground circle follows the tank.
	/// </summary>
	public void onPlayerMove(Player ply) {
		GameData gd = ply.gd;
		if (gd.namePlane != null) {
			gd.namePlane.center = gd.dead ? gd.charName.position + Vector3.down * 1.2f : gd.charName.position;
		}
		if (gd.hpPlane != null) {
			gd.hpPlane.center = gd.namePlane.center;
		}
		ply.circle.position = ply.ts.position;
	}
	
	/// <summary>
	/// mPlayers is null until Start runs, so early calls do nothing.
	/// </summary>
	public void refreshCharNames() {
		if (mPlayers == null) {
			return;
		}
		for (int i = 0; i < mPlayerList.Count; ++i) {
			refreshCharName(mPlayerList[i]);
		}
	}
	
	/// <summary>
	/// Destroyed or dead players are skipped. Names are shown only for team-mates (the main player
	/// counts as Self and is hidden). Health bars are shown on everyone but the main player, and
	/// the room boss always shows one unless it is the main player.
	/// </summary>
	public void refreshCharName(Player ply) {
		if (!ply.ts || ply.gd.dead) {
			return;
		}
		bool visible = checkPlayerTeam(ply) == PlayerTeam.Friend;
		ply.gd.namePlane.visible = visible;
		ply.gd.hpPlane.visible = ply != DataMgr.mainPlayer;
		if (ply.id == DataMgr.gameServer.myPlyData.room.boss && ply.id != DataMgr.mainPlayer.id) {
			ply.gd.hpPlane.visible = true;
		}
		if (DataMgr.mainPlayer == ply) {
			ply.circle.color = Color.blue;
		} else {
			// Circle colors: blue for the main player, red for enemies and green for anyone else.
			ply.circle.color = checkPlayerTeam(ply) == PlayerTeam.Enemy ? Color.red : Color.green;
		}
	}
	
	/// <summary>
	/// Recreates every player's name plane under the same "name:id" key, carrying over position,
	/// visibility and color so the new glyphs come from the rebuilt font atlas. Health bars are
	/// left alone.
	/// </summary>
	public void recreateCharNames() {
		if (mPlayers == null) {
			return;
		}
		foreach (var pp in mPlayers) {
			GameData gd = pp.Value.gd;
			Vector3 p = gd.charName.position;
			bool v = gd.namePlane.visible;
			Color32 c = gd.namePlane.color32;
			mNamePlane.removePlane(gd.namePlane.name);
			// Requests the name's glyphs so they are in the font atlas before the plane measures
			// them.
			mNamePlane.font.RequestCharactersInTexture(pp.Value.name);
			gd.namePlane = mNamePlane.addStringPlane(
				"name:" + gd.ply.id,
				pp.Value.name,
				p,
				mNamePlane.font);
			gd.namePlane.visible = v;
			gd.namePlane.color32 = c;
			if (!pp.Value.gd.dead) {
				if (DataMgr.mainPlayer == pp.Value) {
					pp.Value.circle.color = Color.blue;
				} else {
					pp.Value.circle.color = (checkPlayerTeam(pp.Value) == PlayerTeam.Enemy) ? Color.red : Color.green;
				}
			}
		}
	}
	
	/// <summary>
	/// Replaces any existing planes, so calling it again for a player is harmless. It depends on
	/// DataMgr.mainPlayer already being set for the visibility and circle choices below.
	/// </summary>
	public void createNameHPPlane(Player ply) {
		GameData gd = ply.gd;
		Vector3 np = gd.charName.position;
		bool visible = checkPlayerTeam(ply) == PlayerTeam.Friend;
		
		if (gd.namePlane != null) {
			mNamePlane.removePlane(gd.namePlane.name);
		}
		if (gd.hpPlane != null) {
			mHealthBarPlane.removePlane(gd.hpPlane.name);
		}
		
		mNamePlane.font.RequestCharactersInTexture(ply.name);
		gd.namePlane = mNamePlane.addStringPlane(
			"name:" + ply.id, 
			ply.name,
			np, 
			mNamePlane.font);
		gd.namePlane.visible = visible;
		// Team-mates' names are white. Other names are red, but start hidden.
		gd.namePlane.color32 = visible ? (Color32)Color.white : (Color32)Color.red;
		
		gd.hpPlane = mHealthBarPlane.addHPPlane(
			"hp:" + gd.ply.id,
			np,
			mHealthBarUV);
		// The bar fill is the health fraction; for example 50 of 100 gives 0.5.
		gd.hpPlane.rate = gd.template.health / gd.template.maxHealth;
		gd.hpPlane.visible = true;
		// Before a main player exists, every bar stays visible and circle colors are left as they
		// are.
		if (DataMgr.mainPlayer != null) {
			gd.hpPlane.visible = !(gd.ply.id == DataMgr.mainPlayer.id);
			ply.circle.color = (checkPlayerTeam(ply) == PlayerTeam.Enemy) ? Color.red : Color.green;
		}
		if (DataMgr.mainPlayer == ply) {
			ply.circle.color = Color.blue;
		}
	}
	
	public void destroyNameHPPlane(Player ply) {
		GameData gd = ply.gd;
		if (gd.namePlane != null) {
			mNamePlane.removePlane(gd.namePlane.name);
		}
		if (gd.hpPlane != null) {
			mHealthBarPlane.removePlane(gd.hpPlane.name);
		}
	}
	
	/// <summary>
	/// Online only. Showing swaps every mesh to the boss shader. Hiding touches only meshes whose
	/// shared material still uses the boss shader and puts the main character shader back.
	/// </summary>
	public void showBossEfx(Player ply, bool show) {
		if (singleGame) {
			return;
		}
		MeshRenderer[] mrs = ply.ts.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mr in mrs) {
			if (show || mr.sharedMaterial.shader == DataMgr.bossShader) {
				mr.material.shader = show ? DataMgr.bossShader : DataMgr.charMainShader;
				mr.material.color = Color.red;
			}
		}
	}
	
	/// <summary>
	/// Also drives the invincibility bar when the player is the local one. Disabled meshes are
	/// skipped in both directions.
	/// </summary>
	public void showCharInvincible(Player ply, bool show) {
		if (ply.ts == mMainPlayer) {
			gameUI.showInvinciBar(show, DataMgr.invincibleTime);
		}
		MeshRenderer[] meshs = ply.ts.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mesh in meshs) {
			if (!mesh.enabled) {
				continue;
			}
			if (show) {
				ShaderEffect sfx = mesh.gameObject.GetComponent<ShaderEffect>();
				// Adds the effect component on first use, so meshes built without one still work.
				if (sfx == null) {
					sfx = mesh.gameObject.AddComponent<ShaderEffect>();
				}
				sfx.enabled = true;
				sfx.startInvincible(DataMgr.invincibleShader, Color.yellow);
			} else {
				// Hiding only resets effects that exist; meshes without one are left untouched.
				ShaderEffect sfx = mesh.GetComponent<ShaderEffect>();
				if (sfx == null) {
					continue;
				}
				sfx.enabled = false;
				sfx.reset();
			}
		}
	}
	
	/// <summary>
	/// A frozen main player loses fire and move control and has any repeat fire cancelled. The ice
	/// mesh is toggled for everyone, and a living player who thaws returns to the stop and aim
	/// poses.
	/// </summary>
	public void showCharFrozen(Player ply, bool show) {
		if (ply == DataMgr.mainPlayer) {
			ply.fc.cancelRepeatShoot();
			ply.fc.enabled = !show;
			ply.mc.enabled = !show;
		}
		ply.icestone.GetComponent<Renderer>().enabled = show;
		ply.anim.setAnimStop(show);
		if (!show && !ply.gd.dead) {
			ply.anim.setStop();
			ply.anim.setAim();
		}
	}
	
	/// <summary>
	/// The previous burn effect is always destroyed first, so repeated shows never stack copies; a
	/// new one is attached at the neck bone.
	/// </summary>
	public void showAuraBurnEfx(Player ply, bool show) {
		if (ply.burnefx != null) {
			Destroy(ply.burnefx.gameObject);
			ply.burnefx = null;
		}
		if (show) {
			ply.burnefx = Instantiate(mGrenadeEfxs["aura9"]).transform;
			ply.burnefx.gameObject.SetActive(true);
			ply.burnefx.GetComponent<Renderer>().enabled = show;
			ply.burnefx.parent = ply.neck;
			ply.burnefx.localPosition = Vector3.zero;
		}
	}
	
	public void changeCharModel(int plyid, PlayerTmpl t) {
		Player ply = null;
		if (!mPlayers.TryGetValue(plyid, out ply)) {
			return;
		}
		changeCharModel(ply, t);
	}
	
	private void changeCharModel(Player ply, PlayerTmpl t) {
		
	}
	
	/// <summary>
	/// Replaces the tank body with the model for the player's mesh id, then rebinds animation, fire
	/// control and game data to it. It textures each mesh by its name and adds a disabled
	/// ShaderEffect to each one.
	/// </summary>
	private void recreateCharModel(Player ply) {
		Transform preview = null;
		Transform pbody = ply.ts.Find("body");
		if (pbody) {
			// Detached before Destroy, because Destroy only takes effect at the end of the frame
			// and Find("body") must not return the old body in the meantime.
			pbody.parent = null;
			Destroy(pbody.gameObject);
		}
		GameObject charpre = Resources.Load("chars/tank_" + ply.meshID) as GameObject;
		Texture2D charBuv = Resources.Load("chars/tankuv_body_" + ply.meshID) as Texture2D;
		Texture2D charTuv = Resources.Load("chars/tankuv_track_" + ply.meshID) as Texture2D;
		Texture2D charPtn = Resources.Load("patterns/pattern_" + ply.skinID) as Texture2D;
		// Template slots used here: props[3] chooses the lacquer color and props[4] the decal
		// texture.
		Texture2D charDecal = Resources.Load("decals/decal_" + ply.gd.template.props[4]) as Texture2D;

		pbody = Instantiate(charpre.transform, Vector3.zero, Quaternion.identity);
		pbody.name = "body";
		pbody.parent = ply.ts;
		pbody.localPosition = charpre.transform.localPosition;
		pbody.localRotation = charpre.transform.localRotation;
		ply.icestone = ply.ts.Find("icestone");
		ply.anim = pbody.gameObject.AddComponent<TankAnimPlayer>();
		ply.anim.ply = ply;
		ply.fc.resetTransform(pbody, preview, "none");
		ply.gd.resetTransform(pbody, preview);
		MeshRenderer[] meshRenders = pbody.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mr in meshRenders) {
			mr.gameObject.layer = ply.ts.gameObject.layer;
			mr.gameObject.AddComponent<ShaderEffect>().enabled = false;
			if (mr.gameObject.name.Contains("track") || mr.gameObject.name.Contains("wheel")) {
				mr.material.shader = DataMgr.charMainShader;
				mr.material.SetColor("_Color", Color.white);
				mr.material.SetTexture("_MainTex", charTuv);
			} else if (mr.gameObject.name.Contains("decal")) {
				mr.material.mainTexture = charDecal;
				mr.material.color = Color.white;
				// The decal mesh is hidden when no decal texture exists for the template.
				mr.enabled = charDecal != null;
			} else {
				mr.material.shader = DataMgr.charMainShader;
				mr.material.SetTexture("_MainTex", charBuv);
				mr.material.SetTexture("_PatternTex", charPtn);
				mr.material.SetColor("_Color", DataMgr.lacquerColor(ply.gd.template.props[3]));
			}
		}
	}
	
	/// <summary>
	/// A decal shows only when props[4] % 1000 &gt; 0: 11000 stays hidden and 11005 can show. Only
	/// meshes whose names contain "decal" under "body" are affected.
	/// </summary>
	public void setPlayerDecalVisible(Player ply, bool visible) {
		int decal = ply.gd.template.props[4];
		visible = visible && decal % 1000 > 0;
		MeshRenderer[] meshRenders = ply.ts.Find("body").GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mr in meshRenders) {
			if (mr.gameObject.name.Contains("decal")) {
				mr.enabled = visible;
			}
		}
	}

	public void initWeaponData(Player ply) {
		ply.fc.setWeapon(ply.wepnID);
	}

	/// <summary>
	/// Closes the popup only when it is the loading frame, leaving other popups open.
	/// </summary>
	private void closeLoadingFrame() {
		if (DataMgr.pop.type == PopFrame.Type.loadframe) {
			DataMgr.pop.hide();
		}
	}
	
	/// <summary>
	/// Creates the local tank. A second call only logs. The tank gets a blue circle, a model, name
	/// planes and a weapon, then is registered in both player containers and published as
	/// DataMgr.mainPlayer. Eight trigger boxes around its body are added for side collision
	/// sensing.
	/// </summary>
	public void createMainPlayer(Player ply, Vector3 p, Quaternion q, PlayerTmpl t) {
		if (mMainPlayer != null) {
			Debug.Log("player " + ply.name + " already created.");
			return;
		}
		GameObject charo = Resources.Load("misc/character2") as GameObject;
		mMainPlayer = Instantiate(charo.transform, p, q);
		mMainPlayer.gameObject.name = ply.name;
		ply.ts = mMainPlayer;
		ply.gd = mMainPlayer.GetComponent<GameData>();
		ply.ba = mMainPlayer.GetComponent<BotAI>();
		ply.mc = mMainPlayer.GetComponent<MoveCtrl>();
		ply.fc = mMainPlayer.GetComponent<FireCtrl>();
		ply.ms = mMainPlayer.GetComponent<MoveSimulator>();
		ply.rb = mMainPlayer.GetComponent<Rigidbody>();
		ply.bc = mMainPlayer.GetComponent<BoxCollider>();
		ply.gd.ply = ply;
		ply.ba.ply = ply;
		ply.mc.ply = ply;
		ply.fc.ply = ply;
		ply.ms.ply = ply;
		ply.gd.template = t;
		ply.mc.enabled = true;
		ply.ba.enabled = true;
		ply.ba.isMainPlayer = true;
		ply.ba.isPlayerCtrled = true;
		ply.ba.isSingleGame = singleGame;
		ply.rb.mass = 1;
		ply.rb.centerOfMass = Vector3.zero;
		ply.meshID = t.props[0];
		ply.skinID = t.props[1];
		ply.wepnID = t.props[2];
		mPlayers.Add(ply.id, ply);
		mPlayerList.Add(ply);
		BotAI.winMode = winMode;
		// Must be set before createNameHPPlane and refreshCharNames, which both read the main
		// player.
		DataMgr.mainPlayer = ply;
		DataMgr.players = mPlayerList;
		ply.circle = mCharCircle.add(ply.ts.position, Color.blue, true);
		recreateCharModel(ply);
		createNameHPPlane(ply);
		refreshCharNames();
		initWeaponData(ply);
		ply.anim.setIdle();
		ply.ts.LookAt(new Vector3(70f, 0f, 50f));
		// Team matches put team 1 on layer 8 and team 2 on layer 9; a free-for-all uses 8. The
		// model sits four layers higher.
		ply.ts.gameObject.layer = DataMgr.gameServer.myPlyData.room.isTeamMatch() ? ply.teamid + 7 : 8;
		ply.ba.objetLayer = ply.ts.gameObject.layer;
		ply.anim.gameObject.layer = ply.ts.gameObject.layer + 4;
		gameUI.onPlayerJoined(ply);
		gameUI.onUpdateStatus(ply);
		gameUI.onUpdatePlayerWeapons();
		gameUI.updateActionPanel();
		if (!singleGame) {
			// Online, the loading popup closes a few frames' worth of time later rather than at
			// once.
			Invoke("closeLoadingFrame", Time.deltaTime * 4);//delay close
		}

		// Eight thin, 2-unit-tall trigger boxes on layer 20, two per side, each half as long as
		// that side of the body box and 0.1 thick. Each carries an index from 0 to 7.
		int cdLayer = 20;
		BoxCollider bc;
		CollisionDetector cd;
		float T = 2f;
		float midH = T * 0.6f;
		{// z+
			GameObject zpLeftGO = new GameObject("z+x+");
			zpLeftGO.layer = cdLayer;
			zpLeftGO.transform.parent = ply.ts;
			zpLeftGO.transform.localPosition = Vector3.zero;
			zpLeftGO.transform.localRotation = Quaternion.identity;
			bc = zpLeftGO.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.size = new Vector3(ply.bc.size.x * 0.5f, T, 0.1f);
			// Example with a body 2 wide and 4 long centered at the origin: this box is 1 × 2 ×
			// 0.1, centered at x = 0.5, y = 1.2, z = 2.05, just outside the front face.
			bc.center = new Vector3(
				ply.bc.center.x + ply.bc.size.x * 0.5f - bc.size.x * 0.5f, 
				midH, 
				ply.bc.center.z + ply.bc.size.z * 0.5f + bc.size.z * 0.5f);
			cd = zpLeftGO.AddComponent<CollisionDetector>();
			cd.ply = ply;
			cd.index = 0;

			GameObject zpRightGO = new GameObject("z+x-");
			zpRightGO.layer = cdLayer;
			zpRightGO.transform.parent = ply.ts;
			zpRightGO.transform.localPosition = Vector3.zero;
			zpRightGO.transform.localRotation = Quaternion.identity;
			bc = zpRightGO.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.size = new Vector3(ply.bc.size.x * 0.5f, T, 0.1f);
			bc.center = new Vector3(
				ply.bc.center.x - ply.bc.size.x * 0.5f + bc.size.x * 0.5f, 
				midH, 
				ply.bc.center.z + ply.bc.size.z * 0.5f + bc.size.z * 0.5f);
			cd = zpRightGO.AddComponent<CollisionDetector>();
			cd.ply = ply;
			cd.index = 1;
		}
		
		{// z-
			GameObject zpLeftGO = new GameObject("z-x+");
			zpLeftGO.layer = cdLayer;
			zpLeftGO.transform.parent = ply.ts;
			zpLeftGO.transform.localPosition = Vector3.zero;
			zpLeftGO.transform.localRotation = Quaternion.identity;
			bc = zpLeftGO.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.size = new Vector3(ply.bc.size.x * 0.5f, T, 0.1f);
			bc.center = new Vector3(
				ply.bc.center.x + ply.bc.size.x * 0.5f - bc.size.x * 0.5f, 
				midH, 
				ply.bc.center.z - ply.bc.size.z * 0.5f - bc.size.z * 0.5f);
			cd = zpLeftGO.AddComponent<CollisionDetector>();
			cd.ply = ply;
			cd.index = 2;

			GameObject zpRightGO = new GameObject("z+x-");
			zpRightGO.layer = cdLayer;
			zpRightGO.transform.parent = ply.ts;
			zpRightGO.transform.localPosition = Vector3.zero;
			zpRightGO.transform.localRotation = Quaternion.identity;
			bc = zpRightGO.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.size = new Vector3(ply.bc.size.x * 0.5f, T, 0.1f);
			bc.center = new Vector3(
				ply.bc.center.x - ply.bc.size.x * 0.5f + bc.size.x * 0.5f, 
				midH, 
				ply.bc.center.z - ply.bc.size.z * 0.5f - bc.size.z * 0.5f);
			cd = zpRightGO.AddComponent<CollisionDetector>();
			cd.ply = ply;
			cd.index = 3;
		}

		{// x+
			GameObject zpLeftGO = new GameObject("x+z+");
			zpLeftGO.layer = cdLayer;
			zpLeftGO.transform.parent = ply.ts;
			zpLeftGO.transform.localPosition = Vector3.zero;
			zpLeftGO.transform.localRotation = Quaternion.identity;
			bc = zpLeftGO.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.size = new Vector3(0.1f, T, ply.bc.size.z * 0.5f);
			bc.center = new Vector3(
				ply.bc.center.x + ply.bc.size.x * 0.5f + bc.size.x * 0.5f, 
				midH, 
				ply.bc.center.z + ply.bc.size.z * 0.5f - bc.size.z * 0.5f);
			cd = zpLeftGO.AddComponent<CollisionDetector>();
			cd.ply = ply;
			cd.index = 4;

			GameObject zpRightGO = new GameObject("x+z-");
			zpRightGO.layer = cdLayer;
			zpRightGO.transform.parent = ply.ts;
			zpRightGO.transform.localPosition = Vector3.zero;
			zpRightGO.transform.localRotation = Quaternion.identity;
			bc = zpRightGO.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.size = new Vector3(0.1f, T, ply.bc.size.z * 0.5f);
			bc.center = new Vector3(
				ply.bc.center.x + ply.bc.size.x * 0.5f + bc.size.x * 0.5f, 
				midH, 
				ply.bc.center.z - ply.bc.size.z * 0.5f + bc.size.z * 0.5f);
			cd = zpRightGO.AddComponent<CollisionDetector>();
			cd.ply = ply;
			cd.index = 5;
		}
		
		{// x-
			GameObject zpLeftGO = new GameObject("x-z+");
			zpLeftGO.layer = cdLayer;
			zpLeftGO.transform.parent = ply.ts;
			zpLeftGO.transform.localPosition = Vector3.zero;
			zpLeftGO.transform.localRotation = Quaternion.identity;
			bc = zpLeftGO.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.size = new Vector3(0.1f, T, ply.bc.size.z * 0.5f);
			bc.center = new Vector3(
				ply.bc.center.x - ply.bc.size.x * 0.5f - bc.size.x * 0.5f, 
				midH, 
				ply.bc.center.z + ply.bc.size.z * 0.5f - bc.size.z * 0.5f);
			cd = zpLeftGO.AddComponent<CollisionDetector>();
			cd.ply = ply;
			cd.index = 6;
			
			GameObject zpRightGO = new GameObject("x-z-");
			zpRightGO.layer = cdLayer;
			zpRightGO.transform.parent = ply.ts;
			zpRightGO.transform.localPosition = Vector3.zero;
			zpRightGO.transform.localRotation = Quaternion.identity;
			bc = zpRightGO.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.size = new Vector3(0.1f, T, ply.bc.size.z * 0.5f);
			bc.center = new Vector3(
				ply.bc.center.x - ply.bc.size.x * 0.5f - bc.size.x * 0.5f, 
				midH, 
				ply.bc.center.z - ply.bc.size.z * 0.5f + bc.size.z * 0.5f);
			cd = zpRightGO.AddComponent<CollisionDetector>();
			cd.ply = ply;
			cd.index = 7;
		}
		
		// In single mode the camera is attached later, when startCreateBOT finishes spawning.
		if (!this.singleGame) {
			mSmoothFollow.setFollowTarget(ply.ts);
		}
	}

	/// <summary>
	/// Creates a remote human tank driven by MoveSimulator with a kinematic rigidbody. Duplicate
	/// ids are ignored. Physical collisions with every player already present are disabled, and a
	/// player arriving with health under 0.5 starts in the death pose.
	/// </summary>
	public void createPlayer(Player ply, Vector3 p, Quaternion q, PlayerTmpl t) {
		if (mPlayers.ContainsKey(ply.id)) {
			Debug.Log("player " + ply.name + " already created.");
			return;
		}
		//create player
		GameObject charo = Resources.Load("misc/character2") as GameObject;
		ply.ts = Instantiate(charo.transform, p, q);
		ply.ts.gameObject.name = ply.name;
		ply.gd = ply.ts.GetComponent<GameData>();
		ply.ba = ply.ts.GetComponent<BotAI>();
		ply.mc = ply.ts.GetComponent<MoveCtrl>();
		ply.fc = ply.ts.GetComponent<FireCtrl>();
		ply.ms = ply.ts.GetComponent<MoveSimulator>();
		ply.rb = ply.ts.GetComponent<Rigidbody>();
		ply.trail = ply.ts.Find("trail");
		ply.trail.gameObject.SetActive(false);
		ply.circle = mCharCircle.add(ply.ts.position, Color.white, true);
		ply.gd.ply = ply;
		ply.ba.ply = ply;
		ply.mc.ply = ply;
		ply.fc.ply = ply;
		ply.ms.ply = ply;
		ply.gd.template = t;
		ply.ms.enabled = true;
		ply.ba.enabled = true;
		ply.ba.isMainPlayer = false;
		ply.ba.isPlayerCtrled = true;
		ply.ba.isSingleGame = singleGame;
		ply.rb.mass = 1;
		ply.rb.centerOfMass = Vector3.zero;
		ply.rb.isKinematic = true;
		ply.meshID = t.props[0];
		ply.skinID = t.props[1];
		ply.wepnID = t.props[2];
		mPlayers.Add(ply.id, ply);
		mPlayerList.Add(ply);
		recreateCharModel(ply);
		initWeaponData(ply);
		createNameHPPlane(ply);
		showCharInvincible(ply, false);
		// Applies the boss look on arrival when the room already names this player as boss.
		showBossEfx(ply, ply.id == DataMgr.gameServer.myPlyData.room.boss);
		// Team matches use team + 7 as with the main player; a free-for-all uses layer 9 instead
		// of 8.
		ply.ts.gameObject.layer = DataMgr.gameServer.myPlyData.room.isTeamMatch() ? ply.teamid + 7 : 9;
		ply.ba.objetLayer = ply.ts.gameObject.layer;
		ply.anim.gameObject.layer = ply.ts.gameObject.layer + 4;
		
		for (int i = 0; i < mPlayerList.Count; ++i) {
			if (mPlayerList[i] == ply) {
				continue;
			}
			Physics.IgnoreCollision(
				mPlayerList[i].ts.GetComponent<Collider>(),
				ply.ts.GetComponent<Collider>());
		}
		
		gameUI.onPlayerJoined(ply);
		if (t.health < 0.5f) {
			ply.anim.setDeath();
		} else {
			ply.anim.setIdle();
		}
	}
	
	public void createTester(int id, int teamid, string name, Vector3 p, Quaternion q, PlayerTmpl t, int ti, int k, int d, string ct, int rank) {
		if (mPlayers.ContainsKey(id)) {
			return;
		}
	}

	/// <summary>
	/// Same construction as createPlayer, but under AI control at AI level 2, with a non-kinematic
	/// rigidbody, no collision ignoring and a red circle until the name planes recolor it.
	/// </summary>
	public void createBOT(Player ply, Vector3 p, Quaternion q, PlayerTmpl t) {
		if (mPlayers.ContainsKey(ply.id)) {
			Debug.Log("tester " + ply.id + " already created.");
			return;
		}
		//create player
		GameObject charo = Resources.Load("misc/character2") as GameObject;
		ply.ts = Instantiate(charo.transform, p, q);
		ply.ts.gameObject.name = ply.name;
		ply.gd = ply.ts.GetComponent<GameData>();
		ply.ba = ply.ts.GetComponent<BotAI>();
		ply.mc = ply.ts.GetComponent<MoveCtrl>();
		ply.fc = ply.ts.GetComponent<FireCtrl>();
		ply.ms = ply.ts.GetComponent<MoveSimulator>();
		ply.rb = ply.ts.GetComponent<Rigidbody>();
		ply.trail = ply.ts.Find("trail");
		ply.trail.gameObject.SetActive(false);
		ply.circle = mCharCircle.add(ply.ts.position, Color.red, true);
		ply.gd.ply = ply;
		ply.ba.ply = ply;
		ply.mc.ply = ply;
		ply.fc.ply = ply;
		ply.ms.ply = ply;
		ply.gd.template = t;
		ply.ms.enabled = true;
		ply.ba.enabled = true;
		ply.ba.isMainPlayer = false;
		ply.ba.isPlayerCtrled = false;
		ply.ba.isSingleGame = this.singleGame;
		ply.ba.aiLevel = 2;
		ply.rb.mass = 1;
		ply.rb.centerOfMass = Vector3.zero;
		ply.meshID = t.props[0];
		ply.skinID = t.props[1];
		ply.wepnID = t.props[2];
		mPlayers.Add(ply.id, ply);
		mPlayerList.Add(ply);
		recreateCharModel(ply);
		initWeaponData(ply);
		createNameHPPlane(ply);
		showCharInvincible(ply, false);
		ply.ts.gameObject.layer = DataMgr.gameServer.myPlyData.room.isTeamMatch() ? ply.teamid + 7 : 9;
		ply.ba.objetLayer = ply.ts.gameObject.layer;
		ply.anim.gameObject.layer = ply.ts.gameObject.layer + 4;
		gameUI.onPlayerJoined(ply);
		if (t.health < 0.5f) {
			ply.anim.setDeath();
		} else {
			ply.anim.setIdle();
		}
	}
	
	/// <summary>
	/// Before destroying the tank, clears the main player's collision counts for its collider,
	/// removes its planes, circle and UI entry, and takes it out of both containers.
	/// </summary>
	public void destroyPlayer(int id) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
            onColliderRemoved(DataMgr.mainPlayer, ply.ts.GetComponent<Collider>());
			destroyNameHPPlane(ply);
			ply.fc.onPlayerDestroy();
			ply.gd.onPlayerDestroy();
			gameUI.onPlayerExited(ply);
			mCharCircle.remove(ply.circle);
			mPlayerList.Remove(ply);
			mPlayers.Remove(id);
			Destroy(ply.ts.gameObject);
		}
	}
	
	/// <summary>
	/// This method and the next three forward server updates to the matching component; unknown ids
	/// are ignored.
	/// </summary>
	public void updatePlayerMovement(int id, Vector3 fp, Quaternion fr, float mspd, Vector3 turretDir, Vector3 cannonDir) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			ply.ms.updateMovement(fp, fr, mspd, turretDir, cannonDir);
		}
	}
	
	public void stopPlayer(int id, Vector3 p, Quaternion r) {
		
	}
	
	public void jump(int id, Vector3 p, Quaternion r, float dropSpd, bool startOrEnd) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			ply.ms.jump(p, r, dropSpd, startOrEnd);
		}
	}
	
	public void rotateAim(int id, Quaternion r) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			ply.fc.setAimRotation(r);
		}
	}
	
	/// <summary>
	/// Server-driven shot: aims turret and cannon instantly, plays the muzzle flash and launches a
	/// pooled missile from the fire point at 30 units per second.
	/// </summary>
	public void fireMissile(int id, int tmpl, Vector3 turretDir, Vector3 cannonDir) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			ply.fc.setAimDirection(turretDir, true);
			ply.fc.setCannonDirection(cannonDir, true);
			playShootFireEffect(ply);
			CacheObject co = mMissilePool.fetch();
			Grenade gre = co.obj.gameObject.GetComponent<Grenade>();
			gre.cacheObj = co;
			gre.thrower = ply;
			gre.tmpl = tmpl;
			gre.maxLifeTime = 30.0f;
			gre.layer = ply.ts.gameObject.layer;
			gre.gameObject.layer = ply.ts.gameObject.layer + 2;
			gre.transform.parent = null;
			gre.transform.position = ply.fc.firePoint.position;
			gre.transform.forward = ply.fc.firePoint.forward;
			gre.shoot(gre.transform.forward * 30.0f);
			gre.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Echoes for the local tank are ignored, since it already animates its own shooting.
	/// </summary>
	public void shootState(int id, bool isShoot, bool isStart) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			if (ply.ts == mMainPlayer)
				return;
			if (isShoot) {
				ply.fc.simulateRepeatShoot(isStart);
			} else {
				ply.fc.throwAnimationPlay(isStart);
			}
		}
	}
	
	/// <summary>
	/// For the main player, slots 8 and 9 start cooldowns on action buttons 2 and 3. Template 12001
	/// fires a missile using the player's weapon template props[2].
	/// </summary>
	public void useProp(int id, int index, int tmpl, float time) {
		Player ply;
		if (!mPlayers.TryGetValue(id, out ply)) {
			return;
		}
		if (ply == DataMgr.mainPlayer) {
			if (index == 8) {
				gameUI.cdActionBtn2(time);
			} else if (index == 9) {
				gameUI.cdActionBtn3(time);
			}
		}
		if (tmpl == 12001) {
			playShootFireEffect(ply);
			tmpl = ply.gd.template.props[2];
			CacheObject co = mMissilePool.fetch();
			Grenade gre = co.obj.gameObject.GetComponent<Grenade>();
			gre.cacheObj = co;
			gre.thrower = ply;
			gre.tmpl = tmpl;
			gre.maxLifeTime = 30.0f;
			gre.layer = ply.ts.gameObject.layer;
			gre.gameObject.layer = ply.ts.gameObject.layer + 2;
			gre.transform.parent = null;
			gre.transform.position = ply.fc.firePoint.position;
			gre.transform.forward = ply.fc.firePoint.forward;
			gre.shoot(gre.transform.forward * 30.0f);
			gre.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Skips the reset when the player has gone or died in the meantime.
	/// </summary>
	private IEnumerator hideCharInvincible(Player ply, float timeSeconds) {
		yield return new WaitForSeconds(timeSeconds);
		if (ply == null || ply.ts == null || ply.gd.dead) {
			yield break;
		}
		showCharInvincible(ply, false);
	}

	/// <summary>
	/// Flashes the invincibility effect for 0.2 s, then launches a missile from one unit above the
	/// tank toward pos at 25 units per second.
	/// </summary>
	public void shoot(int id, int tmpl, Vector3 pos) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			showCharInvincible(ply, true);
			StartCoroutine(hideCharInvincible(ply, 0.2f));
			Vector3 dir = (pos - ply.ts.position).normalized;
			CacheObject co = mMissilePool.fetch();
			Grenade gre = co.obj.gameObject.GetComponent<Grenade>();
			gre.cacheObj = co;
			gre.thrower = ply;
			gre.tmpl = tmpl;
			gre.maxLifeTime = 30.0f;
			gre.layer = ply.ts.gameObject.layer;
			gre.gameObject.layer = ply.ts.gameObject.layer + 2;
			gre.transform.parent = null;
			gre.transform.position = ply.ts.position + Vector3.up * 1.0f;
			gre.transform.forward = dir;
			gre.shoot(gre.transform.forward * 25.0f);
			gre.gameObject.SetActive(true);
		}
	}
	
	public void updatePlayerData(int id, PlayerTmpl t, int kills, int death, int headshot) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			ply.kills = kills;
			ply.death = death;
			ply.headshot = headshot;
			ply.gd.onDataChanged(t);
		}
	}
	
	public void updatePlayerHealth(int id, float health) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			ply.gd.onHealthChanged(health);
		}
	}
	
	/// <summary>
	/// An unknown id reaches the UI as a null player.
	/// </summary>
	public void onFlagStatusChanged(int id, int status, int group) {
		if (DataMgr.mainPlayer == null) {
			return;
		}
		Player ply = null;
		mPlayers.TryGetValue(id, out ply);
		gameUI.onFlagStatusChanged(ply, status, group);
	}

	/// <summary>
	/// Points below 1 are ignored. Team matches add the points to the scorer's team. A free-for-all
	/// shows the main player's points as score1 and the best total seen so far as score2; for
	/// example, if a bot goes from 3 to 5 with score2 at 4, score2 becomes 5.
	/// </summary>
	public void onPlayerGetPoint(int id, int point) {
		if (point < 1) {
			return;
		}
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			ply.point += point;
            Room r = DataMgr.gameServer.myPlyData.room;
            if (r.isTeamMatch()) {
                if (ply.teamid == 1)
                    r.score1 += point;
                else
                    r.score2 += point;
            } else {
                r.score1 = DataMgr.mainPlayer.point;
                r.score2 = ply.point > r.score2 ? ply.point : r.score2;
            }
			gameUI.updateScoreFrame(ply);
			if (r.subMode == Room.SubMode.flag) {
				gameUI.onFlagStatusChanged(ply, 3, 0);
			}
		}
	}

	/// <summary>
	/// Card 6003 makes the move control perform inverseJump; card 6005 throws grenade 5006.
	/// </summary>
	public void onPlayerUseCard(int id, int tmpl) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			Debug.Log(string.Format("{0} used card {1}", ply.name, tmpl));
			if (tmpl == 6003) {
				ply.mc.inverseJump();
			} else if (tmpl == 6005) {
				ply.fc.onThrowGrenade(5006);
			}
		}
	}

	public void onShowKillInfo(int killer, int number, int rewardMoney) {
		Player ply;
		if (!mPlayers.TryGetValue(killer, out ply)) {
			return;
		}
		gameUI.onShowKillInfo(ply, number, rewardMoney);
	}

    /// <summary>
    /// ply.colliders maps each touched collider to per-slot flags. Every set flag is cleared and
    /// its slot count decremented, so a removed collider no longer counts as touching.
    /// </summary>
    public void onColliderRemoved(Player ply, Collider col) {
        int[] ints;
        if (!ply.colliders.TryGetValue(col, out ints)) {
            return;
        }
        for (int i = 0; i < ints.Length; ++i) {
            if (ints[i] == 1) {
                ints[i] = 0;
                --ply.collisions[i];
            }
        }
    }

	/// <summary>
	/// The victim must be known; the killer may have left. Online kill-feed entries are added here.
	/// Frozen victims shatter their ice, and freeze, flag and invincibility are cleared before the
	/// shared death handling.
	/// </summary>
	public void onPlayerDead(int killer, int death, HurtType ht, int weaponID, bool headshot, int serialkill) {
		Player ply_k;
		bool ply_k_contains = mPlayers.TryGetValue(killer, out ply_k);
		Player ply_d;
		if (!mPlayers.TryGetValue(death, out ply_d)) {
			return;
		}
		if (ply_k_contains) {
			gameUI.addKillInfo(ply_k, ply_d, ht, weaponID, headshot, serialkill);
		}
		if (ply_d.icestone.GetComponent<Renderer>().enabled) {
			playIceBrokenEfx(ply_d);
		}
		showCharFrozen(ply_d, false);
		showCharFlag(ply_d, false);
        showCharInvincible(ply_d, false);
		onPlayerDead(ply_k_contains ? ply_k.ts : null, ply_d.ts, ht, weaponID, headshot, serialkill);
	}

	/// <summary>
	/// In single mode both transforms must belong to registered players: the killer gains a kill
	/// and a point, and the room score of the killer's team rises by one.
	/// </summary>
	public void onPlayerDead(Transform att, Transform ts, HurtType ht, int weaponID, bool headshot, int serialkill) {
		if (this.singleGame) {
			int first = att.GetComponent<GameData>().ply.id;
			int second = ts.GetComponent<GameData>().ply.id;
			mPlayers[first].kills += 1;
			mPlayers[first].point += 1;
			if (mPlayers[first].teamid == 1) {
				DataMgr.gameServer.myPlyData.room.score1 += 1;
			} else {
				DataMgr.gameServer.myPlyData.room.score2 += 1;
			}
			gameUI.addKillInfo(mPlayers[first], mPlayers[second], ht, weaponID, headshot, serialkill);
		}
		// Online the killer may have left already; then att is null and the death has no killer.
		GameData ad = att != null ? att.GetComponent<GameData>() : null;
		BotAI tb = ts.GetComponent<BotAI>();
		tb.onDead(ad != null ? ad.ply : null);
		GameData td = ts.GetComponent<GameData>();
		// The dead tank's name and health bar drop 1.2 units, as in onPlayerMove.
		td.namePlane.center = td.charName.position + Vector3.down * 1.2f;
		td.hpPlane.center = td.namePlane.center;
        onColliderRemoved(DataMgr.mainPlayer, ts.GetComponent<Collider>());
		playDeathEffect(td.ply, att != null ? (ts.position - att.position).normalized : Vector3.zero);
		// Headshots choose the first death animation and all other deaths the second.
		if (headshot) {
			td.ply.anim.setDeath1();
		} else {
			td.ply.anim.setDeath2();
		}
		// When the main player dies, its side collision counts are zeroed so that stale contacts
		// do not survive respawn.
		if (ts == DataMgr.mainPlayer.ts) {
			gameUI.onUpdateStatus(DataMgr.mainPlayer);
			gameUI.onMainPlayerDieOrRelive(false);
            for (int i = 0; i < td.ply.collisions.Length; ++i)
                td.ply.collisions[i] = 0;
		}
	}

	/// <summary>
	/// Ignored without a killer. Otherwise the camera stops following the ghost, and garbage is
	/// collected if the ghost is the local player.
	/// </summary>
	public void onPlayerGhost(Player ply, Player killer) {
		if (killer == null) {
			return;
		}
		if (cameraPlayer() == ply.ts) {
			mSmoothFollow.setFollowTarget(null);
		}
		if (ply.ts == mainPlayer()) {
			System.GC.Collect();
		}
	}

	/// <summary>
	/// Single-mode respawn: a free spawn point facing the map center, full 100 health, visible
	/// decal and circle, effects reset. It ends with a 4-second invincible aura cast by this
	/// object.
	/// </summary>
	public void onPlayerRespawn(Player ply) {
		if (singleGame) {
			MapGrid respawnGrid = randomRespawnPoint(ply.teamid + 7, winMode, ply);
			ply.ts.position = respawnGrid.p.v3;
			ply.ts.rotation = respawnGrid.p.r4;
			ply.ts.LookAt(mMapCenter.p.v3);
			ply.ba.onRespawn();
			ply.gd.template.maxHealth = 100f;
			ply.gd.template.health = ply.gd.template.maxHealth;
			ply.gd.namePlane.center = ply.gd.charName.position;
			ply.gd.hpPlane.center = ply.gd.namePlane.center;
			setPlayerDecalVisible(ply, true);
			Renderer[] rs = ply.ts.GetComponentsInChildren<Renderer>();
			for (int i = 0, imax = rs.Length; i < imax; ++i) {
				ShaderEffect sfx = rs[i].GetComponent<ShaderEffect>();
				if (sfx) {
					sfx.reset();
					sfx.enabled = false;
				}
			}
			ply.circle.fadeOut = false;
			ply.circle.position = ply.ts.position;
			if (DataMgr.mainPlayer == ply) {
				refreshCharNames();
				mSmoothFollow.setFollowTarget(mMainPlayer);
				gameUI.onUpdateStatus(DataMgr.mainPlayer);
				gameUI.onUpdatePlayerWeapons();
				gameUI.onMainPlayerDieOrRelive(true);
			} else {
				refreshCharName(ply);
			}
			ply.anim.setIdle();
			{
				GameAura aura = new GameAura();
				aura.type = GameAura.Type.Invincible;
				aura.caster = transform;
				aura.remain = 4f;
				ply.gd.onAura(aura);
			}
		}
	}

	/// <summary>
	/// Online respawn uses the server's position and template and turns the tank toward the same
	/// fixed point used by createMainPlayer.
	/// </summary>
	public void onPlayerRespawn(int id, PlayerTmpl t, Vector3 pos, Quaternion rot) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			ply.ts.position = pos;
			ply.ts.rotation = rot;
			ply.ts.LookAt(new Vector3(70f, 0f, 50f));
			ply.gd.onDataChanged(t);
			ply.ba.onRespawn();
			ply.circle.fadeOut = false;
			ply.circle.position = pos;
			setPlayerDecalVisible(ply, true);
			Renderer[] rs = ply.ts.GetComponentsInChildren<Renderer>();
			for (int i = 0, imax = rs.Length; i < imax; ++i) {
				ShaderEffect sfx = rs[i].GetComponent<ShaderEffect>();
				if (sfx) {
					sfx.reset();
					sfx.enabled = false;
				}
			}
			if (ply.ts == mMainPlayer) {
				refreshCharNames();
				mSmoothFollow.setFollowTarget(mMainPlayer);
				gameUI.onUpdateStatus(DataMgr.mainPlayer);
				gameUI.onUpdatePlayerWeapons();
				gameUI.onMainPlayerDieOrRelive(true);
			} else {
				refreshCharName(ply);
			}
			ply.anim.setIdle();
		}
	}

	public void onPlayerBuyRelive(int id) {
		
	}
	
	public void createBonusBox(int id, int tmpl, int aura, Vector3 pos, float life) {
	}
	
	public void createLandMine(int id, int tmpl, int owner, Vector3 pos, int layer) {
		
	}
	
	public void createDroppedGun(int id, int tmpl, int numbullet, Vector3 pos, float life) {

	}

	/// <summary>
	/// Duplicate ids are ignored. The prop mesh is dropped onto mGround. In flag sub-mode, template
	/// 8 becomes a translucent flag (flag2 for group 2 in team matches), and template 9 is tinted
	/// with its owner's energy color.
	/// </summary>
	public void createSceneObject(int id, int tmpl, int owner, Vector3 pos, float range, float life, int group) {
		Debug.Log(string.Format("[createSceneObject] start create scene object id[{0}] tmpl[{1}] owner[{2}] ", id, tmpl, owner));
		
		if (mSceneObjects.ContainsKey(id)) {
			Debug.Log("[createSceneObject] has been created : " + id);
			return;
		}

		Vector3 pOnG;
		Utility.onGround(mGround, pos, out pOnG, 0.0f);

		PropData data = DataMgr.prop(tmpl);
		Transform soi = Instantiate(data.mesh.transform, Vector3.zero, Quaternion.identity);
		soi.name = "sceneObject : " + id;
		soi.position = pOnG;
		soi.rotation = data.mesh.transform.rotation;
		Room room = DataMgr.gameServer.myPlyData.room;
		if (tmpl == 8 && room.subMode == Room.SubMode.flag) {
			Material material = soi.GetComponentInChildren<MeshRenderer>().material;
			material.shader = DataMgr.flag3DShaderSimple;
			material.color = new Color(1, 1, 1, 0.6f);
			material.mainTexture = (room.isTeamMatch() && group == 2) ? flag2Texture : flag1Texture;
		} else if (tmpl == 9) {
			soi.GetComponentInChildren<MeshRenderer>().material.SetColor("_EnergyColor", DataMgr.energyColor(owner));
		}

		SceneObject sso = new SceneObject();
		sso.id = id;
		sso.tmpl = tmpl;
		sso.ts = soi;
		sso.owner = owner;
		sso.group = group;
		mSceneObjects.Add(id, sso);

		gameUI.onCreateSceneObject(sso);
	}

	/// <summary>
	/// When the main player owns a template 6 object, an explosion of template 5007 at its position
	/// is reported before the object is removed.
	/// </summary>
	public void removeSceneObject(int id) {
		SceneObject so = null;
		if (mSceneObjects.TryGetValue(id, out so)) {
			if (DataMgr.mainPlayer != null && so.tmpl == 6 && so.owner == DataMgr.mainPlayer.id) {
				Packet pk = new Packet();
				pk.writeInt32((int)NetCode.CMD_SEND.GAME_BOOM_EXPLODE);
				pk.writeInt32(so.owner);
				pk.writeInt16(5007);
				pk.writeVector3(so.ts.position.x, so.ts.position.y, so.ts.position.z);
				gameServer.sendPacket(pk);
			}
			gameUI.onDeleteSceneObject(so);
			Destroy(so.ts.gameObject);
			mSceneObjects.Remove(so.id);
		}
	}
	
	public void removeLandMine(int lmid) {
		Transform lm = null;
		if (mLMines.TryGetValue(lmid, out lm)) {
			Destroy(lm.gameObject);
			mLMines.Remove(lmid);
		}
	}

	public void removeDroppedGun(int id) {
		Transform gun = null;
		if (mDroppedGuns.TryGetValue(id, out gun)) {
			Destroy(gun.gameObject);
			mDroppedGuns.Remove(id);
		}
	}

	public void pickGun(int plyid, int id) {
		
	}
	
	/// <summary>
	/// The box destroys itself through makeDying; animate only controls whether it grows as it
	/// goes.
	/// </summary>
	public void removeBonusBox(int id, bool animate) {
		Transform box = null;
		if (mBBoxes.TryGetValue(id, out box)) {
			box.GetComponent<BonusBox>().biggerWhenDestroy = animate;
			box.GetComponent<BonusBox>().makeDying();
			mBBoxes.Remove(id);
		}
	}

	/// <summary>
	/// Destroys immediately without animation; the dictionary is cleared after the loop, not during
	/// it.
	/// </summary>
	public void removeAllBonusBoxes() {
		foreach (KeyValuePair<int, Transform> pair in mBBoxes) {
			Destroy(pair.Value.gameObject);
		}
		mBBoxes.Clear();
	}

	/// <summary>
	/// Aura templates are handled by the first matching check, which returns. Examples: 1 scales
	/// the tank to 1.2, 2 shows invincibility, 6 freezes and 20 attaches a flag. The main player's
	/// aura bar updates for every template.
	/// </summary>
	public void addAura(int plyid, int auraid, int tmpl, int data) {
		Debug.Log(string.Format("[addAura] player[{0}] auraid[{1}] tmpl[{2}]", plyid, auraid, tmpl));

		if (DataMgr.mainPlayer == null) {
			return;
		}
		Player ply;
		if (mPlayers.TryGetValue(plyid, out ply)) {
			if (plyid == DataMgr.mainPlayer.id) {
				gameUI.onPlayerAddAura(auraid, tmpl);
			}
			if (tmpl == 1) {
				ply.ts.localScale = Vector3.one * 1.2f;
				return;
			}
			if (tmpl == 2) {	//invincible
				showCharInvincible(ply, true);
				return;
			}
			if (tmpl == 5) {	//Multi-Kill
				playMultiKillEffect(ply.ts, data);
				return;
			}
			if (tmpl == 6) {
				showCharFrozen(ply, true);
				return;
			}
			// Skipped when the player has no trail transform.
			if (tmpl == 3 && ply.trail) {
				ply.trail.gameObject.SetActive(true);
				return;
			}
			if (tmpl == 9) {
				showAuraBurnEfx(ply, true);
				return;
			}
			if (tmpl == 13) {
				showBossEfx(ply, true);
				return;
			}
			if (tmpl == 15) {
				playAura15Efx(ply, true);
				return;
			}
			if (tmpl == 20) {
				showCharFlag(ply, true);
			}
		}
	}
	
	/// <summary>
	/// Mirrors addAura. Template 8 has a removal step but no add step here, and template 5 has no
	/// removal.
	/// </summary>
	public void delAura(int plyid, int auraid, int tmpl) {
		Debug.Log("[delAura] auraid : " + auraid + "; tmpl : " + tmpl);
		if (DataMgr.mainPlayer == null) {
			return;
		}
		Player ply;
		if (mPlayers.TryGetValue(plyid, out ply)) {
			if (plyid == DataMgr.mainPlayer.id) {
				gameUI.onPlayerDelAura(auraid);
			}
			if (tmpl == 1) {
				ply.ts.localScale = Vector3.one;
				return;
			}
			if (tmpl == 2) {//invincible
				showCharInvincible(ply, false);
				return;
			}
			if (tmpl == 3 && ply.trail) {
				ply.trail.gameObject.SetActive(false);
				return;
			}
			if (tmpl == 6) {
				showCharFrozen(ply, false);
				return;
			}
			if (tmpl == 8) {
				gameUI.showFlashEfx(ply, false);
				return;
			}
			if (tmpl == 9) {
				showAuraBurnEfx(ply, false);
				return;
			}
			if (tmpl == 13) {
				showBossEfx(ply, false);
				return;
			}
			if (tmpl == 15) {
				playAura15Efx(ply, false);
				return;
			}
			if (tmpl == 20) {
				showCharFlag(ply, false);
			}
		}
	}

	/// <summary>
	/// Clears the main player's aura effects and every bonus box.
	/// </summary>
	public void gameDrop() {
		gameUI.onGameDrop();
		removeAllBonusBoxes();
		mMainPlayer.GetComponent<GameData>().resetAuraEffect();
	}
	
	/// <summary>
	/// The explosion effect plays only when the thrower is still known.
	/// </summary>
	public void missileExplode(int plyid, int gid, Vector3 p) {
		Player ply;
		if (mPlayers.TryGetValue(plyid, out ply)) {
			playBoomEffect(p, gid);
		}
	}
	
	public void usedActBar(int itemID) {
		
	}
	
	public void needTeamBalance(float sec) {
		
	}
	
	public void refreshStealthView() {
		
	}

	public void changeGroup(int plyid, int team) {
		
	}
	
	private void rewardSomeBullets(Transform att, Transform tar, float rate) {
		
	}
	
	private void createRandomDroppedGun(Transform att, Transform tar) {
		
	}

	private void createDroppedGun(Transform att, Transform tar) {
		
	}
	
	protected void createRndBonusBox(Transform att, Transform ts) {

	}
	
	/// <summary>
	/// Reads the scene's map file named after the active scene, then sorts grids into team respawn
	/// lists and road points. It also shares the map, its center and a path finder with BotAI.
	/// </summary>
	public void loadMapData() {
		WWW www = new WWW(System.IO.Path.Combine(DataMgr.dataUrl, "maps/" + SceneManager.GetActiveScene().name + ".dat")); //load map data
		do {
		} while (!www.isDone);
		mMap = GameMap.fromBytes(www.bytes);
		// Middle index in list order; with 100 grids it is index 50, the same index
		// BotAI.mapCenter takes through Count >> 1.
		mMapCenter = mMap.grids[mMap.grids.Count / 2];

		for (int i = 0; i < mMap.grids.Count; ++i) {
			MapGrid g = mMap.grids[i];
			if (winMode == 3) {
				continue;
			} else if (g.logicType == MapGridLogicType.respawn1) {
				mRespawns1.Add(g);
			} else if (g.logicType == MapGridLogicType.respawn2) {
				mRespawns2.Add(g);
			} else if (g.logicType == MapGridLogicType.random) {
				mRoadPoint.Add(g);
			}
		}
		
		Debug.Log("Map has " + mRoadPoint.Count + " Road Points.");
		
		BotAI.map = mMap;
		BotAI.mapCenter = mMap.grids[mMap.grids.Count >> 1].p.v3;
		
		BotAI.pather = new Algorithms.PathFinderFast(mMap.gbs);
		BotAI.pather.PunishChangeDirection = true;
		BotAI.pather.Formula = Algorithms.HeuristicFormula.MaxDXDY;
	}
	
	public void preLoad() {
		if (winMode == 6) {
			this.preloadWot();
		} else {
			this.preloadMatch();
		}
	}
	
	/// <summary>
	/// Disables the move, simulation, fire and AI components of every player; the tanks themselves
	/// remain in the scene.
	/// </summary>
	public void unload() {
		foreach (KeyValuePair<int, Player> pair in mPlayers) {
			pair.Value.ts.GetComponent<MoveCtrl>().enabled = false;
			pair.Value.ts.GetComponent<MoveSimulator>().enabled = false;
			pair.Value.ts.GetComponent<FireCtrl>().enabled = false;
			pair.Value.ts.GetComponent<BotAI>().enabled = false;
		}
	}
	
	/// <summary>
	/// Showing attaches a translucent flag 1.6 units behind the tank; a team-1 carrier in a team
	/// match gets flag2Texture and every other carrier flag1Texture. Hiding detaches the flag
	/// before Destroy so a later Find("charflag") cannot return it.
	/// </summary>
	public void showCharFlag(Player ply, bool show) {
		if (show) {
			gameUI.onFlagStatusChanged(ply, 1, 0);
			Room r = DataMgr.gameServer.myPlyData.room;
			GameObject g = Instantiate(Resources.Load("misc/aura20_flag") as GameObject, Vector3.zero, Quaternion.identity);
			g.name = "charflag";
			g.transform.parent = ply.ts;
			g.transform.localPosition = Vector3.back * 1.6f;
			g.transform.localRotation = Quaternion.identity;
			MeshRenderer mr = g.GetComponentInChildren<MeshRenderer>();
			mr.material.shader = DataMgr.flag3DShaderSimple;
			mr.material.color = new Color(1, 1, 1, 0.6f);
			mr.material.mainTexture = (r.isTeamMatch() && ply.teamid == 1) ? flag2Texture : flag1Texture;
		} else {
			gameUI.onFlagAuraRemoved(ply);
			Transform t = ply.ts.Find("charflag");
			if (t == null) {
				return;
			}
			t.parent = null;
			Destroy(t.gameObject);
		}
	}
	
	/// <summary>
	/// Showing plays feign death: the camera backs off and releases a followed tank, movement stops
	/// and every action flag is cleared. Hiding restores the flags and the aim pose, and reattaches
	/// the camera for the main player.
	/// </summary>
	public void playAura15Efx(Player ply, bool show) {
		if (show) {
			if (mSmoothFollow.getFollowTarget() == ply.ts) {
				mSmoothFollow.moveBackward();
				mSmoothFollow.setFollowTarget(null);
			}
			ply.mc.stopMovement();
			ply.anim.setFeignDeath();
			ply.moveable = false;
			ply.changeable = false;
			ply.shootable = false;
			ply.cardable = false;
			ply.throwable = false;
		} else {
			if (ply.id == DataMgr.mainPlayer.id) {
				mSmoothFollow.setFollowTarget(mMainPlayer);
			}
			ply.anim.setStop();
			ply.anim.setAim();
			ply.moveable = true;
			ply.changeable = true;
			ply.shootable = true;
			ply.cardable = true;
			ply.throwable = true;
		}
	}
	
	public void playMultiKillEffect(Transform ts, int count) {
		bool mainply = ts != mMainPlayer;
	}
	
	public void playGunHitPlayerEffect(Transform ts, Vector3 p) {
	}
	
	/// <summary>
	/// The muzzle flash is parented to the fire point with a random roll so consecutive shots look
	/// different.
	/// </summary>
	public void playShootFireEffect(Player ply) {
		CacheObject co = mShootFireEfxs.fetch();
		Transform wc = ply.fc.firePoint;
		Transform tm = co.obj;
		tm.gameObject.SetActive(true);
		tm.parent = wc;
		tm.localPosition = Vector3.zero;
		tm.localRotation = Quaternion.identity;
		tm.Rotate(0, 0, Random.Range(0, 360));
		StartCoroutine(clearShootFireEffect(ply, co));
	}
	
	/// <summary>
	/// After 0.2 s the flash is detached and hidden. One second later its renderer is re-enabled
	/// before it goes back to the pool, so the next fetch starts visible.
	/// </summary>
	private IEnumerator clearShootFireEffect(Player ply, CacheObject co) {
		Transform tm = co.obj;
		yield return new WaitForSeconds(0.2f);
		tm.parent = null;
		co.rder.enabled = false;
		yield return new WaitForSeconds(1f);
		co.rder.enabled = true;
		mShootFireEfxs.free(co);
	}
	
	/// <summary>
	/// Places a pooled death fire at the tank. If the turret is on screen, it gets a rigidbody and
	/// is thrown by a force of 50 along the hit direction plus 2 units up.
	/// </summary>
	public void playDeathEffect(Player ply, Vector3 dir) {
		CacheObject co = mDeathFireEfxs.fetch();
		Transform wp = ply.fc.mainWeaponTransform;
		Transform cannon = ply.fc.cannonTransform;
		Transform tm = co.obj;
		tm.position = ply.ts.position;
		tm.gameObject.SetActive(true);
		dir = dir + Vector3.up * 2f;
		cannon.forward = wp.forward;
		bool inCamera = Utility.inCamera(Camera.main, wp.position);
		if (inCamera) {
			Collider c = wp.GetComponent<Collider>();
			Rigidbody rb = wp.gameObject.AddComponent<Rigidbody>();
			c.enabled = true;
			c.gameObject.layer = 2;
			Physics.IgnoreCollision(c, ply.ts.GetComponent<Collider>());
			rb.useGravity = true;
			rb.mass = 1;
			rb.AddForceAtPosition(dir * 50, wp.position);
		}
		StartCoroutine(clearDeathFireEfx(ply, co));
	}

	/// <summary>
	/// Waits DataMgr.ghostTime minus 5 seconds, then fades the wreck, hides its planes and circle,
	/// and returns the fire effect 3 s later.
	/// </summary>
	private IEnumerator clearDeathFireEfx(Player ply, CacheObject co) {
		yield return new WaitForSeconds(DataMgr.ghostTime - 5);
		// A player who left meanwhile has no tank to fade; the effect still goes back to the pool.
		if (!ply.ts) {
			mDeathFireEfxs.free(co);
			yield break;
		}
		setPlayerDecalVisible(ply, false);
		Renderer[] rs = ply.ts.GetComponentsInChildren<Renderer>();
		for (int i = 0, imax = rs.Length; i < imax; ++i) {
			ShaderEffect sfx = rs[i].GetComponent<ShaderEffect>();
			if (sfx) {
				sfx.enabled = true;
				sfx.startFadeOut(Shader.Find("GarvoTia/Fade"));
			}
		}
		ply.gd.namePlane.visible = false;
		ply.gd.hpPlane.visible = false;
		ply.circle.fadeOut = true;
		yield return new WaitForSeconds(3);
		mDeathFireEfxs.free(co);
	}
	
	public void playIceBrokenEfx(Player ply) {
		CacheObject co = mIceBrokenEfxs.fetch();
		Transform tm = co.obj;
		tm.gameObject.SetActive(true);
		tm.position = ply.ts.position + Vector3.up;
		StartCoroutine(clearIceBrokenEfx(co));
	}
	
	/// <summary>
	/// The shatter effect returns to its pool after 2 seconds.
	/// </summary>
	private IEnumerator clearIceBrokenEfx(CacheObject co) {
		yield return new WaitForSeconds(2);
		mIceBrokenEfxs.free(co);
	}

	/// <summary>
	/// Picks the ground or air effect by whether pos projects onto mGround. Out-of-view blasts only
	/// play their sound with the renderer hidden. Ground blasts sit 0.01 above the surface, face
	/// along its normal and leave a scorch decal.
	/// </summary>
	public void playBoomEffect(Vector3 pos, int tmpl) {
		Vector3 p, n;
		bool related = Utility.inCamera(Camera.main, pos, 10);
		bool ground = Utility.onGround(mGround, pos, out p, out n, 0.2f);
		string name = ground ? "missile_ground" : "missile_air";
		GameObject go;
		if (!mGrenadeEfxs.TryGetValue(name, out go)) {
			return;
		}
		GameObject be = Instantiate(mGrenadeEfxs[name]);
		be.SetActive(true);
		AudioSource audio = be.GetComponent<AudioSource>();
		if (audio != null) {
			audio.Play();
		}
		Renderer rdr = be.GetComponent<Renderer>();
		rdr.enabled = false;
		if (!related) {
			StartCoroutine(clearBoomEffect(be, null));
			return;
		}
		Decal de = null;
		ParticleSystem ps = be.GetComponent<ParticleSystem>();
		ps.Play();
		be.transform.position = pos;
		if (ground) {
			be.transform.position = p + n * 0.01f;
			be.transform.forward = n;
			de = mExplosionDecal.add(be.transform.position);
		}
		rdr.enabled = true;
		StartCoroutine(clearBoomEffect(be, de));
	}
	
	/// <summary>
	/// The effect is destroyed after 2 s; a decal then fades for 2 more seconds before it is
	/// removed.
	/// </summary>
	private IEnumerator clearBoomEffect(GameObject go, Decal de) {
		yield return new WaitForSeconds(2);
		DestroyObject(go);
		if (de == null) {
			yield break;
		}
		de.fadeOut = true;
		yield return new WaitForSeconds(2);
		mExplosionDecal.remove(de);
	}
	
	protected void preloadWot() {
		
	}
	
	/// <summary>
	/// Fills two lists of ten names each; bots consume them without repeats.
	/// </summary>
	protected void preloadMatch() {
		string[] boys = new string[10] {"Jackson", "Loren", "Norman", "Kenny", "Hunk", "Clark", "Frank", "Albert", "Denny", "Owen"};
		string[] girls = new string[10] {"Ailsa", "Bette", "Cora", "Daisy", "Carry", "Grace", "Lisa", "Juliana", "Hannah", "Mary"};
		mBoyNameList = new ArrayList();
		mGirlNameList = new ArrayList();
		for (int i = 0; i < boys.Length; ++i) {
			mBoyNameList.Add(boys[i]);
		}
		for (int i = 0; i < girls.Length; ++i) {
			mGirlNameList.Add(girls[i]);
		}
	}
	
	/// <summary>
	/// Draws without replacement, so each name is used once per match; "csplayer" is returned after
	/// the list runs out.
	/// </summary>
	private string randBoyName() {
		if (mBoyNameList.Count <= 0) {
			return "csplayer";
		}
		int index = Random.Range(0, mBoyNameList.Count);
		string str = mBoyNameList[index] as string;
		mBoyNameList.RemoveAt(index);
		return str;
	}
	
	private string randGirlName() {
		if (mGirlNameList.Count <= 0) {
			return "csplayer";
		}
		int index = Random.Range(0, mGirlNameList.Count);
		string str = mGirlNameList[index] as string;
		mGirlNameList.RemoveAt(index);
		return str;
	}
	
	public void onMyItemsChanged(string str) {
		gameUI.onMyItemsChanged();
	}

	/// <summary>
	/// Level 1 goes to the message log, level 2 to the notification area and any other level to
	/// both.
	/// </summary>
	public void onSvrMsgRec(int lvl, string str) {
		if (lvl == 1) {
			gameUI.addMessage(str);
		} else if (lvl == 2) {
			gameUI.addNotify(str);
		} else {
			gameUI.addMessage(str);
			gameUI.addNotify(str);
		}
	}
	
	/// <summary>
	/// Only the local owner can act on their own visible mine. A mine absent from mLMines is
	/// destroyed locally; a registered one is used in single mode or reported online.
	/// </summary>
	public void onClickLandmine(Transform lm) {
		LandMine bmm = lm.GetComponent<LandMine>();
		if (!bmm.isVisible()) {
			return;
		}
		Player ply = null;
		if (!mPlayers.TryGetValue(bmm.owner, out ply)) {
			return;
		}
		if (bmm.owner != gameServer.myPlyData.id) {
			return;
		}
		Transform registered;
		if (!mLMines.TryGetValue(bmm.id, out registered)) {
			Destroy(lm.gameObject);
			return;
		}
		lm = registered;
		if (singleGame) {
			onLandMineUsed(ply.ts, lm, bmm.owner, bmm.layer);
		} else {
			Packet packet = new Packet(12);
			packet.writeInt32((int)NetCode.CMD_SEND.GAME_REMOVE_LMINE);
			packet.writeInt32(ply.id);
			packet.writeInt32(bmm.id);
			Instance.gameServer.sendPacket(packet);
		}
	}

	/// <summary>
	/// Online only the main player's aim rotation is sent, as a quaternion.
	/// </summary>
	public void rpcAimRotation(Transform ts, Quaternion r) {
		if (!needNetwork(ts)) {
			return;
		}
		Packet packet = new Packet();
		packet.writeInt32((int)NetCode.CMD_SEND.USER_AIM_ROT);
		packet.writeInt32(ts.GetComponent<GameData>().ply.id);
		packet.writeVector4(r.x, r.y, r.z, r.w);
		gameServer.sendPacket(packet);
	}

	/// <summary>
	/// True only online and only for the main player's transform; other players' actions come from
	/// the server.
	/// </summary>
	public bool needNetwork(Transform ts) {
		if (singleGame) {
			return false;
		}
		if (ts == null) {
			return false;
		}
		if (ts == mMainPlayer) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Throws when id is not in mPlayers.
	/// </summary>
	public PlayerTeam checkPlayerTeam(int id) {
		return checkPlayerTeam(mPlayers[id]);
	}

	/// <summary>
	/// A player compared with itself is Self, everyone is an Enemy in a free-for-all, and otherwise
	/// the team ids decide.
	/// </summary>
	public PlayerTeam checkPlayerTeam(Player p1, Player p2) {
		if (p1.id == p2.id) {
			return PlayerTeam.Self;
		}
		if (!DataMgr.gameServer.myPlyData.room.isTeamMatch()) {
			return PlayerTeam.Enemy;
		}
		return (p1.teamid != p2.teamid) ? PlayerTeam.Enemy : PlayerTeam.Friend;
	}

	/// <summary>
	/// Relation to the local player. Single mode compares with DataMgr.mainPlayer; online uses the
	/// server's own id and team.
	/// </summary>
	public PlayerTeam checkPlayerTeam(Player ply) {
		if (singleGame) {
			return checkPlayerTeam(ply, DataMgr.mainPlayer);
		}
		if (ply.id == DataMgr.gameServer.myPlyData.id) {
			return PlayerTeam.Self;
		}
		if (!DataMgr.gameServer.myPlyData.room.isTeamMatch()) {
			return PlayerTeam.Enemy;
		}
		return (ply.teamid != DataMgr.gameServer.myPlyData.team) ? PlayerTeam.Enemy : PlayerTeam.Friend;
	}
	
	/// <summary>
	/// Immediate-mode GUI button, so it only works when called from OnGUI. Each click toggles
	/// between showing ranks and resuming.
	/// </summary>
	public void allPlayersInfo() {
		if (GUI.Button(new Rect(190, 10, 100, 30), "Player:" + mPlayers.Count)) {
			if (mRanksListShow) {
				gameUI.onBtnClicked("OptionMenu_Resume");
			} else {
				gameUI.onBtnClicked("OptionMenu_ShowRank");
			}
			mRanksListShow = !mRanksListShow;
		}
	}

	/// <summary>
	/// Single-mode test helpers: kill deals 10000 and hurt deals 1 damage, with the tank credited
	/// as its own attacker.
	/// </summary>
	public void kill(Transform ts) {
		if (this.singleGame) {
			ts.GetComponent<GameData>().onDamaged(ts, 10000);
		}
	}

	public void hurt(Transform ts) {
		if (this.singleGame) {
			ts.GetComponent<GameData>().onDamaged(ts, 1);
		}
	}

	public void onRestartGame(int time) {
		gameUI.onRestartNotification(time);
	}

	/// <summary>
	/// Resets kills, deaths and headshots, places the player at the server position and reattaches
	/// the camera for the main player before refreshing the score frame.
	/// </summary>
	public void onRestartGame(int id, PlayerTmpl t, Vector3 pos, Quaternion rot) {
		Player ply;
		if (mPlayers.TryGetValue(id, out ply)) {
			ply.kills = 0;
			ply.death = 0;
			ply.headshot = 0;
			ply.ts.position = pos;
			ply.ts.rotation = rot;
			ply.gd.onDataChanged(t);
			ply.ba.onRespawn();
			refreshCharName(ply);
			if (ply.ts == mMainPlayer) {
				mSmoothFollow.setFollowTarget(mMainPlayer);
				gameUI.onUpdateStatus(DataMgr.mainPlayer);
				gameUI.onUpdatePlayerWeapons();
				gameUI.onMainPlayerDieOrRelive(true);
			}
			ply.anim.setIdle();
			gameUI.updateScoreFrame(ply);
		}
	}
}
