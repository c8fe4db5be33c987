using System.IO;
using System.Linq;
using Telretor;
using Telretor.Extensions;
using TelretorData;
using UnityEngine;
using Xunit;

/// <summary>Building a model as a person does: parts dragged onto the model, snapped, saved, thrown away and changed.</summary>
public class BuildTests
{
	// A model the person made earlier whose content the test gives: a first launch makes a new model and leaves it,
	// then its file holds the parts; the launch after opens it from the selector.
	internal static void Made(System.Type test, string body, Structure model)
	{
		// The first launch only creates the model and writes its ID to "new-model".
		string data = App.NewDataFolder();
		App.Launch(typeof(BuildTests), nameof(NewModel), data);
		// The given structure takes the created model's GUID, so the file written next replaces
		// that model's own file and the selector lists it.
		model.Guid = File.ReadAllText(Path.Combine(data, "new-model"));
		File.WriteAllBytes(Path.Combine(data, "Models", model.Guid + ".bin"), ProtoLoader.serializeProtoObject(model));
		// A separate launch, so the app reads the rewritten file rather than any state left from
		// the first launch.
		App.Launch(test, body, data);
	}

	public static void NewModel(string data)
	{
		App.StartMain(data);
		Player.Press("AddNewTab");
		Player.Press("NewCharacter");
		// Frames for the new model to be created before its ID is read.
		App.Frames(40);
		File.WriteAllText(Path.Combine(data, "new-model"), Bot.ModelID);
		// Escape leaves the model. The 60 frames let that finish before the launch ends.
		Input.PressKey(KeyCode.Escape);
		App.Frames(60);
	}

	// Starts the app with the kit (and the terms accepted on a first start)
	internal static void Start(string data)
	{
		App.Start(data);
		App.Frames(2);
		Player.Press("Accept");
		App.Frames(5);
	}

	// Starts the app and opens the model from the selector
	internal static BotControl Open(string data)
	{
		Start(data);
		return Reopen(File.ReadAllText(Path.Combine(data, "new-model")));
	}

	// Opens a model shown in the selector, once it shows there: a tap focuses it, the next opens it
	internal static BotControl Reopen(string guid)
	{
		// First throws if the selector shows no entry with this GUID.
		SelectorEntry entry = Object.FindObjectsOfType<SelectorEntry>().First(e => e.Structure.Guid == guid);
		// Waits up to 100 frames for the entry's preview to get a renderer. If it never does, the
		// next line throws.
		for (int i = 0; i < 100 && (entry.Model == null || entry.Model.GetComponentInChildren<Renderer>() == null); i++)
			App.Frames(1);
		Vector2 at = Camera.main.WorldToScreenPoint(entry.Model.GetComponentInChildren<Renderer>().bounds.center);
		// Two taps 30 frames apart: the first focuses the entry, the second opens it.
		Tap(at);
		App.Frames(30);
		Tap(at);
		App.Frames(60);
		return Bot;
	}

	/// <summary>
	/// Throws if nothing carries the managers tag, i.e. no scene is up.
	/// </summary>
	internal static BotControl Bot { get { return GameObject.FindWithTag(Tags.MANAGERS).GetComponent<ModelPersistence>().activeBotControl; } }

	internal static Vector2 Screen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

	internal static void Finger(Vector2 at, TouchPhase phase)
	{
		// One frame per phase, so the app sees each phase exactly once.
		Input.SetTouches(new Touch { fingerId = 1, position = at, phase = phase });
		App.Frames(1);
	}

	internal static void Tap(Vector2 at)
	{
		Finger(at, TouchPhase.Began);
		Finger(at, TouchPhase.Ended);
		// Clears the touches, so the ended touch is not seen again in the frames that follow.
		Input.SetTouches();
		App.Frames(10);
	}

	// A finger down at from (or there already), moved to to in steps, held (or not: a swipe), and lifted
	internal static void Drag(Vector2 from, Vector2 to, int steps = 10, bool hold = true, bool down = false)
	{
		// With down, the touch goes on as Moved, continuing a finger already held rather than
		// starting a new one.
		Finger(from, down ? TouchPhase.Moved : TouchPhase.Began);
		for (int i = 1; i <= steps; i++)
			Finger(from + (to - from) * (i / (float)steps), TouchPhase.Moved);
		// Five stationary frames end the move as a hold. Without them the last step is fast and
		// counts as a swipe.
		for (int i = 0; hold && i < 5; i++)
			Finger(to, TouchPhase.Stationary);
		Finger(to, TouchPhase.Ended);
		Input.SetTouches();
		App.Frames(10);
	}

