/*
 * Sits idle until shoot sets a velocity. Each frame it then adds gravity and linecasts along the
 * step it is about to take, and it moves, bounces or stops. It explodes when its lifetime reaches
 * maxLifeTime, on any hit when explodeType is not LifeTime, or on a near head-on hit when rigid is
 * off. onExplode halts it and passes it to GameMaster.Instance.onGrenadeExplode.
 */
using UnityEngine;

[AddComponentMenu("TankLogic/Grenade")]
public class Grenade : MonoBehaviour
{
	public enum ExplodeType
	{
		LifeTime,
		Collide_All,
		Collide_Ground
	}

	// Objects Variables
	public Player thrower;
	public ExplodeType explodeType = ExplodeType.LifeTime;
	public CacheObject cacheObj;

	// Explode Variables
	public int layer = -1;

	// Movement Variables
	public float gravity = 18;
	public int tmpl = 5000; //手榴弹

	// Movement Variables
	public bool rotate = true;
	public bool rigid = true;

	public float maxLifeTime = 1.2f;
	public AudioSource bounceSound;

	public RaycastHit hitDetails;

	// State Variables
	private bool alive = false;
	private bool stop = false;
	private float lifeTime = 0;

	// Misc Variables
	private Vector3 mCurVelocity = Vector3.zero;
	private int mColMask = -1;

	// Initialization
	void Start()
	{
		this.mColMask = -1060869;
	}
	
	// Update Grenade
	void Update()
	{
		if (! alive)
		{
			return;
		}

		// Move
		updateMovement();

		// Check lifetime
		lifeTime += Time.deltaTime;
		// alive is checked again because updateMovement may already have exploded the grenade this
		// frame, and it would otherwise be reported twice.
		if (alive && lifeTime >= this.maxLifeTime)
		{
			this.onExplode();
		}
	}

	void onExplode()
	{
		alive = false;
		stop = true;

		mCurVelocity = Vector3.zero;

		GameMaster.Instance.onGrenadeExplode(this);
	}

	// Update Movements
	void updateMovement()
	{
		if (this.rotate)
		{
			this.transform.RotateAround(this.transform.position, this.transform.right, 1);
		}
		
		if (stop)
		{
			return;
		}
		
		// Gravity...
		mCurVelocity.y -= this.gravity * Time.deltaTime;
		
		Vector3 deltaMotion = mCurVelocity * Time.deltaTime;

		RaycastHit hit;

		// A hit on thrower.ts counts as no hit, so the grenade moves on through it.
		if (Physics.Linecast(transform.position, transform.position + deltaMotion, out hit, this.mColMask) && hit.transform != this.thrower.ts)
		{
			if (this.explodeType != ExplodeType.LifeTime)
			{
				this.hitDetails = hit;
				
				this.onExplode();
				
				return;
			}
			
			if (this.rigid)
			{
				// Rotating the normal by the turn that takes the reversed velocity onto it mirrors
				// the velocity about the normal. For example, (1,-1,0) against normal (0,1,0)
				// comes out as (1,1,0), and its speed is then cut to 60%.
				Vector3 dir = Quaternion.FromToRotation(mCurVelocity * -1, hit.normal) * hit.normal;
				
				mCurVelocity = dir.normalized * mCurVelocity.magnitude * 0.6f;
				
				if (Mathf.Abs(hit.normal.y) > Mathf.Abs(hit.normal.x) + Mathf.Abs(hit.normal.z))
				{
					mCurVelocity.y *= 0.7f;
					transform.position = hit.point + hit.normal * 0.1f;
					if (bounceSound)
					{
						bounceSound.Play();
					}
				}
			}
			else
			{
				Vector3 unmirroredVelocity = mCurVelocity * -1;
				
				// The angle is 0 to 180 degrees, so a head-on hit gives 0 and explodes, and a 90
				// degree graze keeps 99% of the speed. The threshold of 0.11 means any angle under
				// 10 degrees explodes.
				float factor = Vector3.Angle(hit.normal, unmirroredVelocity) * 0.011f;
				
				mCurVelocity *= factor;
				transform.position = hit.point + hit.normal * 0.1f;
				if (factor < 0.11f)
				{
					this.hitDetails = hit;
					
					this.onExplode();
					
					return;
				}
			}
		}
		else
		{
			this.transform.position += deltaMotion;
		}
	}
	
	// On call this will update the grenades position based on a "thrown" vector
	public void shoot(Vector3 v)
	{
		lifeTime = 0;
		alive = true;
		stop = false;
		mCurVelocity = v;
	}
}
