/// <summary>
/// Draws the ping icon, but only on Repaint events while visible. It is gray when the server is
/// offline or ping is at least 2000; otherwise it is tinted from green toward red by ping divided
/// by DataMgr.worstPing, and GUI.color is restored to white afterwards.
/// </summary>
public class PingFrame : UIElement
{
	public PingFrame()
	{
	}

	public void onGUI()
	{
		if (!visible || UnityEngine.Event.current.type != UnityEngine.EventType.Repaint)
		{
			return;
		}
		float ping = DataMgr.gameServer.ping;
		if (!DataMgr.gameServer.online || ping >= 2000f)
		{
			UnityEngine.GUI.color = UnityEngine.Color.gray;
			UnityEngine.GUI.DrawTexture(rect, DataMgr.pingIcon, UnityEngine.ScaleMode.ScaleToFit);
			UnityEngine.GUI.color = UnityEngine.Color.white;
		}
		else
		{
			UnityEngine.GUI.color = UnityEngine.Color.Lerp(UnityEngine.Color.green, UnityEngine.Color.red, ping / DataMgr.worstPing);
			UnityEngine.GUI.DrawTexture(rect, DataMgr.pingIcon, UnityEngine.ScaleMode.ScaleToFit);
			UnityEngine.GUI.color = UnityEngine.Color.white;
		}
	}
}
