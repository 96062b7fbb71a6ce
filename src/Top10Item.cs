/*
 * Holds one leaderboard row: player name, clan name, country and the kill, death, headshot, score
 * and rank figures.
 */
using UnityEngine;

public class Top10Item
{
    public string name=string.Empty;
    public string clanname=string.Empty;
    public string ctry=string.Empty;
    public int kills;
    public int death;
    public int headshot;
    public int score;
    public int rank;
}
