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
		Hashtable hashtable = null;
		string value = DataMgr.readTextFileOnMobile("autosave");
		if (string.IsNullOrEmpty(value) || (hashtable = value.hashtableFromJson()) == null)
		{
			this.setDefaultScreenSize();
			this.setDefaultLanIndex();
			this.setDefaultGraphicLevel();
			this.setDefaultKeyBindings();
			this.write();
			return;
		}
		this.userID = hashtable.intValue("userID");
		this.userName = hashtable.stringValue("userName");
		this.userPass = hashtable.stringValue("userPass");
		this.userMail = hashtable.stringValue("userMail");
		this.showBlood = hashtable.boolValue("showBlood");
		this.showChat = hashtable.boolValue("showChat");
		this.verified = hashtable.boolValue("verified");
		this.soundVolume = hashtable.floatValue("soundVolume");
		this.musicVolume = hashtable.floatValue("musicVolume");
		this.sensitivity = hashtable.floatValue("sensitivity");
		this.graphicRank = hashtable.floatValue("graphicRank");
		this.lanIndex = hashtable.intValue("lanIndex");
		AudioListener.volume = this.soundVolume;
		QualitySettings.SetQualityLevel((int)(5f * this.graphicRank), true);
		this.graphicRank = (float)QualitySettings.GetQualityLevel() * 0.2f;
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
		this.graphicRank = (float)QualitySettings.GetQualityLevel() * 0.2f;
	}

	public void setDefaultLanIndex()
	{
		int num = 0;
		if (Utility.systemLanguage.Equals("ChineseSimplified"))
		{
			num = 2;
		}
		else if (Utility.systemLanguage.Contains("Chinese"))
		{
			num = 1;
		}
		else if (Utility.systemLanguage.Equals("Korean"))
		{
			num = 3;
		}
		this.lanIndex = num;
	}

	public void setLanIndex(int index)
	{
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

	public int lanIndex = -1;
}
