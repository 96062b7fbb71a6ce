/*
 * Spins its object at 30 degrees per second about the world X, Y or Z axis through its own
 * position, so it turns in place; a 0.5 s frame turns it 15 degrees.
 */
using UnityEngine;

[AddComponentMenu("TankLogic/RotationAxis")]
public class RotationAxis : MonoBehaviour {
	public enum Axis {X,Y,Z};
	public Axis axis=Axis.Y;
	
	void Start ()
	{
		
	}
	
	void Update ()
	{
		switch(axis)
		{
			case Axis.X:
				transform.RotateAround(transform.position,Vector3.right,Time.deltaTime * 30f);
				break;
			case Axis.Y:
				transform.RotateAround(transform.position,Vector3.up,Time.deltaTime * 30f);
				break;
			case Axis.Z:
				transform.RotateAround(transform.position,Vector3.forward,Time.deltaTime * 30f);
				break;
		}
	}
}
