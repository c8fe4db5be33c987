/// <summary>
/// The phase of a Finger: as Unity's TouchPhase, plus Waiting: lifted after a tap, waiting for a second tap.
/// </summary>
public enum Phase
{
	Began,
	Moved,
	Stationary,
	Ended,
	Waiting
}
