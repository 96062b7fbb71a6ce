/*
 * On start, loads firstScene and then calls DataMgr.onResolutionChanged; that call runs before the
 * new scene is in place, because LoadScene finishes on the next frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[AddComponentMenu("TankLogic/ReloadScene")]
public class ReloadScene : MonoBehaviour
{
	public string firstScene=string.Empty;
	
	void Start () {
		SceneManager.LoadScene(firstScene);
		DataMgr.onResolutionChanged();
	}
}
