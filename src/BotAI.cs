/*
 * Drives a non-player-controlled tank during a game, one decision every aiInterval seconds. Level
 * 1 only wanders. Level 2 looks for a visible enemy, aims, and schedules a timed burst of shots.
 * Level 3 picks an enemy, attacks it in melee range, or else plans a grid path toward it. The
 * static players, map, pather, mapCenter and winMode are shared by all bots. mDead steps from
 * alive to dead to ghost and back through onDead, updateDeath, beGhost and respawn, while
 * onRespawn re-enables the tank's components.
 */
using System.Collections.Generic;
using UnityEngine;
using Algorithms;
using System;

[AddComponentMenu ("TankLogic/BotAI")]
public class BotAI : MonoBehaviour
{
	public enum State
	{
		none,
		waitForShoot,
		shooting,
		wandering,
		idle,
		runTo
	}

	/// <summary>
	/// winMode 2 makes level-2 bots ignore the same-layer test when choosing targets. winMode 3 is
	/// the only mode in which planned paths are used up by checkRoadPoints.
	/// </summary>
	public static int winMode = 0;
	public static Dictionary<int, Player> players = null;
	public static PathFinderFast pather = null;
	public static GameMap map = null;
	public static Vector3 mapCenter = Vector3.zero;

	protected float sightRange = 30.0f;	//视野大小
	protected float aiInterval = 0.1f;
	[HideInInspector]
	public int aiLevel = 2;

	[HideInInspector]
	public Player ply;

	[HideInInspector]
	public bool isPlayerCtrled;

	[HideInInspector]
	public bool isMainPlayer; //select by hand

	[HideInInspector]
	public bool isSingleGame;

	[HideInInspector]
	public int testerIndex;

	[HideInInspector]
	public int objetLayer;

	public MoveCtrl moveCtrl;

	public MoveSimulator moveSimulator;

	public FireCtrl fireCtrl;

	public GameData gameData;

	private float mAITimer;
	private float mDeathTimer;
	private float mCurTurnSpeed;
	private Player mLastKiller;
	private int mDead;  //0:alive 1:dead 2:ghost
	private int mColMask;
	private bool mPaused;
	private State mState = State.none;
	private Player mTarget;
	private List<Vector3> mPath = new List<Vector3>();
	void Start ()
	{
		// Equals 1 + 256 + 512: the Default layer plus layers 8 and 9. The wandering raycasts use
		// this mask.
		mColMask = 1 + (1 << 8) + (1 << 9);
	}
	
	void Update ()
	{
		if (DataMgr.gameServer.myPlyData.room.status != Room.Status.game)
			return;
		if (mDead != 0 || isPlayerCtrled) return;
		checkRoadPoints();
		// The timer is reset to 0 rather than reduced, so a decision runs on the first frame after
		// at least 0.1 s has built up.
		if (mAITimer < aiInterval)
		{
			mAITimer += Time.deltaTime;
			return;
		}
		mAITimer = 0;
		if (aiLevel == 1)
		{
			lv1AI();
		}
		else if (aiLevel == 2)
		{
			lv2AI();
		}
		else if (aiLevel == 3)
		{
			lv3AI();
		}
	}

	public void updateDeath()
	{
		if (mDead == 0)
		{
			GameMaster.Instance.onPlayerMove(ply);
			return;
		}

		if(DataMgr.gameServer.myPlyData.room.status != Room.Status.game)
			return;

		// mDeathTimer counts from the moment of death and is never reset at the ghost step, so
		// respawnTime is measured from death and not from becoming a ghost.
		if (mDeathTimer >= DataMgr.ghostTime && mDead == 1)
		{
			beGhost();
		}
		if (mDeathTimer >= DataMgr.respawnTime && mDead == 2)
		{
			respawn();
		}
		else
			mDeathTimer += Time.deltaTime;
	}

	public void onPaused(bool b)
	{
		mPaused = b;
		if (mDead == 0)
		{
			fireCtrl.enabled = !b;
			gameData.enabled = !b;
			moveSimulator.enabled = !b;
			if (isMainPlayer)
			{
				moveCtrl.enabled = !b;
			}
		}
	}
	
