/*
 * Checks that saved data comes back intact: a Structure with parts and a Pose with limbs are
 * written and read back through the serializer model, and the tracking opt-out is set in one
 * launch and read in a second launch that shares the same data folder.
 */
using System;
using System.IO;
using ProtoBuf.Meta;
using TelretorData;
using UnityEngine;
using Xunit;

public class DataTests
{
	// The model UserSettings loads by name, as the shipped app did.
	private static TypeModel Serializer()
	{
		// Activator.CreateInstance(assemblyName, typeName) returns an ObjectHandle, and Unwrap
		// gives the model instance; it throws if the TelretorDataSerializer assembly can't be
		// loaded.
		return (TypeModel)Activator.CreateInstance("TelretorDataSerializer", "TelretorDataSerializer").Unwrap();
	}

	private static T RoundTrip<T>(T value)
	{
		var stream = new MemoryStream();
		Serializer().Serialize(stream, value);
		// Rewinding is needed: after Serialize the stream stands at its end, and reading from
		// there would find no data.
		stream.Position = 0;
		// A null value tells the model to create a new instance of typeof(T) rather than fill an
		// existing one.
		return (T)Serializer().Deserialize(stream, null, typeof(T));
	}

	private static Position At(float x, float y, float z)
	{
		return new Position { X = x, Y = y, Z = z };
	}

	[Fact]
	public void StructureWithPartsSurvivesSaveAndLoad()
	{
		var structure = new Structure { Guid = "A1B2", StructureName = "Robot", Type = Structure.StructureType.Blueprint, Category = Structure.StructureCategory.Jewelry };
		for (int i = 0; i < 3; i++)
		{
			var part = new Part { PartName = (100 + i).ToString(), PartId = "", Order = i, Position = At(i, 2, 3), Rotation = new Rotation { X = 0, Y = 0.7071f, Z = 0, W = 0.7071f }, PaintMaterial = "Paint/Blue" };
			// Each part after the first records the part before it: part 1 gets [0] and part 2
			// gets [1], which is what the check on loaded.Parts[2] reads back.
			if (i > 0)
				part.JointConnectedParts.Add(i - 1);
			structure.Parts.Add(part);
		}
		structure.Parts[2].Floating = true;
		structure.Parts[1].SubParts.Add(new Part { PartName = "7", PartId = "", Position = At(0, 1, 0), Rotation = new Rotation { W = 1 } });

		Structure loaded = RoundTrip(structure);

		Assert.Equal("A1B2", loaded.Guid);
		Assert.Equal(Structure.StructureType.Blueprint, loaded.Type);
		Assert.Equal(Structure.StructureCategory.Jewelry, loaded.Category);
		Assert.Equal(new[] { "100", "101", "102" }, loaded.Parts.ConvertAll(p => p.PartName));
		Assert.Equal(new[] { 1 }, loaded.Parts[2].JointConnectedParts);
		Assert.True(loaded.Parts[2].Floating);
		Assert.Equal(2f, loaded.Parts[2].Position.X);
		Assert.Equal(0.7071f, loaded.Parts[0].Rotation.Y);
		Assert.Equal("7", loaded.Parts[1].SubParts[0].PartName);
	}

	[Fact]
	public void PoseWithLimbsSurvivesSaveAndLoad()
	{
		var pose = new Pose { Type = Pose.PoseType.Jewelry };
		var limb = new TelretorData.Limb { Depth = 2, DistanceDownSpine = 0.25f, forwardPosition = 1, sagitalPosition = -1, spinePosition = 0, EndPartOrientation = At(0, 0, 1) };
		limb.LimbControlPoints.Add(At(1, 2, 3));
		limb.LimbControlPoints.Add(At(4, 5, 6));
		pose.Limbs.Add(limb);

		Pose loaded = RoundTrip(pose);

		Assert.Equal(Pose.PoseType.Jewelry, loaded.Type);
		TelretorData.Limb read = Assert.Single(loaded.Limbs);
		Assert.Equal(0.25f, read.DistanceDownSpine);
		Assert.Equal(-1, read.sagitalPosition);
		Assert.Equal(new[] { 3f, 6f }, read.LimbControlPoints.ConvertAll(p => p.Z));
		Assert.Equal(1f, read.EndPartOrientation.Z);
	}

	[Fact]
	public void OptOutOfTrackingIsKeptInPlayerPrefs()
	{
		string data = App.NewDataFolder();
		// Each App.Launch loads the app's assemblies anew, so the second launch starts with fresh
		// static state and sees the opt-out only through what the first launch stored under this
		// data folder.
		App.Launch(typeof(DataTests), nameof(OptOut), data);
		App.Launch(typeof(DataTests), nameof(ReadOptOut), data);
	}

	public static void OptOut(string data)
	{
		App.Start(data);
		UserSettings.Instance.OptOutOfTracking = true;
		UserSettings.Instance.Syncronize();
	}

	public static void ReadOptOut(string data)
	{
		App.Start(data);
		Assert.True(UserSettings.Instance.OptOutOfTracking);
	}
}
