/*
 * Replays another player's tank from network messages. Each frame, Update rotates and translates
 * the tank by the current turn and move speeds. Those speeds are set by the public entry points:
 * signed-speed updates, interpolated target updates, jump messages and plain start and stop calls.
 * A moving tank whose updates stop for over a second is brought to a halt. targetPos and targetRot
 * hold where the tank snaps when a short correction move ends or it is stopped.
 */
using System;
using UnityEngine;

[AddComponentMenu("TankLogic/MoveSimulator")]
public class MoveSimulator : MonoBehaviour
{
	private void simRotation()
	{
		// The turn speed is in degrees per second around the tank's own up axis.
		ply.ts.Rotate(Vector3.up * mCurRotaSpd * Time.deltaTime);
	}

	private void simRun()
	{
		// A negative speed drives the tank backward along its own axis.
		ply.ts.Translate(Vector3.forward * mCurMoveSpd * Time.deltaTime);
	}

	private void Start()
	{
		mCurMoveSpd = 0f;
		mCurRotaSpd = 0f;
		curMoveDir = Vector3.forward;
		curGrounded = false;
		curDropSpd = 0f;
		targetPos = base.transform.position;
		targetRot = base.transform.rotation;
		outOfRange = false;
		mJumping = false;
		mStepSoundTimer = 0f;
		mCharContrl = base.GetComponent<CharacterController>();
		mMapDesc = DataMgr.map(DataMgr.gameServer.myPlyData.room.map);
		mLastMoveStartTime = DateTime.Now;
	}

	private void Update()
	{
		simRotation();
		simRun();
		checkConnection();
	}

	private void checkConnection()
	{
		// The check is skipped when offline and for the main player.
		if (!DataMgr.gameServer.online || DataMgr.mainPlayer == ply)
		{
			return;
		}
		// After more than one second without an update while moving, the tank stops. Resetting the
		// timer keeps this from firing on every frame.
		if ((DateTime.Now - mLastMoveStartTime).TotalSeconds > 1.0 && mCurMoveSpd * mCurMoveSpd > 0f)
		{
			mCurMoveSpd = 0f;
			mCurRotaSpd = 0f;
			mJumping = false;
			mLastMoveStartTime = DateTime.Now;
			ply.anim.setStop();
		}
	}

	public void updateMovement(Vector3 fp, Quaternion fr, float mspd, Vector3 turretDir, Vector3 cannonDir)
	{
		// While stunned, immobile or dead, the whole message is ignored, aim included.
		if (!ply.stun && ply.moveable && !ply.gd.dead)
		{
			ply.fc.setAimDirection(turretDir, true);
			ply.fc.setCannonDirection(cannonDir, true);
			// If the tank is hidden or |mspd| is about 0.0316 or less, it snaps to the reported
			// pose and stands still.
			if (!ply.visible || mspd * mspd <= 0.001f)
			{
				mCurMoveSpd = 0f;
				mCurRotaSpd = 0f;
				ply.ts.position = fp;
				ply.ts.rotation = fr;
			}
			else
			{
				ply.ts.rotation = fr;
				// When moving, only rotation is applied and simRun advances the position. Speed is
				// scaled by 1.01, e.g. 5 becomes 5.05.
				mCurMoveSpd = mspd * 1.01f;
			}
			ply.anim.setMoveSpeed(mCurMoveSpd * -1f);
			// Updates the time that checkConnection measures against.
			mLastMoveStartTime = DateTime.Now;
		}
	}

	public void updateMovement2(Vector3 fp, Quaternion fr, Vector3 dir, float spd)
	{
		if (ply.stun || !ply.moveable || ply.gd.dead)
		{
			return;
		}
		mLastMoveStartTime = DateTime.Now;
		// Pulls the tank 20% toward the reported position; for example, x = 10 and reported x = 0
		// gives 8.
		base.transform.position = base.transform.position * 0.8f + fp * 0.2f;
		targetRot = fr;
		// The target is the reported position plus the direction scaled by the reported speed.
		targetPos = fp + dir * spd * 1f;
		curMoveDir = (targetPos - base.transform.position).normalized;
		mCurMoveSpd = ((spd >= 0f) ? spd : (-spd));
		// Cancels any pending snap, so an earlier correction cannot overwrite this update.
		base.CancelInvoke("stopImpl");
		if (mCurMoveSpd > 0f)
		{
			mCurMoveSpd += 0.1f;
			if (!mJumping)
			{
				ply.anim.setRun();
			}
		}
		else
		{
			// At zero speed, the tank makes a short correction move toward the target.
			dir = targetPos - base.transform.position;
			float magnitude = dir.magnitude;
			if (magnitude < 0.1f)
			{
				stopImpl();
				return;
			}
			curMoveDir = dir.normalized;
			// Speed is five times the gap and the move lasts 0.2 s, so a 0.5-unit gap gives speed
			// 2.5. After that, stopImpl snaps the tank exactly to the target.
			mCurMoveSpd = magnitude * 5f;
			base.CancelInvoke("stopImpl");
			if (!mJumping)
			{
				ply.anim.setRun();
			}
			base.Invoke("stopImpl", 0.2f);
		}
	}

