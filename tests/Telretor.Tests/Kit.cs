using System.Linq;
using Telretor;
using Telretor.Extensions;
using TelretorData;
using UnityEngine;

/// <summary>
/// A test kit, held as the app's part prefabs hold it (the art is absent): a figure (torso, head, arm, leg) and
/// jewellery (link, clasp, charm). Each prefab is a root with AtomicPart and BoxCollider, a box mesh child
/// (MeshFilter, MeshRenderer) and an empty child per connector (a loose part's DestroyAfterTimer on the root too)
/// and the paints white and red, registered where PartSupplier loads it
/// (Kits/0/Prefabs/&lt;id&gt;), with the part drawer's part lists of the starter kits naming them.
/// Connector directions point out of the part; a joint meets a socket. The leg and a long leg are each other's variant
/// (replacementParts), their meshes' Displacer carrying their id as the app's prefabs do.
/// </summary>
public static class Kit
{
	public const string Torso = "00101", Head = "00102", Arm = "00103", Leg = "00104", LongLeg = "00105";
	public const string Link = "00201", Clasp = "00202", Charm = "00203";
	public const string Paint = "PrintPaint_Default_White", Red = "PrintPaint_Default_Red";

	// A connector: joint or socket, where, which way out, and its up
	private struct C
	{
		public bool joint;
		public Vector3 at, dir, up;
		public C(bool joint, Vector3 at, Vector3 dir, Vector3 up) { this.joint = joint; this.at = at; this.dir = dir; this.up = up; }
	}

	private static C J(float x, float y, Vector3 dir, Vector3 up) { return new C(true, new Vector3(x, y, 0f), dir, up); }
	private static C S(float x, float y, Vector3 dir, Vector3 up) { return new C(false, new Vector3(x, y, 0f), dir, up); }

	/// <summary>Registers the prefabs and the part drawer's lists. Call after the app started (Engine.Reset clears them).</summary>
	public static void Register()
	{
		// the paints, where StructureLoader loads a part's paint by its name
		foreach (var paint in new[] { (Paint, Color.white), (Red, Color.red) })
			Resources.Register("Materials/PrintPaint/Default/" + paint.Item1, new Material { name = paint.Item1, color = paint.Item2 });
		Vector3 up = Vector3.up, down = -up, right = Vector3.right, left = -right, fwd = Vector3.forward;
		// torso: neck, shoulders, hips; parts on the right joints are mirrored
		Prefab(Torso, PartControl.PartType.TORSO, new Vector3(1f, 1.2f, 0.6f), false, p => p.symmetricJointIndex = new[] { 2, 4 },
			J(0f, 0.6f, up, fwd), J(-0.5f, 0.45f, left, up), J(0.5f, 0.45f, right, up), J(-0.3f, -0.6f, down, fwd), J(0.3f, -0.6f, down, fwd));
		Prefab(Head, PartControl.PartType.HEAD, new Vector3(0.6f, 0.6f, 0.6f), false, null, S(0f, -0.3f, down, fwd));
		Prefab(Arm, PartControl.PartType.LIMB, new Vector3(0.3f, 1f, 0.3f), true, null, S(0f, 0.5f, up, fwd), J(0f, -0.5f, down, fwd));
		Prefab(Leg, PartControl.PartType.LIMB, new Vector3(0.35f, 1.2f, 0.35f), true, p => Variant(p, 104, LongLeg), S(0f, 0.6f, up, fwd), J(0f, -0.6f, down, fwd));
		Prefab(LongLeg, PartControl.PartType.LIMB, new Vector3(0.35f, 1.6f, 0.35f), true, p => Variant(p, 105, Leg), S(0f, 0.8f, up, fwd), J(0f, -0.8f, down, fwd));
		// link: a socket at one end, a joint at the other, a slot for a charm below
		Prefab(Link, PartControl.PartType.JEWELRY, new Vector3(0.6f, 0.25f, 0.1f), false, p => p.slotJoints = new[] { 1 },
			J(0.3f, 0f, right, up), J(0f, -0.125f, down, fwd), S(-0.3f, 0f, left, up));
		Prefab(Clasp, PartControl.PartType.JEWELRY, new Vector3(0.3f, 0.3f, 0.1f), false, null, S(-0.15f, 0f, left, up));
		Prefab(Charm, PartControl.PartType.JEWELRY, new Vector3(0.3f, 0.3f, 0.1f), false, p => p.pinSockets = new[] { 0 }, S(0f, 0.15f, up, fwd));

		PartList("character_kit/universal", Torso, Head, Arm, Leg);
		PartList("character_type/torso", Torso);
		PartList("character_type/head", Head);
		PartList("character_type/limb", Arm, Leg);
		PartList("jewelry_kit/heartnecklace", Link, Clasp, Charm);
		PartList("jewelry_type/links", Link, Clasp);
		PartList("jewelry_type/accessories", Charm);
	}

