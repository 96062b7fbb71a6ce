/// <summary>
/// Holds one game server entry: address, port, version code, key and display strings.
/// </summary>
public class GameSvr
{
	public string ip;
	public int port;
	public int verCode;
	public string key;
	public string num;
	public string name;
	public string ping;
}
