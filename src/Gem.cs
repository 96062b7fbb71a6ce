/// <summary>
/// A gem's static data (DataMgr.gem): its level and the stats it adds.
/// </summary>
public class Gem
{
	public int level;
	public int hp;
	public int armor;
	public int damage;
}
