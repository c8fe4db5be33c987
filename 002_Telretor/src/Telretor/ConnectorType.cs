namespace Telretor
{
	/// <summary>
	/// The kind of a part's connector: a joint goes into a socket. IK names the joint side PARENT: a child
	/// connected to its parent by a joint is limited by its own spline constraint.
	/// </summary>
	public enum ConnectorType
	{
		Joint = 0,
		Socket,
		Peg,
		PARENT = Joint
	}
}
