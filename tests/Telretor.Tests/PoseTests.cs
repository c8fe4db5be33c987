using System.IO;
using System.Linq;
using Telretor.Extensions;
using TelretorData;
using UnityEngine;
using Xunit;

/// <summary>Posing a figure and a jewellery chain: dragging a limb, the rotation gizmo, the pose drawer's presets and saved poses.</summary>
public class PoseTests
{
	// The matcher pairs a figure's limbs with a pose's; for eight limbs (a spider) it takes more than fifty steps
	[Fact]
	public void TheLimbMatcherFindsTheCheapestPairingForManyLimbs()
	{
		const int n = 8;
		var cost = new float[n, n];
		for (int i = 0; i < n; i++)
			for (int j = 0; j < n; j++)
				cost[i, j] = (i + 26) * j % 29;
		int[] match = new MunkresMatcher((float[,])cost.Clone(), n, n).RunMatcher();
		Assert.Equal(n, match.Distinct().Count());
		Assert.Equal(45f, Enumerable.Range(0, n).Sum(i => cost[i, match[i]])); // the least total, found by trying every pairing
	}

	[Fact]
	public void ADraggedLimbTurnsWithinItsLimitsAndPulledFarPopsAndDetaches()
	{
		BuildTests.Made(typeof(PoseTests), nameof(DragPose), Figure());
	}

	public static void DragPose(string data)
	{
		BotControl bot = BuildTests.Open(data);
		PartControl torso = bot.Parts[0], upper = bot.Parts[3], fore = bot.Parts[7]; // the right arm
		Vector2 hand = BuildTests.Screen(fore.transform.position);
		// the hand dragged up over the head: the arm swings toward the finger as far as the shoulder turns
		Vector2 target = BuildTests.Screen(torso.JointTransforms[2].position + new Vector3(-1f, 1f, 0f));
		BuildTests.Finger(hand, TouchPhase.Began);
		for (int i = 1; i <= 20; i++)
			BuildTests.Finger(hand + (target - hand) * i / 20f, TouchPhase.Moved);
		for (int i = 0; i < 10; i++)
			BuildTests.Finger(target, TouchPhase.Stationary);
		Assert.True(Vector2.Distance(BuildTests.Screen(fore.transform.position), target) < Vector2.Distance(hand, target) / 4f);
		Assert.InRange(Shoulder(bot), 100f, 110.5f); // the open socket's limit
		BuildTests.Finger(target, TouchPhase.Ended);
		Input.SetTouches();
		App.Frames(5);
		AssertSaved(bot);
		// pulled out along the arm: first it pops off the elbow, then it comes away
		hand = BuildTests.Screen(fore.transform.position);
		Vector2 away = (hand - BuildTests.Screen(fore.GetParentConnectorPosition())).normalized;
		bool popped = false;
		BuildTests.Finger(hand, TouchPhase.Began);
		for (int i = 1; i <= 15 && fore.ParentPart != null; i++)
		{
			BuildTests.Finger(hand + away * 20f * i, TouchPhase.Moved);
			popped |= Vector3.Distance(fore.Sockets[0].position, upper.JointTransforms[0].position) > 0.1f;
		}
		Assert.True(popped);
		Assert.Null(fore.ParentPart);
		Assert.Null(upper.JointConnections[0]);
	}

	[Fact]
	public void TheRotationGizmoTurnsAPartAndItsChildrenAboutItsParentConnectorWithinTheLimits()
	{
		BuildTests.Made(typeof(PoseTests), nameof(Gizmo), Figure());
	}

	public static void Gizmo(string data)
	{
		BotControl bot = BuildTests.Open(data);
		PartControl torso = bot.Parts[0], upper = bot.Parts[3], fore = bot.Parts[7];
		Vector3 shoulder = torso.JointTransforms[2].position, elbow = upper.JointTransforms[0].position;
		BuildTests.Tap(BuildTests.Screen(upper.transform.position));
		Assert.True(upper.poser.IsGizmoOpen());
		// a finger on the ring facing the screen (off the rings seen edge on), taken half round it
		Vector2 center = BuildTests.Screen(Object.FindObjectOfType<RotationGizmo>().transform.position);
		for (int i = 0; i <= 18; i++)
			BuildTests.Finger(center + new Vector2(Mathf.Cos(0.8f + i * 0.17f), Mathf.Sin(0.8f + i * 0.17f)) * 60f, i == 0 ? TouchPhase.Began : TouchPhase.Moved);
		BuildTests.Finger(center + new Vector2(Mathf.Cos(3.86f), Mathf.Sin(3.86f)) * 60f, TouchPhase.Ended);
		Input.SetTouches();
		App.Frames(5);
		// the arm turned up about the shoulder as far as it goes, the forearm with it
		Assert.True(Vector3.Distance(shoulder, upper.Sockets[0].position) < 1e-3f);
		Assert.True(upper.JointTransforms[0].position.y > elbow.y + 0.5f);
		Assert.True(Vector3.Distance(upper.JointTransforms[0].position, fore.Sockets[0].position) < 1e-3f);
		Assert.InRange(Shoulder(bot), 100f, 110.5f);
		// a tap aside closes it, and the model is saved
		BuildTests.Tap(new Vector2(900f, 650f));
		Assert.False(upper.poser.IsGizmoOpen());
		AssertSaved(bot);
	}

