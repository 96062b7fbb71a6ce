/// <summary>
/// Whether a map grid can be driven on; the type byte of a grid in the map file.
/// </summary>
public enum MapGridType
{
	normal = 0,
	unpassable = 1,
}
