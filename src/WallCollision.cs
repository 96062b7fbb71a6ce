/// <summary>
/// The eight wall-contact probes of a tank (index of Player.collisions, CollisionDetector.index):
/// 0-1 front, 2-3 back, 4-5 left side, 6-7 right side. Max is the count.
/// </summary>
public enum WallCollision
{
	FrontLeft = 0,
	FrontRight = 1,
	BackLeft = 2,
	BackRight = 3,
	LeftFront = 4,
	LeftBack = 5,
	RightFront = 6,
	RightBack = 7,
	Max = 8,
}
