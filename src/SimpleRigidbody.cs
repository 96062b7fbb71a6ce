/*
 * A thrown object that moves like Grenade: gravity, a linecast per frame, bounces off rigid hits,
 * and damping off non-rigid ones. It never reports to anything. onDead only stops it, and it
 * happens when its lifetime runs out or when a non-rigid hit comes in under 10 degrees of head-on.
 */
using UnityEngine;

public class SimpleRigidbody : MonoBehaviour
{
	public enum DeadType
	{
		LifeTime,
		Collide_All,
		Collide_Ground
	}

	// Objects Variables
	public Player thrower;

	// Explode Variables
	public int layer = -1;


	// Movement Variables
	public float gravity = 18;
	
	// Movement Variables
	public bool rotate = true;
	public bool rigid = true;
	
	public float maxLifeTime = 1.2f;
	public AudioSource bounceSound;
	

	// State Variables
	private bool alive = false;
	private bool stop = false;
	private float lifeTime = 0;

	private DeadType mDeadType = DeadType.LifeTime;

	// Misc Variables
	private Vector3 mCurVelocity = Vector3.zero;
	/// <summary>
	/// A mask of -1 has every bit set, so the linecast tests all layers. Unlike Grenade, the
	/// thrower is not excluded.
	/// </summary>
	private int mColMask = -1;
	
	// Initialization
	void Start()
	{
	}
	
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
		// If updateMovement already called onDead this frame, calling it again only clears the
		// same flags.
		if (lifeTime >= this.maxLifeTime)
		{
			this.onDead();
		}
	}

	void onDead()
	{
		alive = false;
		stop = true;
		
		mCurVelocity = Vector3.zero;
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

		if (Physics.Linecast(transform.position, transform.position + deltaMotion, out hit, this.mColMask))
		{

			if (this.mDeadType != DeadType.LifeTime)
			{

				this.onDead();
				
				return;
			}
			
			if (this.rigid)
			{
				// Mirrors the velocity about the surface normal and keeps 60% of its speed.
				Vector3 dir = Quaternion.FromToRotation(mCurVelocity * -1, hit.normal) * hit.normal;
				
				mCurVelocity = dir.normalized * mCurVelocity.magnitude * 0.6f;
				
				// A floor-like hit, where the normal's y outweighs x and z together, damps the
				// vertical speed by a further 30%, lifts the object 0.1 off the surface and plays
				// the bounce sound.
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
				
				// The result is 0 for a head-on hit and 0.99 for a 90 degree graze. Velocity is
				// scaled by it without changing direction.
				float factor = Vector3.Angle(hit.normal, unmirroredVelocity) * 0.011f;
				
				mCurVelocity *= factor;
				transform.position = hit.point + hit.normal * 0.1f;
				if (factor < 0.11f)
				{

					this.onDead();
					
					return;
				}
			}
		}
		else
		{
			this.transform.position += deltaMotion;
		}
	}
	
	// On call this will update the object's position based on a "thrown" vector
	public void shoot(Vector3 v)
	{
		// Resetting every state field lets the same object be thrown again after it has stopped.
		lifeTime = 0;
		alive = true;
		stop = false;
		mCurVelocity = v;
	}
}
