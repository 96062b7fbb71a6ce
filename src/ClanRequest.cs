/// <summary>
/// A pending request to join the player's clan (Clan.requests).
/// </summary>
public class ClanRequest
{
	public int id;
	public string name;
	public int level;
	public string ctry;
}
