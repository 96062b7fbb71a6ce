/// <summary>
/// What a map grid is for in the game; the logicType byte of a grid in the map file.
/// </summary>
public enum MapGridLogicType
{
	none = 0,
	respawn1 = 1,
	respawn2 = 2,
	random = 3,
	resource = 4,
	flag1 = 5,
	flag2 = 6,
	prop = 7,
}
