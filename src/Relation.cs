/// <summary>
/// The "relation" value of a friend entry in the HTTP data: 2 is an accepted friend, 0 none.
/// </summary>
public enum Relation
{
	none = 0,
	accepted = 2,
}
