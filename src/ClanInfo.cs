/*
 * Holds clan data: a member record with rank, level and online state, a base clan record that Room
 * also uses for its two sides, and a full Clan with member and request arrays plus win, lose and
 * draw counts.
 */
using UnityEngine;

public class ClanMember
{
	public int id;
	public int memRank;
	public bool online;
	public int level;
	public string name=string.Empty;
	public string ctry="zz";

}

public class ClanBase
{
	public int id;
	public int capacity=10;
	public int num;
	public int rank;
	public int leader;
	public long flag;
	public int score;
	public string name= string.Empty;

	/// <summary>
	/// Clears only id and name; capacity, num, rank, leader, flag and score keep their values.
	/// </summary>
	public virtual void reset()
	{
		id = 0;
		name = string.Empty;
	}
}

public class Clan : ClanBase
{
	public ClanMember[] members=null;
	public ClanRequest[] requests=null;
	public int win;
	public int lose;
	public int draw;

	public override void reset()
	{
		base.reset();
		members = null;
		requests = null;
	}
}
