/*
 * Holds one weapon's stats. maskString joins tmpl, damage, firerate, speedrate, accurately,
 * maxbullet, aura, attackrange and item in that order with no separators, formatting floats with
 * the current culture.
 */
using UnityEngine;

public class Weapon
{
	public int tmpl;
	public string name=string.Empty;
	public float damage=25f;
	public float firerate=0.1f;
	public float speedrate=1f;
	public int accurately;
	public float attackrange=3000f;
	public int maxbullet=90;
	public int aura=-1;
	public int item=-1;
	public string mask= string.Empty;

	public string maskString {
		get {
			return string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}",tmpl,damage,firerate,speedrate,accurately,maxbullet,aura,attackrange,item);
		}
	}
}