	// How far the right arm is turned from its shoulder joint's direction
	private static float Shoulder(BotControl bot)
	{
		PartControl torso = bot.Parts[0], upper = bot.Parts[3];
		return Vector3.Angle(-torso.transform.TransformDirection(torso.JointDirections[2]), upper.transform.TransformDirection(upper.SocketDirections[0]));
	}

	[Fact]
	public void APresetFromThePoseDrawerTurnsTheFiguresLimbsAndTheChainToThePose()
	{
		BuildTests.Made(typeof(PoseTests), nameof(PresetOnFigure), Figure());
		BuildTests.Made(typeof(PoseTests), nameof(PresetOnChain), Chain());
	}

	public static void PresetOnFigure(string data)
	{
		BotControl bot = BuildTests.Open(data);
		Quaternion[] before = bot.Parts.Select(p => p.transform.rotation).ToArray();
		Choose(1, 1, 0); // the figure's poses, the presets, "running"
		Quaternion[] during = bot.Parts.Select(p => p.transform.rotation).ToArray();
		App.Frames(30);
		Pose pose = ProtoLoader.loadObjectFromResources<Pose>("Poses/Biped/running");
		// each limb's elbow or knee where the pose has it, reached over the frames
		foreach (TelretorData.Limb limb in pose.Limbs)
			Assert.Contains(bot.Parts, p => Vector3.Distance(p.GetParentConnectorPosition(), Point(limb.LimbControlPoints[1])) < 0.05f);
		Assert.Contains(bot.Parts, p => !Same(before, during, p) && !Same(during, bot.Parts.Select(q => q.transform.rotation).ToArray(), p));
		AssertSaved(bot);
	}

	public static void PresetOnChain(string data)
	{
		BotControl bot = BuildTests.Open(data);
		Choose(0, 1, 2); // the jewellery poses, the presets, "loop"
		App.Frames(40);
		Pose pose = ProtoLoader.loadObjectFromResources<Pose>("Poses/Jewelry/loop");
		// the links meet where the pose's chain bends
		foreach (Position point in pose.JewelryPose.ControlPoints.Skip(1).Take(4))
			Assert.Contains(bot.Parts, p => Vector3.Distance(p.GetParentConnectorPosition(), Point(point)) < 0.05f);
		AssertSaved(bot);
	}

	[Fact]
	public void TheCurrentPoseSavedToAFreeSlotShowsThereAndAppliesBack()
	{
		BuildTests.Made(typeof(PoseTests), nameof(SaveToSlot), Figure());
	}

	public static void SaveToSlot(string data)
	{
		BotControl bot = BuildTests.Open(data);
		Choose(1, 1, 0); // "running"
		App.Frames(40);
		Quaternion[] posed = bot.Parts.Select(p => p.transform.rotation).ToArray();
		Choose(1, 0, 1); // the saved poses, the first slot
		string slot = Path.Combine(data, "SavedPoses", "Character", "0");
		Assert.True(File.Exists(slot + ".bytes") && File.Exists(slot + "_selected.png") && File.Exists(slot + "_unselected.png"));
		Assert.Equal(4, ProtoLoader.loadObjectFromPath<Pose>("SavedPoses/Character/0.bytes").Limbs.Count);
		Assert.IsType<SavePoseIcon>(Drawer.levels[2].GetItems()[1]);

		Choose(1, 1, 1); // "flyingkick"
		App.Frames(40);
		Assert.Contains(bot.Parts, p => !Same(posed, bot.Parts.Select(q => q.transform.rotation).ToArray(), p));
		Choose(1, 0, 1); // the saved pose
		App.Frames(40);
		Assert.All(bot.Parts, p => Assert.True(Same(posed, bot.Parts.Select(q => q.transform.rotation).ToArray(), p)));
	}

	[Fact]
	public void ADeletedSavedPoseIsGoneAndItsSlotTakesANewOne()
	{
		BuildTests.Made(typeof(PoseTests), nameof(DeleteSaved), Figure());
	}

	public static void DeleteSaved(string data)
	{
		BuildTests.Open(data);
		Choose(1, 0, 1); // the current pose into the first slot
		Assert.True(File.Exists(Path.Combine(data, "SavedPoses", "Character", "0.bytes")));
		Choose(1, 0, 0); // delete mode
		Choose(1, 0, 1); // the slot
		Assert.False(File.Exists(Path.Combine(data, "SavedPoses", "Character", "0.bytes")));
		Assert.Equal("Drawers/Icons/add", ((IconItem)Drawer.levels[2].GetItems()[1]).GetPath());
	}