	public void onDead(Player killer)
	{
		mDead = 1;
		mDeathTimer = 0;
		mLastKiller = killer;
		mState = State.none;
		mPath.Clear();
		// Cancels any pending shootImpl or shootEndImpl so a dead bot does not fire or resume
		// wandering.
		CancelInvoke();
		gameData.onPlayerDead();
		fireCtrl.enabled = false;
		fireCtrl.onDead();
		if (isMainPlayer && isPlayerCtrled)
		{
			moveCtrl.onPlayerDead();
		}
		else
		{
			moveSimulator.onPlayerDead();
		}
		ply.stun = true;
		// Layer 2 is Unity's Ignore Raycast layer. onRespawn restores objetLayer.
		gameObject.layer = 2;
	}

	public void beGhost()
	{
		mDead = 2;
		GameMaster.Instance.onPlayerGhost(ply, mLastKiller);
	}
	public void onRespawn()
	{
		mDead = 0;
		mDeathTimer = 0;
		gameObject.SetActive(true);
		mState = State.none;
		gameObject.layer = objetLayer;
		fireCtrl.enabled = true;
		fireCtrl.onRespawn();
		gameData.onPlayerRespawn();

		if (isMainPlayer && isPlayerCtrled)
		{
			moveCtrl.onPlayerRespawn();
		}
		else
		{
			moveSimulator.onPlayerRespawn();
		}

		ply.stun = false;
		ply.moveable = true;
		ply.jumpable = true;
		ply.shootable = true;
		ply.throwable = true;
		ply.cardable = true;
		ply.changeable = true;

		moveSimulator.reset();
		ply.anim.setStop();
		ply.anim.setAim();
	}

	public void respawn()
	{
		mDead = 0;
		mDeathTimer = 0;
		
		GameMaster.Instance.onPlayerRespawn(ply);
	}

	private void lv1AI()
	{
		if (mState == State.none)
		{
			mState = State.wandering;
		}
		randomWandering();
	}
	public void onCollision()
	{
		if (aiLevel != 2) return;
		if (mDead != 0) return;
		if (isPlayerCtrled) return;
		if (aiLevel <= 0) return;
		mState = State.wandering;
		randomWandering();
	}

	private void lv2AI()
	{
		// Skips the tick while paused, with one or no players, while a shot sequence is pending or
		// running, or while frozen.
		if (mPaused || players.Count <= 1)
			return;
		if (mState == State.shooting || mState == State.waitForShoot)
			return;
		if (ply.gd.hasAura(GameAura.Type.Frozen))
			return;

		GameData enemyData = null;
		Vector3 selfPos = transform.position + new Vector3(0, 1.5f, 0);
		Vector3 dir = Vector3.zero;
		foreach (KeyValuePair<int, Player> p in players)
		{
			enemyData = p.Value.gd;
			// Skips dead players, the bot itself, and, except in winMode 2, anyone on the bot's
			// own layer. Stealthed players are skipped on the next line.
			if (enemyData.dead || 
				p.Value.ts == transform ||
				(winMode != 2 && p.Value.ts.gameObject.layer == transform.gameObject.layer))
				continue;
			if (enemyData.hasAura(GameAura.Type.Stealth)) continue;
			dir = p.Value.ts.position - transform.position;
			float len = dir.sqrMagnitude;
			// Distances are compared squared: 30 * 30 = 900. Enemies almost exactly on top of the
			// bot are skipped too.
			if (len > sightRange * sightRange || len <= 0.0001f) continue;
			RaycastHit info;
			Ray ray = new Ray(selfPos, dir.normalized);
			// A 0.5 sphere from 1.5 above the feet, against Default plus the bot's own layer. Any
			// hit but the target itself counts as blocked.
			if (Physics.SphereCast(ray, 0.5f, out info, dir.magnitude,
				1 | (1 << ply.ts.gameObject.layer)) && info.transform != p.Value.ts)
				continue;
			// A squared distance of 225 means within 15 units. Farther visible enemies only keep
			// the bot wandering.
			if (len <= 225)
			{
				stopTester();
				ply.fc.setAimDirection(dir.normalized);
				ply.fc.setCannonDirection(dir.normalized);
				CancelInvoke();
				mState = State.waitForShoot;
				Invoke("shootImpl", 1.0f);
				// Shooting starts after 1 s. The integer Random.Range gives 1, 2 or 3 s before
				// shootEndImpl restores the aim and wandering.
				Invoke("shootEndImpl", UnityEngine.Random.Range(1, 4));
			}
			else
			{
				if (mState == State.none) mState = State.wandering;
				randomWandering();
			}
			// The first visible enemy in dictionary order decides the tick, not the nearest one.
			return;
		}
		if (mState == State.none) mState = State.wandering;
		randomWandering();
	}

