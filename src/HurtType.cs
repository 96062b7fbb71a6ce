/// <summary>
/// Cause of damage or death; goes on the wire as an Int8 (USER_PLY_DEATH).
/// </summary>
public enum HurtType
{
	Weapon = 0,
	Grenade = 1,
	System = 2,
	Self = 3,
}
