/*
 * Plain data record for one participant. It holds identity and scoreboard counts, per-action
 * permission flags, and references to the tank's controllers, physics components and effect
 * objects, with no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player
{
	public int id = 0;
	public int teamid = 0;

	public string name = string.Empty;
	public string ctry = "zz";
	public Transform ts;
	public int meshID = -1;
	public int skinID = -1;
	public int wepnID = -1;


	public int kills = 0;
	public int death = 0;
	public int headshot = 0;
	public int point = 0;

	public int rank = 1;
	public int vip = 0;
	public int clanid = 0;
	public string clanname = string.Empty;


	public bool blocked;
	/// <summary>
	/// These action flags start allowed, while blocked and stun start false.
	/// </summary>
	public bool moveable = true;
	public bool jumpable = true;
	public bool shootable = true;
	public bool throwable = true;
	public bool cardable = true;
	public bool stun;
	public bool changeable = true;

	// ctrl
	public BotAI ba;
	public GameData gd;
	public FireCtrl fc;
	public MoveCtrl mc;
	public MoveSimulator ms;

	// hit test
	public Rigidbody rb;
	public BoxCollider bc;

	public Transform neck;
	public Transform prop1;
	public Transform icestone;
	public Transform burnefx;

	public AnimationPlayer anim;
	public Material invmat;

	public Transform trail;
	public Decal circle;

	public bool visible;

	/// <summary>
	/// Holds one counter per WallCollision value below Max, indexed by the value cast to int.
	/// </summary>
	public int[] collisions = new int[(int)WallCollision.Max];
	public Dictionary<Collider, int[]> colliders = new Dictionary<Collider, int[]>( );

	public bool usefireray = false;
	public Ray fireray;
}