	[Fact]
	public void APartDroppedNearAnOpenConnectorSnapsOnAndTheModelIsSaved()
	{
		Made(typeof(BuildTests), nameof(Snap), new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = {
			ModelFiles.FilePart(Kit.Torso, Vector3.zero), ModelFiles.FilePart(Kit.Head, new Vector3(-2f, 1f, 0f), floating: true) } });
	}

	public static void Snap(string data)
	{
		BotControl bot = Open(data);
		PartControl torso = bot.RootPart, head = bot.FloatingParts.Single();
		Vector3 neck = torso.JointTransforms[0].position;
		// Dropped 0.1 and 0.4 units off the neck, close enough to snap there.
		Drag(Screen(head.transform.position), Screen(neck + new Vector3(0.1f, 0.4f, 0f)));
		Assert.Equal(new[] { torso, head }, bot.Parts);
		Assert.Empty(bot.FloatingParts);
		Assert.Same(head, torso.JointConnections[0]);
		Assert.Same(torso, head.SocketConnections[0]);
		Assert.Same(torso, head.ParentPart);
		Assert.Same(bot.transform, head.transform.parent);
		// Snapping moves the head so its socket sits on the neck joint.
		Assert.True(Vector3.Distance(neck, head.Sockets[0].position) < 1e-4f);
		// Joint and socket point at each other, 180 degrees to 2 decimal places.
		Assert.Equal(180f, Vector3.Angle(torso.transform.TransformDirection(torso.JointDirections[0]), head.transform.TransformDirection(head.SocketDirections[0])), 2);
		Structure saved = ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin");
		Assert.Equal(new[] { Kit.Torso, Kit.Head }, saved.Parts.Select(p => p.PartName));
		// The torso's joint 0 holds part 1 (the head). -1 marks its four empty joints.
		Assert.Equal(new[] { 1, -1, -1, -1, -1 }, saved.Parts[0].JointConnectedParts);
		// The head's socket holds part 0, the torso.
		Assert.Equal(new[] { 0 }, saved.Parts[1].SocketConnectedParts);
		Assert.False(saved.Parts[1].Floating);
	}

	[Fact]
	public void TheFirstPartOntoAnEmptyModelFillsTheRoot()
	{
		Made(typeof(BuildTests), nameof(FillRoot), new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = {
			ModelFiles.FilePart(Kit.Torso, Vector3.zero), ModelFiles.FilePart(Kit.Head, new Vector3(-2f, 1f, 0f), floating: true) } });
	}

	public static void FillRoot(string data)
	{
		BotControl bot = Open(data);
		PartControl torso = bot.RootPart, head = bot.FloatingParts.Single();
		Vector2 center = Screen(torso.transform.position);
		// the root part pulled off and left aside: the model is empty, its root marker where the torso stood
		Drag(center, center + new Vector2(300f, 0f), 20);
		Assert.True(bot.IsEmpty);
		Assert.True(torso.Floating);
		Vector3 root = bot.EmptyRootObject.transform.position;
		Drag(Screen(head.transform.position), center + new Vector2(40f, 30f));
		Assert.False(bot.IsEmpty);
		Assert.Null(bot.EmptyRootObject);
		Assert.Same(head, bot.RootPart);
		Assert.Equal(new[] { head }, bot.Parts);
		Assert.True(Vector3.Distance(root, head.transform.position) < 1e-4f);
		Assert.True(Quaternion.Angle(bot.gridCube.transform.rotation, head.transform.rotation) < 0.1f);
		Structure saved = ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin");
		// The new root is saved first and the floating torso after it, so the order is the reverse
		// of the file the test wrote.
		Assert.Equal(new[] { Kit.Head, Kit.Torso }, saved.Parts.Select(p => p.PartName));
		Assert.Equal(new[] { false, true }, saved.Parts.Select(p => p.Floating));
	}

	[Fact]
	public void PartsDroppedInEmptySpaceFloatAndSwipedOrTrashedOnesGo()
	{
		Made(typeof(BuildTests), nameof(FloatAndTrash), new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = {
			ModelFiles.FilePart(Kit.Torso, Vector3.zero, joints: new[] { 1, -1, -1, -1, -1 }), ModelFiles.FilePart(Kit.Head, new Vector3(0f, 0.9f, 0f), sockets: new[] { 0 }),
			ModelFiles.FilePart(Kit.Arm, new Vector3(-2f, 1f, 0f), floating: true), ModelFiles.FilePart(Kit.Leg, new Vector3(2f, 1f, 0f), floating: true) } });
	}

	public static void FloatAndTrash(string data)
	{
		BotControl bot = Open(data);
		PartControl torso = bot.RootPart, head = bot.Parts[1], arm = bot.FloatingParts[0], leg = bot.FloatingParts[1];
		Assert.Same(head, torso.JointConnections[0]);
		// the head pulled off the torso and let go in empty space
		Vector2 from = Screen(head.transform.position);
		Drag(from, from + new Vector2(-250f, 60f), 20);
		Assert.Null(torso.JointConnections[0]);
		Assert.Null(head.SocketConnections[0]);
		Assert.Null(head.ParentPart);
		Assert.True(head.Floating && head.grounded);
		Assert.Equal(new[] { torso }, bot.Parts);
		Assert.Contains(head, bot.FloatingParts);
		// a fast swipe throws the arm away, the leg let go on the screen's edge goes to the trash
		from = Screen(arm.transform.position);
		// Three steps and no hold make a fast swipe, which throws the part away.
		Drag(from, from + new Vector2(0f, 240f), 3, false);
		Drag(Screen(leg.transform.position), new Vector2(30f, 300f));
		// Frames for the thrown and trashed parts to be destroyed.
		App.Frames(30);
		// A destroyed Unity object compares equal to null.
		Assert.True(arm == null && leg == null);
		Assert.Equal(new[] { head }, bot.FloatingParts);
		Structure saved = ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin");
		Assert.Equal(new[] { Kit.Torso, Kit.Head }, saved.Parts.Select(p => p.PartName));
		Assert.Equal(new[] { false, true }, saved.Parts.Select(p => p.Floating));
	}

	[Fact]
	public void APartDroppedOnItsGhostMakesItRealAndFastForwardFinishesTheConstruction()
	{
		Made(typeof(BuildTests), nameof(Construct), new Structure { Category = Structure.StructureCategory.CHARACTER,
			Type = Structure.StructureType.ConstructedBlueprint, blueprintID = 14, Parts = {
			ModelFiles.FilePart(Kit.Torso, Vector3.zero, joints: new[] { 1, -1, -1, 2, -1 }),
			ModelFiles.FilePart(Kit.Head, new Vector3(0f, 0.9f, 0f), sockets: new[] { 0 }, ghost: true, order: 1),
			ModelFiles.FilePart(Kit.Leg, new Vector3(-0.3f, -1.2f, 0f), sockets: new[] { 0 }, ghost: true, order: 2),
			ModelFiles.FilePart(Kit.Head, new Vector3(-2.5f, 0.5f, 0f), floating: true) } });
	}

	public static void Construct(string data)
	{
		BotControl bot = Open(data);
		StateControl state = GameObject.FindWithTag(Tags.MANAGERS).GetComponent<StateControl>();
		Assert.Equal(Modes.constructionView, state.mode);
		PartControl head = bot.Parts[1], leg = bot.Parts[2], loose = bot.FloatingParts.Single();
		Assert.Equal(1, bot.currentStep);
		// Only the ghost of the current step (order 1) is shown. The leg's ghost waits for step 2.
		Assert.True(head.gameObject.activeSelf && !leg.gameObject.activeSelf);
		Drag(Screen(loose.transform.position), Screen(head.transform.position) + new Vector2(20f, -15f));
		Assert.True(loose == null);
		Assert.False(head.blueprint);
		Assert.Same(bot.defaultMaterial, head.OrigMaterial);
		Assert.Equal(2, bot.currentStep);
		Assert.True(leg.gameObject.activeSelf && leg.blueprint);
		// Only the leg is still a ghost in the file.
		Assert.Equal(new[] { false, false, true }, ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin").Parts.Select(p => p.IsBlueprint));

		// A fixed screen point. Moving the button or changing the screen size makes this tap miss.
		Tap(new Vector2(692f, 42f)); // fast forward
		App.Frames(60);
		Assert.False(bot.InConstruction);
		Assert.Equal(Modes.modelEditing, state.mode);
		Assert.All(bot.Parts, p => Assert.False(p.blueprint));
		Assert.All(ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin").Parts, p => Assert.False(p.IsBlueprint));
	}

	[Fact]
	public void APartsPrintMeshIsSubdividedAtPrintSizeKeepingItsAreaAndVolume()
	{
		App.Launch(typeof(BuildTests), nameof(PrintMesh), App.NewDataFolder());
	}

	public static void PrintMesh(string data)
	{
		Start(data);
		// the torso, a 1 x 1.2 x 0.6 box: 24 vertices (4 a side), 12 triangles; at print size (x50, mm) 50 x 60 x 30
		PartMesh part = Inv.Inventory.global.GetPart(0, 101, 0, Inv.PartFlags.ForPrint);
		// 36 indices: 12 triangles of 3.
		Assert.Equal(new[] { 24, 36 }, new[] { part.numVerts, part.numTids });
		Assert.True(Geometry.IsValidMasterMap(part.masterMap, part.numVerts));
		Assert.Equal(8 * (1 + 3), Geometry.CreateMultiVertexList(part.masterMap).Length); // each corner: 3 vertices
		float[] metrics = MeshUtils.MeshAreaAndVolume(Kit.Box(new Vector3(1f, 1.2f, 0.6f)), 50f);
		// Area 2 × (1×1.2 + 1×0.6 + 1.2×0.6) = 5.04, × 50² = 12600 mm².
		Assert.Equal(12600f, metrics[0], 1f);
		// Volume 1 × 1.2 × 0.6 = 0.72, × 50³ = 90000 mm³.
		Assert.Equal(90000f, metrics[1], 1f);

		// subdivided for print as GeomFileEntry does: every edge over 0.5 mm halved, four passes; each side becomes a
		// 16 x 16 grid of its own (17 x 17 vertices), with the same area and volume
		var print = new PartMesh().DeepCopyFrom(part, 120000, 600000, 50f, true);
		// The four passes stop it, not the 0.5 mm limit: a 50 mm edge halved four times leaves 16
		// edges of 3.125 mm.
		Geometry.Tesselate(print, 0.5f, 0.01f, SubDivisionConstant.SUBDIVLEV_PRINT);
		// Trims the arrays to the vertex count, as the next asserts check.
		print.ShrinkToFit();
		// 6 sides × 17 × 17 = 1734 vertices. 6 × 16 × 16 squares × 2 triangles × 3 = 9216 indices.
		Assert.Equal(new[] { 6 * 17 * 17, 12 * 16 * 16 * 3 }, new[] { print.numVerts, print.numTids });
		Assert.Equal(print.numVerts, print.verts.Length);
		Assert.True(Geometry.IsValidMasterMap(print.masterMap, print.numVerts));
		// Scale 1: the copy is already at print size.
		metrics = MeshUtils.MeshAreaAndVolume(new Mesh { vertices = print.verts, triangles = print.tids }, 1f);
		Assert.Equal(12600f, metrics[0], 1f);
		Assert.Equal(90000f, metrics[1], 1f);
	}

	[Fact]
	public void TheModelSavedAsAStructureIsBuiltBackTheSame()
	{
		Made(typeof(BuildTests), nameof(BuiltBack), new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = {
			ModelFiles.FilePart(Kit.Torso, Vector3.zero, joints: new[] { 1, -1, -1, -1, -1 }),
			ModelFiles.FilePart(Kit.Head, new Vector3(0f, 0.9f, 0f), sockets: new[] { 0 }, paint: Kit.Red),
			ModelFiles.FilePart(Kit.Arm, new Vector3(-2.5f, 0.5f, 0f), floating: true) } });
	}

	public static void BuiltBack(string data)
	{
		BotControl bot = Open(data);
		PartControl torso = bot.RootPart, arm = bot.FloatingParts.Single();
		Vector3 shoulder = torso.JointTransforms[1].position;
		Vector2 from = Screen(arm.transform.position);
		// Moves the arm by the screen offset from its socket to a point near the shoulder, so its
		// socket, not its centre, ends there.
		Drag(from, from + Screen(shoulder + new Vector3(-0.2f, 0.1f, 0f)) - Screen(arm.Sockets[0].position));
		Assert.Same(arm, torso.JointConnections[1]);
		Structure built = bot.GetStructureData();
		Assert.Equal(new[] { Kit.Torso, Kit.Head, Kit.Arm }, built.Parts.Select(p => p.PartName));
		// Joint 0 holds the head (part 1), joint 1 the arm (part 2).
		Assert.Equal(new[] { 1, 2, -1, -1, -1 }, built.Parts[0].JointConnectedParts);
		Assert.Equal(new[] { Kit.Paint, Kit.Red, Kit.Paint }, built.Parts.Select(p => p.PaintMaterial));
		byte[] saved = bot.Serialize();
		// Serializing a deserialized copy gives the same bytes, so nothing is lost in the file
		// round trip.
		Assert.Equal(saved, ProtoLoader.serializeProtoObject(ProtoLoader.deserializeProtoObject<Structure>(saved)));

		// back to the gallery and opened again: built from its file, the same parts, joins, paints and poses
		Input.PressKey(KeyCode.Escape);
		App.Frames(60);
		BotControl again = Reopen(built.Guid);
		// A new control built from the file, not the one kept from before.
		Assert.NotSame(bot, again);
		Assert.Equal(saved, again.Serialize());
		Assert.Same(again.Parts[2], again.Parts[0].JointConnections[1]);
		Assert.Same(again.Parts[0], again.Parts[2].ParentPart);
		Assert.Equal(Kit.Red, again.Parts[1].OrigMaterial.name);
	}

	[Fact]
	public void ASecondFingerTurnsTheGrabbedPartAndASnappedPartLightsUpAWhile()
	{
		Made(typeof(BuildTests), nameof(TurnAndLight), new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = {
			ModelFiles.FilePart(Kit.Torso, Vector3.zero), ModelFiles.FilePart(Kit.Arm, new Vector3(-2.5f, 0.5f, 0f), floating: true, paint: Kit.Red) } });
	}

	public static void TurnAndLight(string data)
	{
		BotControl bot = Open(data);
		PartControl torso = bot.RootPart, arm = bot.FloatingParts.Single();
		Vector2 at = Screen(arm.transform.position);
		Finger(at, TouchPhase.Began);
		// A first small move starts the grab before the second finger comes down.
		Finger(at + new Vector2(5f, 5f), TouchPhase.Moved);
		// a second finger beside the part, not on it, turns it about the view axis while the first holds it
		Quaternion before = arm.transform.rotation;
		var hold = new Touch { fingerId = 1, position = at + new Vector2(5f, 5f), phase = TouchPhase.Stationary };
		// 70 pixels to the side, off the part, so this finger turns the part rather than grabbing
		// it.
		var turn = new Touch { fingerId = 2, position = at + new Vector2(70f, 0f), phase = TouchPhase.Began };
		// Began on the first frame, then 12 pixels up each frame: 84 pixels over the seven moves.
		for (int i = 0; i < 8; i++) {
			Input.SetTouches(hold, turn);
			App.Frames(1);
			turn.phase = TouchPhase.Moved;
			turn.position += new Vector2(0f, 12f);
		}
		Assert.True(arm.rotatingGrabbed);
		Assert.True(Quaternion.Angle(before, arm.transform.rotation) > 20f);
		// A turn about the view axis leaves the part still facing forward.
		Assert.True(Vector3.Angle(Vector3.forward, arm.transform.forward) < 1f);
		turn.phase = TouchPhase.Ended;
		Input.SetTouches(hold, turn);
		App.Frames(1);
		Assert.False(arm.rotatingGrabbed);

		// the first finger takes it onto the torso: it snaps and lights up, then goes back to its paint
		Vector2 from = hold.position;
		// down continues the held first finger rather than starting a new touch.
		Drag(from, from + Screen(torso.JointTransforms[1].position + new Vector3(-0.2f, 0.1f, 0f)) - Screen(arm.Sockets[0].position), down: true);
		Assert.Same(torso, arm.ParentPart);
		// The red paint has no green, so any green comes from the snap light.
		Assert.True(arm.mesh.materials[0].color.g > 0.01f);
		// Frames for the light to fade back to the paint.
		App.Frames(120);
		Assert.Equal(Color.red, arm.mesh.materials[0].color);
	}

	[Fact]
	public void TheContextWheelDuplicatesAPartWithItsChildrenAndSwapsAPartForItsVariantKeepingItsConnections()
	{
		Made(typeof(BuildTests), nameof(DuplicateAndModify), PoseTests.Figure());
	}

	public static void DuplicateAndModify(string data)
	{
		BotControl bot = Open(data);
		PartControl torso = bot.Parts[0], leg = bot.Parts[4], shin = bot.Parts[8], right = bot.Parts[5], rshin = bot.Parts[9];
		// Finds a wheel item by its sprite name. Single throws unless exactly one is shown.
		System.Func<string, Vector2> item = sprite => Screen(Object.FindObjectsOfType<SpriteRenderer>().Single(s => s.sprite.name == sprite).transform.position);
		System.Func<Structure> saved = () => ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin");
		// the left leg tapped, then the wheel's Duplicate: a copy of it and its shin floats beside the figure
		Tap(Screen(leg.transform.position));
		Tap(item("Duplicate"));
		App.Frames(60);
		PartControl copy = bot.FloatingParts[0], shinCopy = bot.FloatingParts[1];
		Assert.Equal(new[] { Kit.Leg, Kit.Leg }, bot.FloatingParts.Select(p => p.PartID));
		Assert.True(copy != leg && shinCopy != shin && copy.ParentPart == null);
		Assert.Same(shinCopy, copy.JointConnections[0]);
		Assert.Same(copy, shinCopy.SocketConnections[0]);
		Assert.True(Vector3.Distance(copy.JointTransforms[0].position, shinCopy.Sockets[0].position) < 1e-3f);
		Assert.Same(leg, torso.JointConnections[3]);
		Assert.Same(shin, leg.JointConnections[0]);
		// Parts from index 9 on. The two copies were added as floating parts after the figure.
		Assert.Equal(new[] { false, true, true }, saved().Parts.Skip(9).Select(p => p.Floating));
		Assert.Equal(new[] { 1, -1 }, saved().Parts.Skip(10).Select(p => p.JointConnectedParts.Single())); // floating parts' indices among the floating
		// the right leg tapped, then Modify and its variant: the long leg takes its place on the hip and holds its shin
		Vector3 hip = right.Sockets[0].position;
		Quaternion turn = right.transform.rotation;
		Tap(Screen(right.transform.position));
		Tap(item("Modify"));
		Tap(Screen(Object.FindObjectsOfType<SphereCollider>().Single(c => c.name.StartsWith("ModifyGizmoStateIndicator")).transform.position));
		App.Frames(30);
		PartControl swapped = bot.Parts[5];
		Assert.True(right == null);
		Assert.Equal(Kit.LongLeg, swapped.PartID);
		Assert.True(Vector3.Distance(hip, swapped.Sockets[0].position) < 1e-3f && Quaternion.Angle(turn, swapped.transform.rotation) < 0.1f);
		Assert.Same(swapped, torso.JointConnections[4]);
		Assert.Same(torso, swapped.SocketConnections[0]);
		Assert.Same(rshin, swapped.JointConnections[0]);
		Assert.Same(swapped, rshin.SocketConnections[0]);
		Assert.Same(swapped, rshin.ParentPart);
		Assert.True(Vector3.Distance(swapped.JointTransforms[0].position, rshin.Sockets[0].position) < 1e-3f);
		Structure file = saved();
		Assert.Equal(new[] { Kit.Leg, Kit.LongLeg }, file.Parts.Skip(4).Take(2).Select(p => p.PartName));
		// Socket to the torso (0), joint to the right shin (9): the swap keeps the old leg's index
		// and connections.
		Assert.Equal(new[] { 0, 9 }, file.Parts[5].SocketConnectedParts.Concat(file.Parts[5].JointConnectedParts));
		Assert.Equal(new[] { 5 }, file.Parts[9].SocketConnectedParts);
		Assert.Equal(5, file.Parts[0].JointConnectedParts[4]);
		// a tap beside the figure closes the gizmo, and its places for variants with it, with no error logged
		Tap(Screen(torso.transform.position + Vector3.right * 3f));
		Assert.Empty(Object.FindObjectsOfType<ModifyGizmo>());
		Assert.DoesNotContain(Object.FindObjectsOfType<SphereCollider>(), c => c.name.StartsWith("ModifyGizmoStateIndicator"));
		// Closing the gizmo must not log an error on the way.
		Assert.DoesNotContain(Debug.Lines, line => line.StartsWith("[Error]"));
	}
}
