using UnityEngine;

/// <summary>
/// One line of the kill feed (GameUI.addKillInfo, KillsInfoFrame).
/// </summary>
public class KillInfo
{
	public string kname;
	public string dname;
	public HurtType type;
	public bool headshot;
	public int weapon;
	public int serialkill;
	public Color kcolor;
	public Color dcolor;
}