	private static DrawerRoot Drawer { get { return GameObject.FindWithTag(Tags.MANAGERS).GetComponent<GUIController>().poseDrawer; } }

	// Opens the pose drawer (a tap on its corner) and taps an item on each level in turn
	private static void Choose(params int[] items)
	{
		DrawerRoot drawer = Drawer;
		if (!drawer.open)
			BuildTests.Tap(BuildTests.Screen(drawer.transform.position) + new Vector2(5f, 5f));
		for (int level = 0; level < items.Length; level++)
			BuildTests.Tap(drawer.levels[level].GetItems()[items[level]].GetRect().center);
	}

	private static bool Same(Quaternion[] a, Quaternion[] b, PartControl part)
	{
		int i = part.botControl.Parts.IndexOf(part);
		return Quaternion.Angle(a[i], b[i]) < 0.5f;
	}

	// The model's file holds the parts as they stand
	private static void AssertSaved(BotControl bot)
	{
		Structure saved = ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin");
		for (int i = 0; i < bot.Parts.Count; i++)
			Assert.True(Quaternion.Angle(bot.Parts[i].transform.localRotation, new Quaternion(saved.Parts[i].Rotation.X, saved.Parts[i].Rotation.Y,
				saved.Parts[i].Rotation.Z, saved.Parts[i].Rotation.W)) < 0.5f);
	}

	private static Vector3 Point(Position p)
	{
		return new Vector3(p.X, p.Y, p.Z);
	}


	// A figure of the kit: a torso, a head, and arms and legs of two parts each (upper arm and forearm, thigh and shin),
	// the arms held out to the sides
	internal static Structure Figure()
	{
		Quaternion left = new Quaternion(-0.5f, -0.5f, -0.5f, 0.5f), right = new Quaternion(-0.5f, 0.5f, 0.5f, 0.5f);
		return new Structure { Category = Structure.StructureCategory.Character, Parts = {
			ModelFiles.FilePart(Kit.Torso, Vector3.zero, joints: new[] { 1, 2, 3, 4, 5 }),
			ModelFiles.FilePart(Kit.Head, new Vector3(0f, 0.9f, 0f), sockets: new[] { 0 }),
			Turned(ModelFiles.FilePart(Kit.Arm, new Vector3(-1f, 0.45f, 0f), joints: new[] { 6 }, sockets: new[] { 0 }), left),
			Turned(ModelFiles.FilePart(Kit.Arm, new Vector3(1f, 0.45f, 0f), joints: new[] { 7 }, sockets: new[] { 0 }), right),
			ModelFiles.FilePart(Kit.Leg, new Vector3(-0.3f, -1.2f, 0f), joints: new[] { 8 }, sockets: new[] { 0 }),
			ModelFiles.FilePart(Kit.Leg, new Vector3(0.3f, -1.2f, 0f), joints: new[] { 9 }, sockets: new[] { 0 }),
			Turned(ModelFiles.FilePart(Kit.Arm, new Vector3(-2f, 0.45f, 0f), joints: new[] { -1 }, sockets: new[] { 2 }), left),
			Turned(ModelFiles.FilePart(Kit.Arm, new Vector3(2f, 0.45f, 0f), joints: new[] { -1 }, sockets: new[] { 3 }), right),
			ModelFiles.FilePart(Kit.Leg, new Vector3(-0.3f, -2.4f, 0f), joints: new[] { -1 }, sockets: new[] { 4 }),
			ModelFiles.FilePart(Kit.Leg, new Vector3(0.3f, -2.4f, 0f), joints: new[] { -1 }, sockets: new[] { 5 }) } };
	}

	// A jewellery chain of the kit: four links in a row, a charm hung on each, and a clasp at the end
	internal static Structure Chain()
	{
		var chain = new Structure { Category = Structure.StructureCategory.Jewelry };
		for (int i = 0; i < 4; i++)
			chain.Parts.Add(ModelFiles.FilePart(Kit.Link, new Vector3(0.6f * i, 0f, 0f), joints: new[] { i + 1, i + 5 }, sockets: new[] { i - 1 }));
		chain.Parts.Add(ModelFiles.FilePart(Kit.Clasp, new Vector3(2.25f, 0f, 0f), sockets: new[] { 3 }));
		for (int i = 0; i < 4; i++)
			chain.Parts.Add(ModelFiles.FilePart(Kit.Charm, new Vector3(0.6f * i, -0.275f, 0f), sockets: new[] { i }));
		return chain;
	}

	private static Part Turned(Part part, Quaternion rotation)
	{
		part.Rotation = rotation.GetAsRotation();
		return part;
	}
}
