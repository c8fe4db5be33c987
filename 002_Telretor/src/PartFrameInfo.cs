using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world positions and rotations of parts at one moment (PartControl.GetFrameInfo/SetFrameInfo).
/// </summary>
public class PartFrameInfo
{
	public Dictionary<PartControl, Vector3> positions = new Dictionary<PartControl, Vector3>();
	public Dictionary<PartControl, Quaternion> rotations = new Dictionary<PartControl, Quaternion>();
}
