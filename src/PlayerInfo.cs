/*
 * Holds a player's tank template stats and networked account data. PlayerTmpl stores speed next to
 * a masked copy and checks the pair on every read; on a mismatch it calls DataMgr.onDataBroken and
 * returns 0. PlayerNetData bundles the player's room, clan and template with a table of relations
 * keyed by name.
 */
using UnityEngine;
using System.Collections;

public class PlayerTmpl
{
	public int tmpl;
	/// <summary>
	/// mSpeed and mSpeedMask must always be written together, through the setter or reset, or the
	/// next read reports broken data.
	/// </summary>
	private float mSpeed=4f;
	private float mSpeedMask = Utility.maskValue(4f);
	public float speed {
		get {
			if(!Utility.checkMaskedValue(mSpeed,mSpeedMask)) {
				DataMgr.onDataBroken();
				return 0f;
			}
			return mSpeed;
		}
		set {
			mSpeed = value;
			mSpeedMask = Utility.maskValue(mSpeed);
		}
	}

	public float health=100;
	public float maxHealth=100;
	public float armor;
	public float damage;
	public int[] props=new int[10];

	public void reset()
	{
		tmpl = 0;
		health = 100;
		maxHealth = 100;
		armor = 0;
		damage = 0;
		mSpeed = 4f;
		mSpeedMask = Utility.maskValue(4f);
	}
}

public class PlayerNetData
{
	public int id;
	public int team;
	public int playerNum;
	public int roomNum;
	public int verify;
	public int money;
	public int mi;
	public int kills;
	public int vip;
	public int exp;
	public int maxExp=1;
	public int level=1;
	public int bagCapacity=10;//bag
	public bool bagPass;
	public bool bagLocked;
	public string name=string.Empty;
	public string pass=string.Empty;
	public string mail=string.Empty;
	public string country="zz";
	public Clan clan = new Clan();
	public ClanMember clanMember=null;
	public Room room = new Room();
	public PlayerTmpl tmpl = new PlayerTmpl();
	public Hashtable relations = new Hashtable();
	public Hashtable clanmems = new Hashtable();	//members

	/// <summary>
	/// Only team, room and template are reset; id, money, name, clan and relations keep their
	/// values.
	/// </summary>
	public void reset()
	{
		team = 0;
		room.reset();
		tmpl.reset();
	}

	/// <summary>
	/// Scans every relation entry for a matching "id", because the table is keyed by name; the
	/// string overloads look the key up directly.
	/// </summary>
	public bool hasRelation(int plyid)
	{
		foreach(Hashtable m in relations.Values) {
			if(m.intValue("id")==plyid) {
				return true;
			}
		}

		return false;
	}

	public bool hasRelation(string name)
	{
		return relations.ContainsKey(name);
	}

	public bool isFriend(int plyid)
	{
		foreach(Hashtable m in relations.Values) {
			// An entry counts as a friend only when its "relation" value equals Relation.accepted.
			if(m.intValue("id")==plyid &&  m.intValue("relation")==(int)Relation.accepted) {
				return true;
			}
		}

		return false;
	}

	public bool isFriend(string name)
	{
		return relations.ContainsKey(name) && 
			(relations[name] as Hashtable).intValue("relation") == (int)Relation.accepted;
	}
}
