/*
 * Describes one game room: its limits, mode, scores, the two clans and the players keyed by id.
 * isTeamMatch and needFirstUI classify the modes. reset returns the match state to a fresh team
 * game, but keeps the room's name, level and version limits, host, devMask and ver.
 */
using System.Collections.Generic;

public class Room
{
    public int id;
    public int plyNum;
    public int maxNum;
    public int verLower;
    public int verUpper;
    public int minLvl=1;
    public int maxLvl=100;
    public int devMask;
    public int host;
    public int boss;
    public Mode mode;
    public SubMode subMode;
    public WeaponMode weapon;
    public Status status;
    public string name= string.Empty;
    public string pass= string.Empty;
    public int map;
    public float timeleft;
    public float timeToRestart;
    public int score1;
    public int score2;
    public ClanBase clan1 = new ClanBase();
    public ClanBase clan2 = new ClanBase();
    public Dictionary<int, PlayerBase> plys = new Dictionary<int, PlayerBase>();
	public int ver = 10605;

    public enum Mode
    {
        team=0,
        personal,
        bets,
        /// <summary>
        /// clan is set to 4, so boss is 5 and no member has the value 3.
        /// </summary>
        clan=4,
        boss,
    }

    public enum SubMode
    {
        kills=0,
        resource,
        survival,
        flag,
    }

    public enum Status
    {
        ready = 0,
        game,
        end,
        first_ui,
    }

    public enum WeaponMode
    {
        all=0,
        grenade,
        pistol,
        nogrenade,
        norifle
    }

    /// <summary>
    /// True for every mode except personal.
    /// </summary>
    public bool isTeamMatch()
	{
		return mode==Mode.team || mode==Mode.clan || mode==Mode.boss || mode==Mode.bets;
	}

    public bool needFirstUI()
    {
        return mode == Mode.boss || mode == Mode.clan || mode == Mode.bets;
    }

	public void reset()
	{
		id = 0;
        plyNum=0;
        maxNum = 0;
		mode = Mode.team;
		subMode = SubMode.kills;
		weapon = WeaponMode.all;
		status = Status.ready;
		map = 0;
		timeleft = 0;
		timeToRestart = 0;
		score1 = 0;
		score2 = 0;
        boss = 0;
		pass=string.Empty;
        // Each clan keeps every field except id and name through this reset.
        clan1.reset();
        clan2.reset();
        plys.Clear();
	}
}
