/*
 * Builds a sprue mesh that holds a set of parts, from node inputs fed by SpruePart. Both output
 * paths run the same build through BuildSprue, which copies the inputs into one shared
 * SprueGenerator and passes it a per-part callback factory. The live path spawns a GameObject per
 * part under Root and returns a Unity mesh. The archive path records an STL geometry entry per
 * part plus one for the sprue. UpdateSprueItems is shared by both, so part placement and sprue
 * items stay identical between preview and export.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telretor.Procedural {
	class SprueNode : Node {
		/// <summary>
		/// Objects spawned by the previous live build, destroyed at the start of the next one.
		/// </summary>
		private List<GameObject> GeneratedParts;
		public PartControl[] Parts = new PartControl[0];
		public Transform Root;
		/// <summary>
		/// One generator is reused for every build, and BuildSprue overwrites all its settings each
		/// time.
		/// </summary>
		private SprueGenerator Generator = new SprueGenerator();
		public In<float> InRadius;
		public In<float> InSegments;
		public In<float> InBridgeWidth;
		public In<float> InSpacing;
		public In<float> InBranchLength;
		public In<float> InAspectRatio;
		public In<SprueGenerator.BranchProfile> InProfile;
		public In<float> InTaper;
		public In<float> InTaperScale;
		public In<float> InHorOffsetSocket, InVertOffsetSocket;
		public In<float> InHorOffsetJoint, InVertOffsetJoint;
		public Out<Mesh> OutMesh;

		/// <summary>
		/// Every input is created with OutMesh as its target, tying each value to the single mesh
		/// output.
		/// </summary>
		public SprueNode() : base() {
			GeneratedParts = new List<GameObject>();
			OutMesh = new Out<Mesh>(this);
			InAspectRatio = new In<float>(0.5f, OutMesh);
			InBranchLength = new In<float>(20f, OutMesh);
			InBridgeWidth = new In<float>(10f, OutMesh);
			InHorOffsetJoint = new In<float>(0.5f, OutMesh);
			InHorOffsetSocket = new In<float>(0.5f, OutMesh);
			InProfile = new In<SprueGenerator.BranchProfile>(SprueGenerator.BranchProfile.Circle, OutMesh);
			InRadius = new In<float>(1f, OutMesh);
			InSegments = new In<float>(10f, OutMesh);
			InSpacing = new In<float>(2f, OutMesh);
			InTaper = new In<float>(0.5f, OutMesh);
			InTaperScale = new In<float>(0.5f, OutMesh);
			InVertOffsetJoint = new In<float>(0.5f, OutMesh);
			InVertOffsetSocket = new In<float>(0.5f, OutMesh);
		}

		public override void Evaluate(Output output) {
			OutMesh.Value = GenerateSprueMesh();
		}

		/// <summary>
		/// Returns one entry per placed part, in placement order, followed by the sprue entry if a
		/// sprue was built.
		/// </summary>
		public ArchiveEntry[] GenerateArchive() {
			List<ArchiveEntry> archives = new List<ArchiveEntry>();

			// Same factor as the live path (1/50), so exported placements match the preview.
			float scaling = 0.02f;
			var dataSource = new PartControlEntryDataSource();
			// Factory: given the item list, rotation and gap, it yields a callback that places one
			// connector's part and returns the next bottom height.
			Func<List<SprueItem>, Quaternion, float, Func<Connector, Vector3, float, float>> partGenCtor = (items, rot, gap) =>
				 (conn, pos, offset) => {
					 Matrix4x4 m = Matrix4x4.TRS(pos, rot, Vector3.one);
					 // archives.Count is taken before Add, so each entry's index equals its
					 // position in the list.
					 var geomEntry = GeomEntryBuilder.BuildEntry(conn.Part, archives.Count, dataSource);
					 geomEntry.transform = m * conn.LocalMatrix;
					 geomEntry.entryName = geomEntry.partIndex + ".stl";
					 archives.Add(geomEntry);
					 return UpdateSprueItems(items, conn, pos, offset, scaling, gap);
				 };

			var sprue = BuildSprue(partGenCtor, scaling);
			if (sprue != null) {
				var part = new PartMesh();
				part.verts = sprue.Vertices;
				part.numVerts = sprue.Vertices.Length;
				part.tids = sprue.Triangles;
				part.numTids = sprue.Triangles.Length;
				part.uvs = new Vector2[sprue.Vertices.Length];
				part.dnorms = new Vector3[sprue.Vertices.Length];
				// The sprue has no source part, so these arrays stay zero-filled and partID is -1.
				part.enMap = new int[sprue.Triangles.Length];
				var entry = new GeomFileEntry(string.Empty, archives.Count);
				entry.partID = -1;
				entry.mesh = part;
				entry.entryName = "sprue.stl";
				archives.Add(entry);
			}
			
			return archives.ToArray();
		}

		/// <summary>
		/// Example: pos.y 1, offset 0.2, scaling 0.02 gives an item at 60. With spacing 2 (0.04
		/// scaled), gap 0.1 and bounds max.y 0.5, the bottom is 0.5 + 0.1 + 1 = 1.6.
		/// </summary>
		private float UpdateSprueItems(List<SprueItem> items, Connector conn, Vector3 pos, float offset, float scaling, float gap) {
			SprueItem item = new SprueItem((pos.y + offset) / scaling);
			items.Add(item);
			float bottom = conn.OrientedBounds.max.y + Mathf.Max(InSpacing.Value * scaling, gap) + pos.y;
			return bottom;
		}

		/// <summary>
		/// Each evaluation rebuilds everything, so parts spawned last time are destroyed first.
		/// </summary>
		private Mesh GenerateSprueMesh() {
			foreach (var go in GeneratedParts)
				UnityEngine.Object.Destroy(go);

			float scaling = 1f / 50f;
			Func<List<SprueItem>, Quaternion, float, Func<Connector, Vector3, float, float>> partGenCtor = (items, rot, gap) =>
				(conn, pos, offset) => {
					var go = conn.GenerateGameObject(pos, rot);
					GeneratedParts.Add(go);
					// worldPositionStays is false, so pos and rot act as local coordinates under
					// Root.
					go.transform.SetParent(Root, false);
					return UpdateSprueItems(items, conn, pos, offset, scaling, gap);
				};

			var sprue = BuildSprue(partGenCtor, scaling);
			// With no sprue there is no mesh, although part objects may already have been spawned.
			if (sprue == null) return null;

			var mesh = new Mesh();
			mesh.vertices = sprue.Vertices;
			mesh.triangles = sprue.Triangles;
			mesh.RecalculateNormals();
			return mesh;
		}

		/// <summary>
		/// Copies the current inputs into the generator, then lets it fill the main and secondary
		/// item lines before building the mesh.
		/// </summary>
		private SprueMesh BuildSprue(Func<List<SprueItem>, Quaternion, float, Func<Connector, Vector3, float, float>> partGenCtor, float scaling) {
			Generator.AspectRatio = InAspectRatio.Value;
			// Bridge width is relative to radius, for example 0.1 × 50 gives 5.
			Generator.BridgeWidth = InBridgeWidth.Value * InRadius.Value;
			Generator.BranchLength = InBranchLength.Value;
			Generator.JointOffsetX = InHorOffsetJoint.Value;
			Generator.JointOffsetY = InVertOffsetJoint.Value;
			Generator.Profile = InProfile.Value;
			Generator.Radius = InRadius.Value;
			// The cast truncates toward zero, so 10.7 becomes 10.
			Generator.Segments = (int)InSegments.Value;
			Generator.SocketOffsetX = InHorOffsetSocket.Value;
			Generator.SocketOffsetY = InVertOffsetSocket.Value;
			Generator.Taper = InTaper.Value;
			Generator.TaperScale = InTaperScale.Value;
			SprueItem[] mainLines = new SprueItem[0];
			SprueItem[] secondaryLines = new SprueItem[0];
			Generator.ConfigureSprue(Parts, ref mainLines, ref secondaryLines, partGenCtor, scaling);
			return Generator.Generate(mainLines, secondaryLines, scaling);
		}
	}
}
