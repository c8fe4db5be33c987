using Telretor.Extensions;
using TelretorData;
using UnityEngine;

/// <summary>Model files as the app writes them, made of the kit's parts (the Player's Kit).</summary>
public static class ModelFiles
{
	/// <summary>A part of a model file: its id, where it lies (local to the model), what is on its joints and sockets
	/// (part indices in the file, -1 open), floating or a blueprint ghost of a construction step, its paint.</summary>
	public static Part FilePart(string id, Vector3 at, int[] joints = null, int[] sockets = null, bool floating = false, bool ghost = false,
		int order = 0, string paint = Kit.Paint)
	{
		var part = new Part { PartName = id, Floating = floating, IsBlueprint = ghost, Order = order, PaintMaterial = paint,
			Position = at.GetAsPosition(), Rotation = Quaternion.identity.GetAsRotation() };
		part.JointConnectedParts.AddRange(joints ?? new int[0]);
		part.SocketConnectedParts.AddRange(sockets ?? new int[0]);
		return part;
	}
}
