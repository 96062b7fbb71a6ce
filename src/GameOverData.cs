/// <summary>
/// The result of a match handed to the game-over popup; winner is a team id, 0 or less a draw.
/// </summary>
public class GameOverData
{
	public int winner;
	public int money;
	public int exp;
	public bool levelup;
}
