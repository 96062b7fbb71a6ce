/// <summary>
/// A card's static data (DataMgr.card); no field of it is read.
/// </summary>
public class Card
{
}
