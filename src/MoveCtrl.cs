/*
 * Drives the locally controlled tank on each physics step and reports its state to the game
 * server. FixedUpdate does nothing until a main player exists. After that it runs these steps in
 * order: throttle and send a movement sync packet, move the tank forward or back from the vertical
 * input, turn it from the horizontal input, then start or stop the step sound. Speed, direction
 * and the landed, jumping and special-move flags are fields shared by these steps and by the
 * public hooks for death, respawn, jumps and stopping. A jump or inverse jump therefore changes
 * what the next movement step does.
 */
using UnityEngine;

[AddComponentMenu("TankLogic/MoveCtrl")]
public class MoveCtrl : MonoBehaviour
{
	/// <summary>
	/// Magnitude set by the latest movement step; whether the tank goes forward or back is kept in
	/// the direction field, not in this value.
	/// </summary>
	public float moveSpeed
	{
		get
		{
			return mCurMoveSpd;
		}
	}

	private void Start()
	{
		mCharCtrler = base.GetComponent<CharacterController>();
		// The map description comes from the room in the player's own server data, and its step
		// clip becomes the clip of stepSound.
		mMapDesc = DataMgr.map(DataMgr.gameServer.myPlyData.room.map);
		// The sync timer starts at zero, so the first sync packet waits a full interval.
		mSyncLastTimer = 0f;
		stepSound.clip = mMapDesc.stepSound;
	}

	private void FixedUpdate()
	{
		if (DataMgr.mainPlayer == null)
		{
			return;
		}
		DataMgr.checkInGameCoreData();
		// Sync runs before movement, so each packet carries the position and speed left by the
		// previous step.
		syncMovement();
		updateMovement_3rdPerson();
		adjustFaceDirection(0f);
		playStepSound();
	}

