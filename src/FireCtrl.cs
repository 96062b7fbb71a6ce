/*
 * Drives a tank's turret and cannon aiming, shooting, grenade throws and melee attacks.
 * resetTransform must run first to find the body, turret, cannon and fire point under ply.ts. The
 * aim setters store a target angle and a per-frame step that Update applies, while the adjust
 * methods rotate directly. Shots are timed three ways: repeatShoot with updateFireInterval for
 * one-second fire, InvokeRepeating for AI and simulated fire, and Invoke chains for grenades and
 * melee hits. Projectiles, effects and damage all go through GameMaster.Instance, and onDead and
 * onRespawn reset the shared state and timers.
 */
using System;
using UnityEngine;

[AddComponentMenu("TankLogic/FireCtrl")]
public class FireCtrl : MonoBehaviour
{
	public float fireCDTime = 0;
	public float aimCostTime = 0;
	public AudioSource throwSound = null;

	public Player ply = null;

    public int numOneShoot = 1;

    #region 受保护的成员

    /// <summary>
    /// repeatShoot and onThrowGrenade each return at once while mFiring or mThrowing is set.
    /// </summary>
    protected bool mFiring = false;
	protected bool mThrowing = false;
	protected bool mCDing = false;

	protected float mFireTimer = 0;
	protected float mFireAngle = 0;

    /// <summary>
    /// Records when repeatShoot last started. MinValue means no shot yet, so the one-second check
    /// passes at once.
    /// </summary>
    private DateTime mShootTime = DateTime.MinValue;

    private Transform mCannon = null;
    private Transform mFirePoint = null;
    private Transform mMainWeapon = null;
    private Transform mTankBody = null;
    private Transform mHeader = null;

	#endregion

    /// <summary>
    /// Tracks the running cannon pitch in degrees from rest. adjustCannonDirection clamps it to
    /// plus or minus 30, updateAimRotation adds its steps to it, and cannonRotationRate reads it.
    /// </summary>
    private float mCannonRotLen = 0;

    /// <summary>
    /// True only when the body has a child named turret. Otherwise faketurret is used, and
    /// setAimDirection and adjustAimDirection leave it alone.
    /// </summary>
    private bool mTurretRotable = false;

    private Vector3 mBodyInitPos = Vector3.zero;
    private Vector3 mTurretInitPos = Vector3.zero;
    private Quaternion mBodyInitRot = Quaternion.identity;
    private Quaternion mTurretInitRot = Quaternion.identity;

    private int mFireIndex = 0;
    private int mThrowingID = 0;

    private Weapon mWeapon = null;


    /// <summary>
    /// These hold the remaining yaw and pitch and their per-frame steps. A step is 2% of the angle
    /// at the time it was set, so a non-immediate aim finishes in about 50 frames.
    /// </summary>
    private float mAimRotationAngle = 0;
    private float mAimRotationAngleDelta = 0; 
    private float mCanRotationAngle = 0;
    private float mCanRotationAngleDelta = 0;

    private Player mTarget = null;

    private void Awake()
    {
    }

    // Use this for initialization
	void Start () {
		mFiring = false;
		mThrowing = false;
		mCDing = false;

		mFireTimer = 0;
		mFireAngle = 0;

		mShootTime = DateTime.MinValue;
	}


    // Update is called once per frame
    void Update()
    {
        // Aiming runs before fire timing, so a shot this frame uses the fire point's updated
        // orientation.
        updateAimRotation();
        updateFireInterval();
    }

	public void setWeapon(int tmpl)
	{
		mWeapon = DataMgr.weapon(tmpl);
	}


    #region Weapon methods

    public Weapon currWeapon
    {
        get 
        {
            return mWeapon;
        }
    }

    /// <summary>
    /// 检查武器配置信息
    /// </summary>
    /// <returns></returns>
    public bool checkWeapons() 
    {
        return true;
    }

    /// <summary>
    /// 装载子弹, 武器攻击强度需要调用
    /// </summary>
    public void reload()
    {

    }

    /// <summary>
    /// 坦克主炮台节点
    /// </summary>
    public Transform mainWeaponTransform 
    {
        get 
        {
            return mMainWeapon;
        }
    }

    /// <summary>
    /// 坦克炮管节点
    /// </summary>
    public Transform cannonTransform 
    {
        get 
        {
            return mCannon;
        }
    }

