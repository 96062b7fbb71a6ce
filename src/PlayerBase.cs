/// <summary>
/// A member of a room (Room.plys), filled from the room packets; mbet/sbet only in bets rooms.
/// </summary>
public class PlayerBase
{
	public int id;
	public int teamid;
	public string name;
	public string ctry;
	public bool ready;
	public int vip;
	public int mbet;
	public int sbet;
}
