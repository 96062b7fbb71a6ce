/// <summary>
/// Covers the whole screen with a black texture, then shows two centered red message boxes stacked
/// vertically, so nothing else on screen is visible behind them.
/// </summary>
[UnityEngine.AddComponentMenu("UIScript/FirstMenu")]
public class FirstMenu : UnityEngine.MonoBehaviour {

	void Start () {
	
	}

	void OnGUI()
	{
		UnityEngine.GUI.color = UnityEngine.Color.black;
		UnityEngine.GUI.DrawTexture(DataMgr.screenRect, DataMgr.blackBack);
		UnityEngine.GUI.color = UnityEngine.Color.white;

		// The red text color is written to the shared static style and stays set after this call.
		DataMgr.boxStyle.normal.textColor = UnityEngine.Color.red;

		UnityEngine.GUI.Box(Rector.scaleRect(0, 0, 512, 64, GUIAlign.Center), "ERROR : Illegal Client", DataMgr.boxStyle);

		UnityEngine.GUI.Box(Rector.scaleRect(0, 66, 512, 64, GUIAlign.Center), "被損壞的客戶端！請重新安裝！", DataMgr.boxStyle);
	}
}