	private void stopImpl()
	{
		base.transform.position = targetPos;
		base.transform.rotation = targetRot;
		mCurMoveSpd = 0f;
		mCurRotaSpd = 0f;
		ply.anim.setStop();
	}

	public void runStopAI(Vector3 tp, Quaternion tr)
	{
		mCurMoveSpd = 0f;
		mCurRotaSpd = 0f;
		targetPos = tp;
		targetRot = tr;
		base.transform.position = tp;
		base.transform.rotation = tr;
		ply.anim.setStop();
	}

	public void jump(Vector3 tp, Quaternion tr, float dropSpd, bool startOrEnd)
	{
		if (ply.stun || !ply.jumpable)
		{
			return;
		}
		base.transform.position = tp;
		base.transform.rotation = tr;
		mJumping = startOrEnd;
		if (startOrEnd)
		{
			curGrounded = false;
		}
		curDropSpd = (startOrEnd ? dropSpd : 0f);
		if (startOrEnd)
		{
			ply.anim.setJump();
		}
		else if (mCurMoveSpd > 0f)
		{
			ply.anim.setRun();
		}
		else
		{
			ply.anim.setIdle();
		}
		base.CancelInvoke("stopImpl");
	}

	public bool isRunning()
	{
		return mCurMoveSpd > 0f;
	}

	public void reset()
	{
		mCurMoveSpd = 0f;
		mCurRotaSpd = 0f;
		curDropSpd = 0f;
		curGrounded = false;
		targetPos = base.transform.position;
		targetRot = base.transform.rotation;
		mJumping = false;
		mStepSoundTimer = 0f;
		base.CancelInvoke("stopImpl");
	}

	public void onPlayerDead()
	{
		// The component stays enabled only if a controller exists and is airborne. Stun is set, so
		// both movement updates are ignored until respawn.
		base.enabled = (mCharContrl && !mCharContrl.isGrounded);
		mCurMoveSpd = 0f;
		mCurRotaSpd = 0f;
		curMoveDir = Vector3.forward;
		targetPos = base.transform.position;
		targetRot = base.transform.rotation;
		ply.stun = true;
		mJumping = false;
		mStepSoundTimer = 0f;
		base.CancelInvoke("stopImpl");
	}

	public void onPlayerRespawn()
	{
		mCurMoveSpd = 0f;
		mCurRotaSpd = 0f;
		// Respawn sets the drop speed to 10 and clears the stun.
		curDropSpd = 10f;
		base.enabled = true;
		ply.stun = false;
		targetPos = base.transform.position;
		targetRot = base.transform.rotation;
		mJumping = false;
		mStepSoundTimer = 0f;
		base.CancelInvoke("stopImpl");
	}

	public void runStartSimply(float movespd, float rotaspd)
	{
		// Sets the speeds directly without a position; the animation gets the negated move speed,
		// as in updateMovement.
		mCurMoveSpd = movespd;
		mCurRotaSpd = rotaspd;
		ply.anim.setMoveSpeed(-movespd);
	}

	public void runStopSimply()
	{
		mCurMoveSpd = 0f;
		mCurRotaSpd = 0f;
		ply.anim.setMoveSpeed(0f);
	}

	private void playStepSound()
	{
		if (!stepSound)
		{
			return;
		}
		if (mCurMoveSpd == 0f)
		{
			mStepSoundTimer = 0f;
			return;
		}
		// While moving, a one-shot step sound plays every 0.3 s at AudioListener.volume.
		if (mStepSoundTimer < 0.3f)
		{
			mStepSoundTimer += Time.deltaTime;
			return;
		}
		stepSound.PlayOneShot(mMapDesc.stepSound, AudioListener.volume);
		mStepSoundTimer = 0f;
	}

	private float mCurMoveSpd;

	private float mCurRotaSpd;

	protected Vector3 curMoveDir;

	protected Vector3 targetPos;

	protected Quaternion targetRot;

	protected bool curGrounded;

	protected float curDropSpd;

	protected bool outOfRange;

	public AudioSource stepSound;

	public Player ply;

	private bool mJumping;

	private float mStepSoundTimer;

	private CharacterController mCharContrl;

	/// <summary>
	/// Replaced in Start by the description of the room's map.
	/// </summary>
	private MapDesc mMapDesc = new MapDesc();

	private DateTime mLastMoveStartTime;
}