	private void updateMovement_3rdPerson()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		float horizontal = 0f;
		// The keyboard axis has the on-screen stick's y subtracted. Horizontal stays 0, so only
		// forward and back move the tank here; turning is done by adjustFaceDirection.
		float vertical = Input.GetAxis("Vertical") - GameMaster.Instance.gameUI.LeftStickPosition().y;
		if (ply.stun || !ply.moveable || ply.gd.dead)
		{
			horizontal = (vertical = 0f);
		}
		// Zero input counts as forward, and the next line gives it zero speed.
		mCurMoveDir = ((vertical >= 0f) ? Vector3.forward : Vector3.back);
		mCurMoveSpd = ((horizontal != 0f || vertical != 0f) ? ply.gd.template.speed : 0f);
		if (mCurMoveDir.sqrMagnitude == 0f)
		{
			mCurMoveSpd = 0f;
		}
		// The run or stop animation is chosen only for the main player, only when landed, and not
		// during a special move.
		if (DataMgr.mainPlayer.id == ply.id && mLanded && !mSpecial)
		{
			if (mCurMoveSpd == 0f)
			{
				ply.anim.setStop();
			}
			else
			{
				ply.anim.setRun();
			}
		}
		// The special override comes after the animation choice, so an inverse jump's backward
		// push keeps going whatever the input.
		if (mSpecial)
		{
			mCurMoveSpd = mSpecialSpd;
			mCurMoveDir = mSpecialDir;
		}
		// Collisions 0 and 1 block forward motion, and 2 and 3 block backward motion. For example,
		// with collisions[0] = 1 and vertical 0.5 the speed becomes 0, but pulling back still
		// moves the tank.
		if ((ply.collisions[0] + ply.collisions[1] > 0) && vertical > 0f)
		{
			mCurMoveSpd = 0f;
		}
		else if ((ply.collisions[2] + ply.collisions[3] > 0) && vertical < 0f)
		{
			mCurMoveSpd = 0f;
		}
		// The animation gets a negative speed when going forward and a positive one when going
		// back.
		ply.anim.setMoveSpeed((vertical >= 0f) ? (-mCurMoveSpd) : mCurMoveSpd);
		if (mCurMoveSpd == 0f)
		{
			return;
		}
		// Translate works in the tank's own space. Each step covers speed times the fixed step,
		// e.g. 5 × 0.02 = 0.1 units.
		ply.ts.Translate(mCurMoveSpd * mCurMoveDir * fixedDeltaTime);
	}

	private void updateMovement_1stPerson()
	{
		float deltaTime = Time.deltaTime;
		float horizontal = Input.GetAxis("Horizontal") + GameMaster.Instance.gameUI.LeftStickPosition().x;
		float vertical = Input.GetAxis("Vertical") - GameMaster.Instance.gameUI.LeftStickPosition().y;
		if (ply.stun || !ply.moveable || ply.gd.dead)
		{
			horizontal = (vertical = 0f);
		}
		Vector3 forward = base.transform.forward;
		forward.y = 0f;
		Vector3 right = base.transform.right;
		right.y = 0f;
		// Only the sign of each axis matters. Diagonal input adds the flattened forward and right
		// vectors, giving a step about 1.41 times longer.
		forward *= ((vertical == 0f) ? 0f : ((vertical > 0f) ? 1f : -1f));
		right *= ((horizontal == 0f) ? 0f : ((horizontal > 0f) ? 1f : -1f));
		mCurMoveDir = forward + right;
		mCurMoveSpd = ((horizontal != 0f || vertical != 0f) ? ply.gd.template.speed : 0f);
		if (mCurMoveDir.sqrMagnitude == 0f)
		{
			mCurMoveSpd = 0f;
		}
		if (mSpecial)
		{
			mCurMoveSpd = mSpecialSpd;
			mCurMoveDir = mSpecialDir;
		}
		Vector3 position = base.transform.position;
		// A positive drop speed pulls down; the -6 set by a jump makes the tank rise until gravity
		// turns it around.
		Vector3 dropStep = mCurDropSpd * Vector3.down * deltaTime;
		Vector3 moveStep = mCurMoveSpd * mCurMoveDir * deltaTime;
		mCharCtrler.Move(moveStep + dropStep);
		bool isGrounded = mCharCtrler.isGrounded;
		float heightChange = base.transform.position.y - position.y;
		// Landed needs isGrounded and a height change of at most 0.01 in size, since 0.01² =
		// 0.0001.
		mLanded = (isGrounded && heightChange * heightChange <= 0.0001f);
		// On the ground a small 0.1 downward speed is kept; in the air, gravity is added every
		// frame.
		mCurDropSpd = (mLanded ? 0.1f : (mCurDropSpd + DataMgr.baseGravity * deltaTime));
		if (ply.gd.dead)
		{
			// A dead tank keeps falling and disables this component once it lands.
			base.enabled = !mLanded;
			return;
		}
		if (mLanded && mJumping)
		{
			onJumpEnd();
		}
	}

	public void adjustFaceDirection(float deltaZ)
	{
		if (ply.stun || !base.enabled)
		{
			return;
		}
		// The deltaZ argument is replaced by the horizontal input, so callers' values have no
		// effect.
		deltaZ = Input.GetAxis("Horizontal") + GameMaster.Instance.gameUI.LeftStickPosition().x;
		if (!ply.moveable)
		{
			deltaZ = 0f;
		}
		if (GameMaster.Instance.gameUI.isSniperGlassVisible())
		{
			// While the sniper scope is visible, turning runs at half rate.
			deltaZ *= 0.5f;
		}
		if (Mathf.Approximately(deltaZ, 0f))
		{
			return;
		}
		// If both sensors of either pair touch, any turn is blocked.
		if ((ply.collisions[0] * ply.collisions[1] > 0) || (ply.collisions[2] * ply.collisions[3] > 0))
		{
			return;
		}
		if ((ply.collisions[4] * ply.collisions[5] > 0) || (ply.collisions[6] * ply.collisions[7] > 0))
		{
			return;
		}
		// Contacts on 3, 6, 5 or 0 block negative turns; contacts on 1, 2, 4 or 7 block positive
		// turns.
		if ((ply.collisions[3] + ply.collisions[6] + ply.collisions[5] + ply.collisions[0]) > 0 && deltaZ < 0f)
		{
			return;
		}
		if ((ply.collisions[1] + ply.collisions[2] + ply.collisions[4] + ply.collisions[7]) > 0 && deltaZ > 0f)
		{
			return;
		}
		// Degrees turned = deltaZ × sensitivity × 0.01. For example, full input with sensitivity
		// 100 turns 1 degree per step, or 0.5 with the scope.
		ply.ts.RotateAround(ply.ts.position, ply.ts.up, deltaZ * DataMgr.sensitivity * 0.01f);
	}

	public void onPlayerDead()
	{
		// The component stays enabled only while airborne, so falling can finish; then every
		// motion value and flag is cleared.
		base.enabled = !mLanded;
		mCurMoveSpd = 0f;
		mCurDropSpd = 0f;
		mSpecialSpd = 0f;
		mCurMoveDir = base.transform.forward;
		mLanded = false;
		mJumping = false;
		mSpecial = false;
	}

	public void onPlayerRespawn()
	{
		// Same reset as on death, except the component is always re-enabled.
		base.enabled = true;
		mCurMoveSpd = 0f;
		mCurDropSpd = 0f;
		mSpecialSpd = 0f;
		mCurMoveDir = base.transform.forward;
		mLanded = false;
		mJumping = false;
		mSpecial = false;
	}

	public void stopMovement()
	{
		mCurMoveSpd = 0f;
		mCurMoveDir = base.transform.forward;
	}

	public void onTurn180Degree()
	{
		// Assigning the reversed forward vector rotates the transform to face the opposite way.
		base.transform.forward *= -1f;
	}

	public bool canUseCard_6003()
	{
		// True only when on the ground and not in a jump.
		return mLanded && !mJumping;
	}

	public void inverseJump()
	{
		// Same preconditions as onJumpStart.
		if (!mLanded || mJumping || ply.stun || !ply.jumpable)
		{
			return;
		}
		// The special speed and direction override normal movement until onJumpEnd clears mSpecial
		// on landing.
		mSpecial = true;
		mSpecialSpd = 8f;
		mSpecialDir = base.transform.forward * -1f;
		// A negative drop speed makes the jump start upward.
		mCurDropSpd = -6f;
		mJumping = true;
		ply.anim.setJump();
		sendJumpStart();
	}

	public void onJumpStart()
	{
		if (!mLanded || mJumping || ply.stun || !ply.jumpable)
		{
			return;
		}
		mJumping = true;
		mCurDropSpd = -6f;
		ply.anim.setJump();
		sendJumpStart();
	}

	private void onJumpEnd()
	{
		mJumping = false;
		sendJumpEnd();
		// mSpecial is cleared after the end packet has been sent.
		mSpecial = false;
	}

	private void playStepSound()
	{
		// A missing AudioSource skips all step sound handling.
		if (!stepSound)
		{
			return;
		}
		if (mCurMoveSpd == 0f)
		{
			stepSound.Stop();
			return;
		}
		// The clip starts only when it is not already playing, so it is not restarted on every
		// step.
		if (stepSound.isPlaying)
		{
			return;
		}
		stepSound.Play();
	}

	private void syncMovement()
	{
		// The timer counts milliseconds; inside FixedUpdate, Time.deltaTime returns the fixed
		// step. With a 0.02 s step each call adds 20, so an interval of 100 is passed on the sixth
		// call.
		mSyncLastTimer += Time.deltaTime * 1000f;
		if (mSyncLastTimer <= DataMgr.syncMoveInter)
		{
			return;
		}
		updateMovement();
		mSyncLastTimer = 0f;
	}

	private void sendJumpStart()
	{
		// The fields are written as id, position, rotation, drop speed and flag, matching the
		// parameters of MoveSimulator.jump; true marks the start.
		Packet packet = new Packet(37);
		packet.writeInt32((int)NetCode.CMD_SEND.USER_JUMP_START);
		packet.writeInt32(GameMaster.Instance.gameServer.myPlyData.id);
		packet.writeVector3(base.transform.position.x, base.transform.position.y, base.transform.position.z);
		packet.writeVector4(base.transform.rotation.x, base.transform.rotation.y, base.transform.rotation.z, base.transform.rotation.w);
		packet.writeFloat(mCurDropSpd);
		packet.writeBool(true);
		DataMgr.gameServer.sendPacket(packet);
	}

	private void sendJumpEnd()
	{
		Packet packet = new Packet(37);
		packet.writeInt32((int)NetCode.CMD_SEND.USER_JUMP_START);
		packet.writeInt32(GameMaster.Instance.gameServer.myPlyData.id);
		packet.writeVector3(base.transform.position.x, base.transform.position.y, base.transform.position.z);
		packet.writeVector4(base.transform.rotation.x, base.transform.rotation.y, base.transform.rotation.z, base.transform.rotation.w);
		packet.writeFloat(mCurDropSpd);
		// False marks the end of the jump; every other field is the same as in the start packet.
		packet.writeBool(false);
		DataMgr.gameServer.sendPacket(packet);
	}

	private void updateMovement()
	{
		// Dead tanks send no sync packets.
		if (ply.gd.dead)
		{
			return;
		}
		Packet packet = new Packet(64);
		packet.writeInt32((int)NetCode.CMD_SEND.USER_SYNC_MOVEMENT);
		packet.writeInt32(DataMgr.gameServer.myPlyData.id);
		// Speed is signed: positive when the direction points forward (z > 0), negative when it
		// points back.
		packet.writeFloat((mCurMoveDir.z > 0f) ? mCurMoveSpd : (-mCurMoveSpd));
		packet.writeVector3(base.transform.position.x, base.transform.position.y, base.transform.position.z);
		packet.writeVector4(base.transform.rotation.x, base.transform.rotation.y, base.transform.rotation.z, base.transform.rotation.w);
		// The turret and cannon directions are sent too, so the receiving side can aim them.
		packet.writeVector3(ply.fc.mainWeaponTransform.forward.x, ply.fc.mainWeaponTransform.forward.y, ply.fc.mainWeaponTransform.forward.z);
		packet.writeVector3(ply.fc.cannonTransform.forward.x, ply.fc.cannonTransform.forward.y, ply.fc.cannonTransform.forward.z);
		DataMgr.gameServer.sendPacket(packet);
	}

	public AudioSource stepSound;

	[HideInInspector]
	public Player ply;

	private float mCurMoveSpd;

	private float mCurDropSpd;

	private Vector3 mCurMoveDir = Vector3.forward;

	private float mSpecialSpd;

	private Vector3 mSpecialDir = Vector3.zero;

	private bool mLanded;

	private bool mJumping;

	private bool mSpecial;

	private float mSyncLastTimer;

	private MapDesc mMapDesc;

	private CharacterController mCharCtrler;
}