    public Transform firePoint
    {
        get 
        {
            return mFirePoint;
        }
    }

    /// <summary>
	/// 重置坦克身体转动节点
	/// </summary>
	public void resetTransform(Transform body, Transform mainWeapon, string weaponType)
	{
        // Finds body, turret, cannon and firepoint by name under ply.ts, so ply must be set first.
        // A disabled convex MeshCollider is added to the turret, and the body and turret local
        // poses are saved for onRespawn.
        mTankBody = ply.ts.Find("body");
		mMainWeapon = mTankBody.Find("turret");
		// mTurretRotable records whether turret was found before the faketurret lookup replaces
		// the reference.
		mMainWeapon = (mTurretRotable = mMainWeapon != null) ? mMainWeapon : mTankBody.Find("faketurret");
		mCannon = mMainWeapon.Find("cannon");
		mFirePoint = mCannon.Find("firepoint");

        MeshCollider mc = mMainWeapon.gameObject.AddComponent<MeshCollider>();
        mc.convex = true;

        mc.enabled = false;
		mShootTime = DateTime.MinValue;

        mBodyInitPos = mTankBody.localPosition;
        mBodyInitRot = mTankBody.localRotation;

        mTurretInitPos = mMainWeapon.localPosition;
        mTurretInitRot = mMainWeapon.localRotation;
        
    }

    /// <summary>
    /// Applies one step per frame of the pending yaw and pitch. When the remaining angle is no
    /// larger than the step, the exact remainder is applied and the pending angle is zeroed, so
    /// nothing overshoots. Comparing squares handles negative angles: a remainder of 10 with a step
    /// of 4 turns by 4, 4 and then 2.
    /// </summary>
    private void updateAimRotation() 
    {
        if (mAimRotationAngle != 0)
        {
            float step = mAimRotationAngleDelta;
            if (mAimRotationAngle * mAimRotationAngle <= step * step)
            {
                step = mAimRotationAngle;
                mAimRotationAngle = 0;
                mMainWeapon.Rotate(Vector3.up * step);
            }
            else
            {
                mAimRotationAngle = mAimRotationAngle - step;
                mMainWeapon.Rotate(Vector3.up * step);
            }

        }

        if (mCanRotationAngle != 0)
        {
            float step = mCanRotationAngleDelta;
            if (mCanRotationAngle * mCanRotationAngle <= step * step)
            {
                step = mCanRotationAngle;
                mCanRotationAngle = 0;
                mCannon.Rotate(Vector3.left * step);
                mCannonRotLen += step;
            }
            else
            {
                mCanRotationAngle = mCanRotationAngle - step;
                mCannon.Rotate(Vector3.left * step);
                mCannonRotLen += step;
            }

        }
    }

    /// <summary>
    /// 恢复炮管方向
    /// </summary>
    public void resetCannonDirection(bool immediately = false)
    {
        setCannonDirection(mMainWeapon.forward, immediately);
    } 

    /// <summary>
    /// 设置炮管锁定方向
    /// </summary>
    /// <param name="dir">方向</param>
	public void setCannonDirection(Vector3 dir, bool immediately = false)
	{
        // Works in the cannon's local space: the sideways part is dropped and z is made positive,
        // so only local y decides the sign. The angle is measured from the cannon's current
        // forward and replaces any pending pitch. Local (0, 1, 1) gives +45 degrees.
        dir = mCannon.InverseTransformDirection(dir);

        bool forward = dir.y > 0f; 
        dir.x = 0;
        dir.z = Mathf.Abs(dir.z);

        mCanRotationAngle = Vector3.Angle(Vector3.forward, dir.normalized);
        mCanRotationAngle = forward ? mCanRotationAngle : mCanRotationAngle * -1;
        mCanRotationAngleDelta = immediately ? mCanRotationAngle : mCanRotationAngle * 0.02f;
	}

    /// <summary> 
    /// 设置轮廓中心锁定方向
    /// </summary>
    /// <param name="dir">方向</param>
	public void setAimDirection(Vector3 dir, bool immediately = false)
	{
        if (!mTurretRotable  )
        { 
            return;
        } 

        dir = mMainWeapon.InverseTransformDirection(dir); 

        // Flattens the direction onto the turret's local horizontal plane and measures its angle
        // from the turret's forward. Positive local x gives a positive yaw about up, which
        // replaces any pending yaw.
        bool forward = dir.x > 0f; 
        dir.y = 0; 
        dir = mMainWeapon.TransformDirection(dir);

        mAimRotationAngle = Vector3.Angle(mMainWeapon.forward, dir.normalized);
        mAimRotationAngle = forward ? mAimRotationAngle : mAimRotationAngle * -1;
        mAimRotationAngleDelta = immediately ? mAimRotationAngle : mAimRotationAngle * 0.02f;
	}

