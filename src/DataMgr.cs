using UnityEngine;

public class Patch
{
	public string key = string.Empty;

	public string md5 = string.Empty;
}

public class PropData
{
	public int tmpl;

	public int level;

	public string anim = string.Empty;

	public string type = string.Empty;

	public string localName = string.Empty;

	public string localDesc = string.Empty;

	public Texture2D icon1;

	public Texture2D icon2;

	public GameObject mesh;
}

public class MapDesc
{
	public string name = string.Empty;

	public string nameLoacted = string.Empty;

	public Texture2D image128;

	public AudioClip stepSound;
}

public class CacheRoomData
{
	public CacheRoomData()
	{
		this.roomID = 0;
		this.pass = string.Empty;
	}

	public CacheRoomData(int r, string s)
	{
		this.roomID = r;
		this.pass = s;
	}

	public void clear()
	{
		this.roomID = 0;
		this.pass = string.Empty;
	}

	public int roomID;

	public string pass = string.Empty;
}

public class Combine
{
	public int tmpl;

	public int level;

	public PropData target;

	public PropData[] items = new PropData[3];

	public int[] nums = new int[3];
}

public class AuraData
{
	public AuraData()
	{
	}

	public int id;

	public int tmpl;

	public string name;

	public Texture2D icon;

	public bool positive;
}

public class Saleable
{
	public int tmpl;

	public int sprice;

	public int mprice;
}

public class FlagShape
{
	public int tmpl;

	public int sprice;

	public int mprice;

	public int vip;

	public Texture2D tex;
}

public class FlagStyle
{
	public int tmpl;

	public int sprice;

	public int mprice;

	public int vip;

	public Texture2D tex;
}

public class FlagSigil
{
	public int tmpl;

	public int sprice;

	public int mprice;

	public int vip;

	public Texture2D tex;
}
