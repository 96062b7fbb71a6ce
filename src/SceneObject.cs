using UnityEngine;

/// <summary>
/// A server-created object in a match (GameMaster.createSceneObject); group is its team.
/// </summary>
public class SceneObject
{
	public int id;
	public int tmpl;
	public Transform ts;
	public int owner;
	public int group;
}