    /// <summary>
	/// 调整轮廓方向偏移量
	/// </summary>
	/// <param name="offset"></param>
	public void adjustAimDirection(float offset)
	{
        if (!this.enabled || !mTurretRotable) { 

			return;
		}

        // Offsets are scaled by DataMgr.sensitivity times 0.2, so a sensitivity of 5 passes them
        // through unchanged.
        offset *= DataMgr.sensitivity * 0.2f; 

        mMainWeapon.Rotate(Vector3.up * offset);
	}

    /// <summary>
	/// 调整炮管俯仰方向偏移量
	/// </summary>
	/// <param name="offset"></param>
	public void adjustCannonDirection(float offset)
	{
		if (!this.enabled) { 

            return;
        }

        offset *= DataMgr.sensitivity * 0.2f; 

        // Example of the plus or minus 30 clamp: at 25, an offset of 10 is cut to 5. At 30, a
        // further positive offset becomes 0 and the method returns early.
        float angle = 30;
        float len = mCannonRotLen;
        len += offset;
        
        if (len > angle) 
        {
            offset = angle - mCannonRotLen;
        }
        else if ( len < -angle) 
        {
            offset = -angle - mCannonRotLen;
        }

        if (offset * offset == 0f) { 
            return;
        }

        mCannonRotLen += offset;
        mCannon.Rotate(Vector3.left * offset);
	}

    /// <summary>
    /// 炮台相对于炮身的旋转角度
    /// </summary>
    public float cannonRotationRate
    {
        get 
        {
            // Maps pitch to -1..1 with the sign flipped, so mCannonRotLen 15 gives -0.5.
            return mCannonRotLen / 30f * -1;
        }
    }

    public void showWeaponObject(bool visible)
    {

    } 

    #endregion

    public Weapon weapon 
    {
        get 
        {
            return mWeapon;
        }
    }

	#region 公有方法开火射击方法

	public void fire()
	{    
	}

    public void shootContinued()
    {
    }

    // 查询当前是否正在发射子弹
    public bool isFiring()
	{
		return mFiring;
	}

	#endregion

	/// <summary>
	/// 查询当前是否处于投掷冷却状态
	/// </summary>
	public bool cding()
	{
		return mCDing;
	}

	/// <summary>
	/// 处理玩家死亡事件
	/// </summary>
	public void onDead()
	{
		//开火状态恢复
		mFiring = false;
		
		//投掷状态恢复
		if (mThrowing) onThrowGrenadeEnd();
		
		//冷却状态恢复
		mCDing = false;
		
		mFireTimer = 0;
		mFireIndex = 0;    		    
        mCannonRotLen = 0;
		mShootTime = DateTime.MinValue; 

        // Stopping simulated fire returns the animation to aim. The cancels then drop every
        // pending Invoke and coroutine on this component, including grenade and melee steps.
        simulateRepeatShoot(false); 

	    CancelInvoke();
        StopAllCoroutines();
	}

    /// <summary>
    /// 恢复炮台状态
    /// </summary>
    public void onRespawn() {

        // Expects the turret to have a collider, such as the MeshCollider from resetTransform. The
        // saved poses are restored, then the turret and cannon rotations are set to identity,
        // which matches mCannonRotLen 0.
        Destroy(mMainWeapon.GetComponent<Rigidbody>());
        mMainWeapon.GetComponent<Collider>().enabled = false;

        //开火状态恢复
        mFireIndex = 0;
        mCannonRotLen = 0;
        mShootTime = DateTime.MinValue;

        mTankBody.localPosition = mBodyInitPos;
        mTankBody.localRotation = mBodyInitRot;

        mMainWeapon.localPosition = mTurretInitPos;
        mMainWeapon.localRotation = mTurretInitRot;

        mMainWeapon.localRotation = Quaternion.identity;
        mCannon.localRotation = Quaternion.identity;

        CancelInvoke();
    }

	public void	setAimRotation(Quaternion r)
	{
		mFirePoint.rotation = r;
	}

    #region Fire by target position

