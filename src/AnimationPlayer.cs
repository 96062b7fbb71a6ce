/*
 * Defines a base component of empty virtual animation hooks for movement, combat, hurt and death
 * states. Callers can invoke any hook without a check, and a subclass overrides only the ones it
 * needs. It also holds a player, a neck and a prop transform for subclasses to use.
 */
using UnityEngine;

public class AnimationPlayer : MonoBehaviour
{
	public Player ply;
	public Transform neck;
	public Transform prop1;

	public virtual void playAttack()
	{
	}

	public virtual void setMoveSpeed(float spd)
	{
	}

	public virtual void setRun()
	{
	}
		
	public virtual void setJump()
	{
	}

	public virtual void setStop()
	{
	}

	public virtual void setAim()
	{
	}

	public virtual void setShoot()
	{
	}

	public virtual void setThrow()
	{
	}

	public virtual void setFeignDeath()
	{
	}

	public virtual void setHurt()
	{
	}

	public virtual void setPrefix(string str)
	{
	}
	public virtual void setAnimStop(bool stop)
	{
	}

	public virtual void setIdle()
	{
	}

	public virtual void setDeath()
	{
	}

	public virtual void setDeath1()
	{
	}

	public virtual void setDeath2()
	{
	}
}
