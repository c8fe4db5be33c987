using System.Linq;
using Telretor;
using Telretor.Extensions;
using UnityEngine;

/// <summary>
/// The app's kit, Kits/0, as the Unity build holds its part prefabs under Resources/Kits/0/Prefabs (the art is absent:
/// the meshes are boxes): a figure (torso, head, arm, leg, long leg) and jewellery (link, clasp, charm). Each prefab is a
/// root with AtomicPart and BoxCollider, a box mesh child (MeshFilter, MeshRenderer, and the Displacer that carries the
/// part's id, its print weight and time, and its tiles where the detail view paints it: the arm) and an empty child per
/// connector (a loose part's DestroyAfterTimer on the root too), made with the paints white and red.
/// Connector directions point out of the part; a joint meets a socket. The leg and the long leg are each other's variant
/// (replacementParts). The part drawer's lists naming them are data (Resources/PartFilters).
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

	/// <summary>Registers the paints and the prefabs, as the build holds them (after Engine.Reset, which clears them).</summary>
	public static void Register()
	{
		// the paints, where StructureLoader loads a part's paint by its name
		foreach (var paint in new[] { (Paint, Color.white), (Red, Color.red) })
			Resources.Register("Materials/PrintPaint/Default/" + paint.Item1, new Material { name = paint.Item1, color = paint.Item2 });
		Vector3 up = Vector3.up, down = -up, right = Vector3.right, left = -right, fwd = Vector3.forward;
		// torso: neck, shoulders, hips; parts on the right joints are mirrored
		// print weight (g) and time (hours.minutes) at full size
		Prefab(Torso, PartControl.PartType.TORSO, new Vector3(1f, 1.2f, 0.6f), false, 4f, 0.30f, p => p.symmetricJointIndex = new[] { 2, 4 },
			J(0f, 0.6f, up, fwd), J(-0.5f, 0.45f, left, up), J(0.5f, 0.45f, right, up), J(-0.3f, -0.6f, down, fwd), J(0.3f, -0.6f, down, fwd));
		Prefab(Head, PartControl.PartType.HEAD, new Vector3(0.6f, 0.6f, 0.6f), false, 2f, 0.15f, null, S(0f, -0.3f, down, fwd));
		Prefab(Arm, PartControl.PartType.LIMB, new Vector3(0.3f, 1f, 0.3f), true, 1f, 0.10f, Tiles, S(0f, 0.5f, up, fwd), J(0f, -0.5f, down, fwd));
		Prefab(Leg, PartControl.PartType.LIMB, new Vector3(0.35f, 1.2f, 0.35f), true, 1.5f, 0.12f, p => Variant(p, LongLeg), S(0f, 0.6f, up, fwd), J(0f, -0.6f, down, fwd));
		Prefab(LongLeg, PartControl.PartType.LIMB, new Vector3(0.35f, 1.6f, 0.35f), true, 2f, 0.16f, p => Variant(p, Leg), S(0f, 0.8f, up, fwd), J(0f, -0.8f, down, fwd));
		// link: a socket at one end, a joint at the other, a slot for a charm below
		Prefab(Link, PartControl.PartType.JEWELRY, new Vector3(0.6f, 0.25f, 0.1f), false, 0.5f, 0.05f, p => p.slotJoints = new[] { 1 },
			J(0.3f, 0f, right, up), J(0f, -0.125f, down, fwd), S(-0.3f, 0f, left, up));
		Prefab(Clasp, PartControl.PartType.JEWELRY, new Vector3(0.3f, 0.3f, 0.1f), false, 0.4f, 0.04f, null, S(-0.15f, 0f, left, up));
		Prefab(Charm, PartControl.PartType.JEWELRY, new Vector3(0.3f, 0.3f, 0.1f), false, 0.6f, 0.06f, p => p.pinSockets = new[] { 0 }, S(0f, 0.15f, up, fwd));
	}

	private static void Prefab(string id, PartControl.PartType type, Vector3 size, bool symmetric, float grams, float hours, System.Action<AtomicPart> more,
		params C[] connectors)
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
			Displacer displacer = mesh.AddComponent<Displacer>();
			displacer.partID = int.Parse(id);
			displacer.wTiles = displacer.hTiles = 0;
			displacer.weight = grams;
			displacer.time = hours;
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

	// A part the context wheel's Modify swaps for its variant
	private static void Variant(AtomicPart part, string variant)
	{
		typeof(PartControl).GetField("replacementParts", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(part, new[] { variant });
	}

	// A part the detail view paints: 4 x 4 tiles of texture and detail on its mesh, subdivided twice
	private static void Tiles(AtomicPart part)
	{
		Displacer displacer = part.gameObject.GetMeshFilterChild().GetComponent<Displacer>();
		displacer.wTiles = displacer.hTiles = 4;
		displacer.subdivLevel = 2;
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