	void lv3AI()
	{
		if (DataMgr.mainPlayer == null ||
			players.Count <= 1)
			return;	
		if (ply.gd.hasAura(GameAura.Type.Frozen))
			return;

		if (mTarget != null && mTarget.gd.dead)
		{
			mTarget = null;
			ply.fc.stopAttackByMeleeWeapon();
		}

		if (mTarget == null)
		{
			// A target is kept until it dies, and only then is another one chosen.
			mTarget = chooseRandomEnemy();
		}

		if (mTarget == null) return;

		Vector3 dir = mTarget.ts.position - ply.ts.position;
		dir.y = 0;

		float meleeDist = 1.2f;

		// moveDist is this frame's step length squared, for example (6 * 0.02)^2 = 0.0144 at speed
		// 6, so it can be compared with the squared distance.
		float moveDist = ply.gd.template.speed * Time.deltaTime * ply.gd.template.speed * Time.deltaTime;
		float distance = dir.sqrMagnitude;
		// Melee starts within a squared distance of 1.2 (about 1.1 units), or when one frame's
		// step would reach the target.
		if (distance <= meleeDist || moveDist >= distance)
		{
			transform.forward = dir.normalized;
			mPath.Clear();
			stopTester();
			ply.fc.startAttackByMeleeWeapon(mTarget);
		}
		else
		{
			ply.fc.stopAttackByMeleeWeapon();
			mPath = map.findPath(pather, ply.ts.position, mTarget.ts.position);
			if (mPath.Count == 0)
			{
				MapGrid g = map.toNearestPassableGrid(ply.ts.position);
				MapGrid eg = map.toNearestPassableGrid(mTarget.ts.position);
				
				if (g == null) 
				{
					Debug.Log("Can't find a way");
					stopTester();
					return;
				}
				// If the bot's own position is off the grid, its nearest passable grid is used
				// instead. If the target has no passable grid, the bot heads to a random position
				// from GameMaster.
				Vector3 ePos = eg == null ? GameMaster.Instance.randomRPPosition : mTarget.ts.position;
				mPath = map.findPath(pather, g.p.v3, ePos);
			}
		}
	}

	private void shootImpl()
	{
		mState = State.shooting;
		if (ply == DataMgr.mainPlayer)
		{
			fireCtrl.repeatShoot();
		}
		else
		{
			fireCtrl.shootByAI();
		}
	}

	private void shootEndImpl()
	{
		ply.fc.onShootByAIEnd();
		ply.fc.setAimDirection(ply.ts.forward);
		ply.fc.resetCannonDirection();
		mState = State.wandering;
		randomWandering();
	}

	private void checkRoadPoints()
	{
		if (mPath.Count == 0 || winMode != 3)
			return;
		Vector3 dir = mPath[0] - transform.position;
		dir.y = 0;

		float moveDist = ply.gd.template.speed * Time.deltaTime * ply.gd.template.speed * Time.deltaTime;
		float distance = dir.sqrMagnitude;
		// Drops every waypoint already within a squared distance of 1.2 or reachable this frame.
		// The movement is stopped once the path runs out.
		while (distance <= 1.2f || moveDist >= distance)
		{
			mPath.RemoveAt(0);
			if (mPath.Count <= 0)
			{
				stopTester();
				return;
			}
			dir = mPath[0] - transform.position;
			dir.y = 0;
			distance = dir.sqrMagnitude;
		}
	}
		

