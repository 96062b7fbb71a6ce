/*
 * Keeps the player's account fields and options on one component and saves them as a JSON table in
 * the "autosave" file through DataMgr. read loads that table. When the file is missing or does not
 * parse, it builds defaults from the device and writes them straight back. clear blanks the fields
 * and deletes the file. Loading or defaulting the graphic rank also applies it to QualitySettings.
 */
using System;
using System.Collections;
using UnityEngine;

[AddComponentMenu("TankXml/ConfigParser")]
public class ConfigParser : MonoBehaviour
{
	private void Awake()
	{
	}

	public void read()
	{
		Hashtable settings = null;
		string json = DataMgr.readTextFileOnMobile("autosave");
		// settings is only assigned when the text is non-empty. A file that exists but fails to
		// parse therefore takes the default path and is overwritten by write.
		if (string.IsNullOrEmpty(json) || (settings = json.hashtableFromJson()) == null)
		{
			this.setDefaultScreenSize();
			this.setDefaultLanIndex();
			this.setDefaultGraphicLevel();
			this.setDefaultKeyBindings();
			this.write();
			return;
		}
		this.userID = settings.intValue("userID");
		this.userName = settings.stringValue("userName");
		this.userPass = settings.stringValue("userPass");
		this.userMail = settings.stringValue("userMail");
		this.showBlood = settings.boolValue("showBlood");
		this.showChat = settings.boolValue("showChat");
		this.verified = settings.boolValue("verified");
		this.soundVolume = settings.floatValue("soundVolume");
		this.musicVolume = settings.floatValue("musicVolume");
		this.sensitivity = settings.floatValue("sensitivity");
		this.graphicRank = settings.floatValue("graphicRank");
		this.lanIndex = settings.intValue("lanIndex");
		AudioListener.volume = this.soundVolume;
		// Rank steps of 0.2 map onto quality levels 0-5, so a saved 0.8 gives level 4. The rank is
		// then read back from the level Unity actually applied, which snaps it to a level that
		// exists.
		QualitySettings.SetQualityLevel((int)(5f * this.graphicRank), true);
		this.graphicRank = QualitySettings.GetQualityLevel() * 0.2f;
	}

	public void write()
	{
		DataMgr.writeTextFileOnMobile("autosave", new Hashtable
		{
			{
				"userID",
				this.userID
			},
			{
				"userName",
				this.userName
			},
			{
				"userPass",
				this.userPass
			},
			{
				"userMail",
				this.userMail
			},
			{
				"showBlood",
				this.showBlood
			},
			{
				"showChat",
				this.showChat
			},
			{
				"verified",
				this.verified
			},
			{
				"soundVolume",
				this.soundVolume
			},
			{
				"musicVolume",
				this.musicVolume
			},
			{
				"sensitivity",
				this.sensitivity
			},
			{
				"graphicRank",
				this.graphicRank
			},
			{
				"lanIndex",
				this.lanIndex
			}
		}.toJson());
	}

	public void clear()
	{
		this.userName = string.Empty;
		this.userPass = string.Empty;
		this.userMail = string.Empty;
		this.soundVolume = 1f;
		this.musicVolume = 1f;
		this.sensitivity = 1f;
		this.graphicRank = 1f;
		this.showBlood = true;
		this.showChat = true;
		this.verified = false;
		this.setDefaultLanIndex();
		// With the file gone, the next read takes the default path and recreates autosave.
		DataMgr.deleteTextFileOnMobile("autosave");
	}

	public void setDefaultKeyBindings()
	{
	}

	public void setKeyBinding(string name, KeyCode code, bool editable)
	{
	}

	public void setDefaultScreenSize()
	{
	}

	public void setScreenSize(int w, int h)
	{
	}

	public void setScreenMode(int mode)
	{
	}

	public void setDefaultGraphicLevel()
	{
		// systemMemorySize is in megabytes, so 1536 MB falls in the fourth tier: rank 0.8, quality
		// level 4.
		if (SystemInfo.systemMemorySize <= 512)
		{
			this.graphicRank = 0.2f;
		}
		else if (SystemInfo.systemMemorySize <= 768 && SystemInfo.systemMemorySize > 512)
		{
			this.graphicRank = 0.4f;
		}
		else if (SystemInfo.systemMemorySize <= 1024 && SystemInfo.systemMemorySize > 768)
		{
			this.graphicRank = 0.6f;
		}
		else if (SystemInfo.systemMemorySize <= 2048 && SystemInfo.systemMemorySize > 1024)
		{
			this.graphicRank = 0.8f;
		}
		else
		{
			this.graphicRank = 1f;
		}
		QualitySettings.SetQualityLevel((int)(5f * this.graphicRank), true);
		this.graphicRank = QualitySettings.GetQualityLevel() * 0.2f;
	}

	public void setDefaultLanIndex()
	{
		int index = 0;
		// The exact "ChineseSimplified" test must come before Contains("Chinese"), since that name
		// also contains "Chinese". Other Chinese variants get 1, Korean gets 3 and everything else
		// 0, matching DataMgr's en, tw, cn, kr order.
		if (Utility.systemLanguage.Equals("ChineseSimplified"))
		{
			index = 2;
		}
		else if (Utility.systemLanguage.Contains("Chinese"))
		{
			index = 1;
		}
		else if (Utility.systemLanguage.Equals("Korean"))
		{
			index = 3;
		}
		this.lanIndex = index;
	}

	public void setLanIndex(int index)
	{
		// The value also goes into DataMgr.cfg, the instance reloadLanguage reads, and the strings
		// reload at once. It is not saved to autosave here.
		this.lanIndex = index;
		DataMgr.cfg.lanIndex = index;
		DataMgr.reloadLanguage();
	}

	public string userName = string.Empty;

	public string userPass = string.Empty;

	public string userMail = string.Empty;

	public float soundVolume = 1f;

	public float musicVolume = 1f;

	public float sensitivity = 1f;

	public float graphicRank = 1f;

	public bool showBlood = true;

	public bool showChat = true;

	public int userID;

	public bool verified;

	/// <summary>
	/// Stays -1 until read or setDefaultLanIndex sets it; reloadLanguage treats any out-of-range
	/// index as 0.
	/// </summary>
	public int lanIndex = -1;
}