    public void simulateFireByTargetPosition(Vector3 tp) 
    { 
    }

    public void fireByTargetPosition() 
    { 
    } 

    #endregion

    #region AI method

    public void fireByDirectionAI()
    {
        // Fires from the fire point along its current forward.
        GameMaster.Instance.playShootFireEffect(ply);
        GameMaster.Instance.onFireMissile(ply, mFirePoint.position, mFirePoint.forward);
    }

    public void shootByAI()
    {
        ply.anim.setShoot();
        // The first AI shot comes after 0.01 s, then one per second until onShootByAIEnd. The
        // method is looked up by its name string.
        InvokeRepeating("onShootByAI", 0.01f, 1);
    }


    private void onShootByAI()
    {
        fireByDirectionAI();
    }

    public void onShootByAIEnd() 
    {
        // For the main player, the fire started by repeatShoot is ended instead.
        if (ply != DataMgr.mainPlayer)
        {
            CancelInvoke("onShootByAI");
        }
        else
        {
            cancelRepeatShoot();

        }

        ply.anim.setAim();
    }

    #endregion

	// 射击
    public void repeatShoot() 
    {
		//发射过程中,取消重复射击
		if (mFiring ||
            !this.enabled ||
         mThrowing ||
         !ply.shootable) 
		{
            return;
		}
        
        //开火状态必须间隔一秒钟
        if ((DateTime.Now - mShootTime).TotalSeconds < 1)
        {
            return;
        }
        mFiring = true;
        mFireTimer = 0;
        mFireIndex = 0;

        //上一次作战时间
        mShootTime = DateTime.Now;

        // The first shot fires at once, and updateFireInterval fires the next ones.
        GameMaster.Instance.playShootFireEffect(ply);
        GameMaster.Instance.onFireMissile(ply, mFirePoint.position, mFirePoint.forward);

        mFireIndex++;
    }

    /// <summary>
    /// 更新当前开火间隔
    /// </summary>
    private void updateFireInterval() 
    {
		//当前没有射击处于开火状态,不进行任何动作
		if (!mFiring || !this.enabled) 
		{
			return;
		}

		// Adds up frame time and fires once it reaches 1 s, then resets to 0 and drops any excess.
		// With 0.3 s frames, shots come at 1.2 s, 2.4 s and so on.
		mFireTimer += Time.deltaTime;

		//1秒发射一次
		if (mFireTimer < 1f) 
		{
			return;
		}

        mFireTimer = 0;
        mFireIndex++;

        GameMaster.Instance.playShootFireEffect(ply);
        GameMaster.Instance.onFireMissile(ply, mFirePoint.position, mFirePoint.forward);         
    }

    /// <summary>
    /// 狙击炮的特殊处理
    /// </summary>
    private void cancelRepeatShootUsingAWPCannon()
    {
        mFireIndex = 0;

        if (!mFiring)
        {
            return;
        }

        onRepeatShootEnd();
    }

    // 取消重复开火
	public void cancelRepeatShoot()
	{
		// The fire index is always reset, but the end handling runs only if a burst was active.
		mFireIndex = 0;
		
		if (!mFiring)
		{
			return;
		}
		
		onRepeatShootEnd();
	}
	
    /// <summary>
    /// 取消重复开火
    /// </summary>
    private void onRepeatShootEnd() 
    {
		mFiring = false;
        ply.anim.setAim();

        GameMaster.Instance.onShootState(this.transform, true, false);
    }

    #region 投掷手雷

    // 投掷手雷
    public void onThrowGrenade(int grenadeID)
    {
        //射击状态或者投掷冷却中时,不允许投掷手雷
        if (mFiring ||
            !this.enabled ||
            mThrowing ||
            !ply.throwable)
        {
            return;
        }

        mThrowing = true;
        mThrowingID = grenadeID;

        // Hides the turret and plays the sound and throw animation now. The grenade goes to
        // GameMaster 0.2 s later, and 0.4 s after that onThrowGrenadeEnd clears mThrowing, so
        // firing is blocked for about 0.6 s. throwSound must be assigned.
        throwAnimationPlay(true);
        GameMaster.Instance.onShootState(this.transform, false, true);  

        this.Invoke("onThrowGrenadeImpl", 0.2f);
    }


