/// <summary>
/// How a player stands to another (GameMaster.checkPlayerTeam). Red is the enemy colour's name for
/// Enemy, so the score rows that test Red match enemies.
/// </summary>
public enum PlayerTeam
{
	Self,
	Friend,
	Enemy,
	Red = Enemy,
}