	/// <summary>A part of a model file: its id, where it lies (local to the model), what is on its joints and sockets
	/// (part indices in the file, -1 open), floating or a blueprint ghost of a construction step, its paint.</summary>
	public static Part FilePart(string id, Vector3 at, int[] joints = null, int[] sockets = null, bool floating = false, bool ghost = false,
		int order = 0, string paint = Paint)
	{
		var part = new Part { PartName = id, Floating = floating, IsBlueprint = ghost, Order = order, PaintMaterial = paint,
			Position = at.GetAsPosition(), Rotation = Quaternion.identity.GetAsRotation() };
		part.JointConnectedParts.AddRange(joints ?? new int[0]);
		part.SocketConnectedParts.AddRange(sockets ?? new int[0]);
		return part;
	}

	private static void PartList(string filter, params string[] ids)
	{
		Resources.Register("PartFilters/" + filter + "/partlist", new TextAsset("{\"Parts\":[" + string.Join(",", ids.Select(id => "\"" + id + "\"")) + "]}"));
	}

	private static void Prefab(string id, PartControl.PartType type, Vector3 size, bool symmetric, System.Action<AtomicPart> more, params C[] connectors)
	{
		Resources.Register("Kits/0/Prefabs/" + id, Engine.Asset(() =>
		{
			var go = new GameObject(id);
			go.AddComponent<BoxCollider>().size = size;
			go.AddComponent<DestroyAfterTimer>();
			var mesh = new GameObject("Mesh");
			mesh.transform.SetParent(go.transform, false);
			mesh.AddComponent<MeshFilter>().sharedMesh = Box(size);
			mesh.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Materials/PrintPaint/Default/" + Paint);
			AtomicPart part = go.AddComponent<AtomicPart>();
			part.partType = type;
			part.symmetric = symmetric;
			C[] joints = connectors.Where(c => c.joint).ToArray(), sockets = connectors.Where(c => !c.joint).ToArray();
			part.jointTransforms = joints.Select((c, i) => Child(go, "Joint" + i, c.at)).ToArray();
			part.jointDirections = joints.Select(c => c.dir).ToArray();
			part.jointDirectionsUp = joints.Select(c => c.up).ToArray();
			part.socketTransforms = sockets.Select((c, i) => Child(go, "Socket" + i, c.at)).ToArray();
			part.socketDirections = sockets.Select(c => c.dir).ToArray();
			part.socketDirectionsUp = sockets.Select(c => c.up).ToArray();
			part.initialJointRotations = new Quaternion[joints.Length];
			part.slotJoints = part.insetJoints = part.pinSockets = new int[0];
			part.symmetricJointIndex = part.symmetricSocketIndex = new int[0];
			part.joints = new ConfigurableJoint[0];
			part.origMaterial = mesh.GetComponent<MeshRenderer>().sharedMaterial;
			part.origColor = part.origMaterial.color;
			if (more != null)
				more(part);
			return go;
		}));
	}

	// A part the context wheel's Modify swaps for its variant (by the id its Displacer holds; no displacement map)
	private static void Variant(AtomicPart part, int id, string variant)
	{
		typeof(PartControl).GetField("replacementParts", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(part, new[] { variant });
		Displacer displacer = part.gameObject.GetMeshFilterChild().AddComponent<Displacer>();
		displacer.partID = id;
		displacer.wTiles = displacer.hTiles = 0;
	}

	private static Transform Child(GameObject parent, string name, Vector3 at)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = at;
		return go.transform;
	}

	/// <summary>A box of that size about the origin: 24 vertices (4 a face, with the face's normal and uvs), 12 triangles wound as Unity's front faces.</summary>
	public static Mesh Box(Vector3 size)
	{
		var verts = new System.Collections.Generic.List<Vector3>();
		var normals = new System.Collections.Generic.List<Vector3>();
		var uvs = new System.Collections.Generic.List<Vector2>();
		var tris = new System.Collections.Generic.List<int>();
		foreach (Vector3 n in new[] { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward })
		{
			// u, v span the face; u x v = n, so the corners run as Unity's front faces seen from outside
			Vector3 u = Mathf.Abs(n.y) > 0f ? Vector3.right : Vector3.up, v = Vector3.Cross(n, u);
			int first = verts.Count;
			for (int k = 0; k < 4; k++)
			{
				float a = (k == 1 || k == 2) ? 1f : -1f, b = k >= 2 ? 1f : -1f;
				verts.Add(Vector3.Scale(n + u * a + v * b, size * 0.5f));
				normals.Add(n);
				uvs.Add(new Vector2((a + 1f) / 2f, (b + 1f) / 2f));
			}
			tris.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
		}
		return new Mesh { vertices = verts.ToArray(), normals = normals.ToArray(), uv = uvs.ToArray(), triangles = tris.ToArray() };
	}
}