    private void onThrowGrenadeImpl()
    {
        // Passes the current cannon pitch along with the grenade id.
        GameMaster.Instance.onThrowAGrenade(ply, mHeader, mCannonRotLen, mThrowingID);

        this.Invoke("onThrowGrenadeEnd", 0.4f);
    }

    /// <summary>
    /// 完成投掷手雷
    /// </summary>
    private void onThrowGrenadeEnd()
    {
        mThrowing = false; 

        throwAnimationPlay(false);
        GameMaster.Instance.onShootState(this.transform, false, false);
    }

    #endregion

    /// <summary>
    /// 玩家离开游戏
    /// </summary>
    public void onPlayerDestroy()
    {

    }

    /// <summary>
    /// 扔手雷、扔残骸动作
    /// </summary>
    public void throwAnimationPlay(bool isStart)
    {
        if (isStart)
        {
            mMainWeapon.GetComponent<Renderer>().enabled = false;
            throwSound.Play();

            ply.anim.setThrow();
        }
        else
        {
            mMainWeapon.GetComponent<Renderer>().enabled = true;
        }
    }

    public void simulateRepeatShoot(bool isStart) 
    {
        if (isStart)    
        {
            mFireIndex = 0;
            ply.anim.setShoot();

            // Other weapons fire every mWeapon.firerate seconds, so setWeapon must have run. A
            // cannon fires one shot and has nothing to cancel when stopped.
            if (!DataMgr.isUsingCannon(ply))
            {
                InvokeRepeating("simulateRepeatShootImpl", 0.001f, mWeapon.firerate);
            }
            else
            {
                fireMissile();
            }
        }
        else 
        {
            mFireIndex = 0;
            ply.anim.setAim();

            if (!DataMgr.isUsingCannon(ply))
            {
                CancelInvoke("simulateRepeatShootImpl");
            }
        }
    }

    private void simulateRepeatShootImpl()
    {
        mFireIndex++;
        fireMissile();
    }

    private void fireMissile()
    {
        // The default shot leaves one unit above the player origin along its forward. The main
        // player aims at whatever the camera-centre ray hits within 3000 units on layer mask 1, or
        // at a point 5 units along the ray on a miss. A player with usefireray uses its own ray
        // the same way. Either case fires from the fire point toward that point.
        Vector3 _fireDir = ply.ts.forward;
        Vector3 _firePoint = ply.ts.position + Vector3.up;

        if(ply.ts == DataMgr.mainPlayer.ts)
        {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(DataMgr.screenCenter);
            Vector3 hitPoint;

            if (Physics.Raycast(ray, out hit, 3000, 1))
            {
                hitPoint = hit.point;
            }
            else
            {
                hitPoint = ray.origin + ray.direction.normalized * 5;
            }

            _fireDir = (hitPoint - mFirePoint.position).normalized;
            _firePoint = mFirePoint.position;
        }
        else if (ply.usefireray)
        {
            RaycastHit hit;
            Ray ray = ply.fireray;
            Vector3 hitPoint;

            if (Physics.Raycast(ray, out hit, 3000, 1))
            {
                hitPoint = hit.point;
            }
            else
            {
                hitPoint = ray.origin + ray.direction.normalized * 5;
            }

            _fireDir = (hitPoint - mFirePoint.position).normalized;
            _firePoint = mFirePoint.position;
        }

        GameMaster.Instance.playShootFireEffect(ply);
        GameMaster.Instance.onFireMissile(ply, _firePoint, _fireDir);
    }

    #region 近战武器射击

    public void startAttackByMeleeWeapon(Player tar)
    {
        mTarget = tar;

        // Cancels the previous melee schedule so repeated calls don't stack. The first swing comes
        // after 0.01 s and then one per second, each dealing 1 damage 0.1 s after the animation
        // starts unless the target is dead.
        stopAttackByMeleeWeapon();
        InvokeRepeating("attackByMeleeWeaponImpl", 0.01f, 1);
    }

    public void stopAttackByMeleeWeapon()
    {
        CancelInvoke("makeHurtByMeleeWeapon");
        CancelInvoke("attackByMeleeWeaponImpl");
    }

    private void attackByMeleeWeaponImpl()
    {
        ply.anim.playAttack();
        Invoke("makeHurtByMeleeWeapon", 0.1f);
    }

    private void makeHurtByMeleeWeapon()
    {
        if (!mTarget.gd.dead)
        {
            mTarget.gd.onDamaged(ply.ts, 1, HurtType.System, 0, false);
        }
    } 

    #endregion
}
