namespace VoxelSpace
{
	/// <summary>
	/// Social pages by their SubMenu.mode number (SubMenu.4.cs compares mode with Clan).
	/// </summary>
	public enum SocialPages
	{
		Clan = 9,
	}
}
