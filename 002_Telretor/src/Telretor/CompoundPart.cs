/*
 * Joins a part's sub-parts once and presents the pairs that stay open, or lead outside, as the
 * compound's own connectors. InitConnectors connects the pairs listed in connectionData, and the
 * guard flag keeps this to a single pass. RootSubParts then spreads the compound's IK parent
 * through the sub-parts along their joins. The connector, bounds, picking, transform and look
 * members either combine the sub-parts' answers or pass each call on to every sub-part, mostly
 * after applying it to the print mesh through the base class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telretor {
	// A part made of sub-parts joined together (built by Compounder): the sub-parts are its children,
	// with the one-piece print mesh as its first ("default") child. Its connectors are the sub-parts'
	// connectors that are not joined to another sub-part; its looks are its sub-parts'.
	public class CompoundPart : PartControl {

		public string[] subPartNames;
		/// <summary>
		/// Order matters: connectionData refers to sub-parts by index here, and SubParts[0] is the
		/// fallback IK entry and the start of the bounds.
		/// </summary>
		public PartControl[] SubParts;
		public Vector3[] subPartPositions;
		public Quaternion[] subPartRotations;
		// the joins between sub-parts, four numbers each: joint sub-part, joint, socket sub-part, socket
		public int[] connectionData;

		[HideInInspector]
		[SerializeField]
		PartControl ikParent;

		/// <summary>
		/// Guards InitConnectors so the joins in connectionData are made once per instance.
		/// </summary>
		bool subPartsJoined;

		// Setting the parent also points the sub-parts' IKParents towards the sub-part joined to it
		public override PartControl IKParent {
			get {
				return ikParent;
			}
			set {
				ikParent = value;
				RootSubParts();
			}
		}

		void RootSubParts() {
			if (SubParts == null || SubParts.Length == 0)
				return;
			// By default the entry is SubParts[0]. The loop moves it to the sub-part owning a
			// connector joined to ikParent, and the last such connector wins when there are
			// several.
			PartControl entry = SubParts[0];
			foreach (Connector c in Connectors) {
				if (ikParent != null && c.ConnectedTo == ikParent)
					entry = c.Part;
			}
			entry.IKParent = ikParent;
			List<PartControl> reached = new List<PartControl>() { entry };
			// This is a breadth-first walk over joins that stay inside the compound. Each newly
			// reached sub-part takes as its IK parent the one it was reached from. For a chain
			// A-B-C with ikParent joined to C, the result is C→ikParent, B→C and A→B.
			for (int i = 0; i < reached.Count; ++i) {
				foreach (Connector c in reached[i].Connectors) {
					PartControl next = c.ConnectedTo;
					if (next != null && Array.IndexOf(SubParts, next) != -1 && !reached.Contains(next)) {
						next.IKParent = reached[i];
						reached.Add(next);
					}
				}
			}
		}

		public Connection ConnectParts(PartControl jointPart, int jointIndex, PartControl socketPart, int socketIndex) {
			Connection connection = new Connection(jointPart.ConnectorsOfType<Joint>()[jointIndex], socketPart.ConnectorsOfType<Socket>()[socketIndex]);
			// Joint jointIndex of jointPart is joined to socket socketIndex of socketPart; the
			// Connection is returned so callers can keep it.
			connection.Connect();
			return connection;
		}

		public override void InitConnectors() {
			if (subPartsJoined)
				return;
			// The flag is set before the joining, so any call back into InitConnectors meanwhile
			// returns at once.
			subPartsJoined = true;
			foreach (PartControl subPart in SubParts) {
				subPart.InitConnectors();
				subPart.SuperPart = this;
			}
			// connectionData is read in groups of four, and a trailing incomplete group is
			// ignored. For example, {0,1,2,0} joins joint 1 of SubParts[0] to socket 0 of
			// SubParts[2]. A join is skipped when its joint is already connected.
			for (int i = 0; i + 3 < connectionData.Length; i += 4) {
				if (!SubParts[connectionData[i]].ConnectorsOfType<Joint>()[connectionData[i+1]].IsConnected)
					ConnectParts(SubParts[connectionData[i]], connectionData[i+1], SubParts[connectionData[i+2]], connectionData[i+3]);
			}
			RootSubParts();
		}

		// The sub-parts' connectors that are open or joined outside the compound
		public override T[] ConnectorsOfType<T>() {
			InitConnectors();
			List<T> open = new List<T>();
			foreach (PartControl subPart in SubParts) {
				foreach (T c in subPart.ConnectorsOfType<T>()) {
					// The result is ordered by sub-part and then by connector, so the i-th entry
					// lines up across all the Joint and Socket properties below.
					if (c.ConnectedTo == null || Array.IndexOf(SubParts, c.ConnectedTo) == -1)
						open.Add(c);
				}
			}
			return open.ToArray();
		}

		public override Transform[] JointTransforms { get { return Array.ConvertAll(ConnectorsOfType<Joint>(), o => o.Transform); } }
		/// <summary>
		/// Positions and directions are turned from world space into the compound's local space.
		/// </summary>
		public override Vector3[] JointPositions { get { return Array.ConvertAll(ConnectorsOfType<Joint>(), o => transform.InverseTransformPoint(o.WorldPosition)); } }
		public override Vector3[] JointDirections { get { return Array.ConvertAll(ConnectorsOfType<Joint>(), o => transform.InverseTransformDirection(o.WorldDirection)); } }
		public override Vector3[] JointDirectionsUp { get { return Array.ConvertAll(ConnectorsOfType<Joint>(), o => transform.InverseTransformDirection(o.WorldUp)); } }

		public override Transform[] Sockets { get { return Array.ConvertAll(ConnectorsOfType<Socket>(), o => o.Transform); } }
		public override Vector3[] SocketPositions { get { return Array.ConvertAll(ConnectorsOfType<Socket>(), o => transform.InverseTransformPoint(o.WorldPosition)); } }
		public override Vector3[] SocketDirections { get { return Array.ConvertAll(ConnectorsOfType<Socket>(), o => transform.InverseTransformDirection(o.WorldDirection)); } }
		public override Vector3[] SocketDirectionsUp { get { return Array.ConvertAll(ConnectorsOfType<Socket>(), o => transform.InverseTransformDirection(o.WorldUp)); } }

		public override Bounds PartBounds {
			get {
				// This needs at least one sub-part; the result is the union of the sub-parts'
				// bounds, without the print mesh.
				Bounds bounds = SubParts[0].PartBounds;
				for (int i = 1; i < SubParts.Length; ++i) {
					bounds.Encapsulate(SubParts[i].PartBounds.min);
					bounds.Encapsulate(SubParts[i].PartBounds.max);
				}
				return bounds;
			}
		}

		public override Vector3 Center { get { return PartBounds.center; } }

		// The child that is not a sub-part: the print mesh
		GameObject DefaultChild {
			get {
				// This returns the first child with no PartControl, or null when every child is a
				// sub-part.
				foreach (Transform child in transform) {
					if (child.GetComponent<PartControl>() == null)
						return child.gameObject;
				}
				return null;
			}
		}

		// The loaded sub-parts show the compound, so the one-piece mesh is hidden
		public void TempDisableDefaultChild() {
			GameObject child = DefaultChild;
			if (child != null)
				child.SetActive(false);
		}

		protected override void OnStart() {
			InitConnectors();
			GameObject child = DefaultChild;
			if (child != null)
				mesh = child.GetComponent<MeshRenderer>();
			if (mesh != null) {
				if (origMaterial != null) {
					// The base version is called so that only the print mesh takes origMaterial;
					// the override would also repaint every sub-part.
					base.SetMaterial(origMaterial, true);
				} else if (mesh.sharedMaterial != null) {
					origMaterial = mesh.sharedMaterial;
					origColor = origMaterial.color;
				}
			}
		}

		// The nearest hit among the sub-parts; the picked part is the sub-part hit
		public override PickInfo Pick(Ray pickRay, float maxDist) {
			PickInfo best = PickInfo.none;
			float bestDist = float.MaxValue;
			foreach (PartControl subPart in SubParts) {
				PickInfo info = subPart.Pick(pickRay, maxDist);
				// The nearest hit is judged by its distance from the ray origin, and sub-parts
				// that report no picked part are passed over.
				float dist = Vector3.Distance(pickRay.origin, info.pickLocation);
				if (info.pickedPart != null && dist < bestDist) {
					best = info;
					bestDist = dist;
				}
			}
			return best;
		}

		public override void ActivateDisplacer(bool buildCollider) {
			foreach (PartControl subPart in SubParts)
				subPart.ActivateDisplacer(buildCollider);
		}

		public override void DeactivateDisplacer() {
			foreach (PartControl subPart in SubParts)
				subPart.DeactivateDisplacer();
		}

		public override void CleanTransforms() {
			// This resets the compound's own drag and IK targets, then each sub-part resets its
			// own.
			gizmo.DesiredPosition = transform.position;
			if (poser != null) {
				poser.ikPosition = transform.position;
				poser.ikRotation = transform.rotation;
			}
			foreach (PartControl subPart in SubParts)
				subPart.CleanTransforms();
		}

		// Rotates the sub-parts and the print mesh about position and moves them by translation, in compound space
		public override void TransformGeometry(Vector3 translation, Quaternion rotation, Vector3 position) {
			foreach (Transform child in transform) {
				// Every child moves, sub-parts and print mesh alike. For example, a 90° turn about
				// Y around the origin, then a translation of (0,1,0), takes a child at (1,0,0) to
				// (0,1,-1).
				child.localPosition = rotation * (child.localPosition - position) + position + translation;
				child.localRotation = rotation * child.localRotation;
			}
		}

		// Looks: the print mesh (kept for printing) and every sub-part
		public override void Highlight() {
			base.Highlight();
			foreach (PartControl subPart in SubParts)
				subPart.Highlight();
		}

		public override void UnHighlight(bool immediately) {
			base.UnHighlight(immediately);
			foreach (PartControl subPart in SubParts)
				subPart.UnHighlight(immediately);
		}

		public override void SetColor(Color color) {
			// The base call is made only when a print mesh was found, so a compound without one
			// colours just its sub-parts.
			if (mesh != null)
				base.SetColor(color);
			foreach (PartControl subPart in SubParts)
				subPart.SetColor(color);
		}

		public override void SetColor(Color color, Color specular) {
			if (mesh != null)
				base.SetColor(color, specular);
			foreach (PartControl subPart in SubParts)
				subPart.SetColor(color, specular);
		}

		public override void MakeTransparent(int level) {
			base.MakeTransparent(level);
			foreach (PartControl subPart in SubParts)
				subPart.MakeTransparent(level);
		}

		public override void RestoreMaterial() {
			base.RestoreMaterial();
			foreach (PartControl subPart in SubParts)
				subPart.RestoreMaterial();
		}

		public override void SetMaterial(Material material, bool overwriteOriginal) {
			base.SetMaterial(material, overwriteOriginal);
			foreach (PartControl subPart in SubParts)
				subPart.SetMaterial(material, overwriteOriginal);
		}

		public override void PaintMeshRecursively(Material material) {
			base.PaintMeshRecursively(material);
			foreach (PartControl subPart in SubParts)
				subPart.PaintMeshRecursively(material);
		}
	}
}
