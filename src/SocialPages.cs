namespace VoxelSpace
{
	/// <summary>
	/// Social pages by their SubMenu.mode number (SubMenu.Clan.cs compares mode with Clan).
	/// </summary>
	public enum SocialPages
	{
		Clan = 9,
	}
}
