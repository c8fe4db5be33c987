// Where a limb sits on the body (LimbChain classifies it; Limb compares limbs by the distance between these values,
// so each runs in order across the body; saved poses keep them as ints).

/// <summary>How far down the spine: top to bottom, then the tail below.</summary>
public enum LimbSpinePosition
{
	TOP,
	MIDDLE,
	BOTTOM,
	TAIL
}

/// <summary>Front to back.</summary>
public enum LimbForwardPosition
{
	FRONT,
	MIDDLE,
	BACK
}

/// <summary>Left to right.</summary>
public enum LimbSagitalPosition
{
	LEFT,
	MIDDLE,
	RIGHT
}
