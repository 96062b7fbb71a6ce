/// <summary>
/// Anchor point of a rect: a corner, the middle of a side, or the centre. None places a rect at
/// its plain offset from the screen's top-left corner.
/// </summary>
public enum GUIAlign
{
	None,
	Left,
	Right,
	Top,
	Bottom,
	Center,
	LeftTop,
	RightTop,
	LeftBottom,
	RightBottom,
}
