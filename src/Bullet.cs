/// <summary>
/// A bullet's static data (DataMgr.bullet): chances of its special effects and their strength.
/// </summary>
public class Bullet
{
	public int critical_rate;
	public int critical_damage;
	public int vempiric_rate;
	public int vempiric_hp;
	public int penetration_rate;
	public int penetration_armor;
	public int aura1_rate;
	public int aura1_tmpl;
}