	/// <summary>
	/// Returns the last living enemy in the dictionary's enumeration order, or null if there is
	/// none.
	/// </summary>
	private Player chooseRandomEnemy()
	{
		Player enemy = null;

		foreach (var p in players)
		{
			if (GameMaster.Instance.checkPlayerTeam(p.Value, ply) == PlayerTeam.Enemy) 
			{
				if (p.Value.gd.dead)
					continue;
				enemy = p.Value;
			}
		}
		return enemy;
	}

	private void randomWandering()
	{
		float turnSpeed = 50.0f;
		if (mState == State.wandering)
		{
			Vector3 rayStart = transform.position + Vector3.up;
			Vector3 forward = transform.forward;
			forward.y = 0;
			Vector3 mapCenterDir = mapCenter - transform.position;
			mapCenterDir.y = 0;
			mapCenterDir = transform.InverseTransformDirection(mapCenterDir);
			// The map centre is expressed in the bot's local space, so a positive x means it lies
			// to the right. Turns then bend toward the centre.
			int randSgn = mapCenterDir.x > 0 ? 1 : -1;
			RaycastHit info;
			if (Physics.Raycast(rayStart, forward.normalized, out info, 4, mColMask))
			{
				if (info.transform.tag.Equals("ground") &&
				    Vector3.Angle(Vector3.up, info.normal) < 50)
				{
					mState = State.wandering;
					// Each tick has a 30% chance to go straight. Otherwise, a bot that is going
					// straight starts turning half the time (35% overall), and a turning bot keeps
					// its turn.
					mCurTurnSpeed = UnityEngine.Random.Range(0, 100) < 30 ? 0 : 
						mCurTurnSpeed == 0 && UnityEngine.Random.Range(0, 100) < 50 ? turnSpeed * randSgn : 
						mCurTurnSpeed; 
					moveTester(ply.gd.template.speed, mCurTurnSpeed);
				}
				else
				{
					// Anything within 4 units ahead that is not ground sloped under 50 degrees
					// stops the bot and starts it turning toward the centre side.
					mState = State.idle;
					mCurTurnSpeed = turnSpeed * randSgn;
					stopTester();
				}
			}
			else
			{
				mState = State.wandering;
				mCurTurnSpeed = UnityEngine.Random.Range(0, 100) < 30 ? 0 : 
					mCurTurnSpeed == 0 && UnityEngine.Random.Range(0, 100) < 50 ? turnSpeed * randSgn : 
					mCurTurnSpeed;
				moveTester(ply.gd.template.speed, mCurTurnSpeed);
			}
		}
		else if (mState == State.runTo)
		{
			mState = State.wandering;
		}
		else if(mState == State.idle)
		{
			moveTester(0, mCurTurnSpeed);

			Vector3 rayStart = transform.position + Vector3.up;
			Vector3 forward = transform.forward;
			forward.y = 0;
			RaycastHit info;
			// An idle bot turns in place until 16 units ahead are clear, then drives straight.
			if (!Physics.Raycast(rayStart, forward.normalized, out info, 16, mColMask))
			{
				mState = State.wandering;
				moveTester(ply.gd.template.speed, 0.0f);
			}
		}
	}

	private void moveTester(float mspd, float rspd)
	{
		moveSimulator.runStartSimply(mspd, rspd);
	}

	public void stopTester()
	{
		moveSimulator.runStopSimply();
	}

	private void useLandMine()
	{
	}

	protected void debugDraw()
	{
		for (int i = 0; i < mPath.Count - 1; i++)
		{
			UnityEngine.Debug.DrawLine(mPath[i], mPath[i + 1]);
		}
	}

	private void sendTesterMoveStart(Vector3 fp, Quaternion fq, Vector3 curMoveDir, float curMoveSpd, Vector3 tp, float curTurnSpd, int index)
	{
	}
}
