using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace Telretor {
	// A single kit part: the part's GameObject (with its collider) holds the mesh child (MeshFilter,
	// MeshRenderer, Displacer) and one child transform per joint and per socket. Its connectors are made
	// once from those transforms; what each one is connected to is kept in jointConnections/socketConnections.
	public class AtomicPart : PartControl {

		// set by the part prefab: connector transforms, and their directions and up vectors in part space
		public Transform[] jointTransforms;
		public Vector3[] jointDirections;
		public Vector3[] jointDirectionsUp;
		public Transform[] socketTransforms;
		public Vector3[] socketDirections;
		public Vector3[] socketDirectionsUp;

		// the (root) part on the other side of each joint and socket, null when open
		[HideInInspector]
		public PartControl[] jointConnections;
		[HideInInspector]
		public PartControl[] socketConnections;

		[HideInInspector]
		[SerializeField]
		PartControl ikParent;

		Joint[] joints;
		Socket[] sockets;

		public override PartControl IKParent { get { return ikParent; } set { ikParent = value; } }

		public override Vector3 Center { get { return PartBounds.center; } }

		public override Bounds PartBounds {
			get {
				MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
				if (renderers.Length == 0)
					return new Bounds(transform.position, Vector3.zero);
				Bounds bounds = renderers[0].bounds;
				for (int i = 1; i < renderers.Length; ++i) {
					bounds.Encapsulate(renderers[i].bounds.min);
					bounds.Encapsulate(renderers[i].bounds.max);
				}
				return bounds;
			}
		}

		public override Transform[] JointTransforms { get { return jointTransforms; } }
		public override Vector3[] JointPositions { get { return LocalPositions(jointTransforms); } }
		public override Vector3[] JointDirections { get { return jointDirections; } }
		public override Vector3[] JointDirectionsUp { get { return jointDirectionsUp; } }

		public override Transform[] Sockets { get { return socketTransforms; } }
		public override Vector3[] SocketPositions { get { return LocalPositions(socketTransforms); } }
		public override Vector3[] SocketDirections { get { return socketDirections; } }
		public override Vector3[] SocketDirectionsUp { get { return socketDirectionsUp; } }

		Vector3[] LocalPositions(Transform[] connectorTransforms) {
			Vector3[] positions = new Vector3[connectorTransforms.Length];
			for (int i = 0; i < positions.Length; ++i)
				positions[i] = transform.InverseTransformPoint(connectorTransforms[i].position);
			return positions;
		}

		public override void InitConnectors() {
			if (joints != null)
				return;
			Array.Resize(ref jointConnections, jointTransforms.Length);
			Array.Resize(ref socketConnections, socketTransforms.Length);
			joints = new Joint[jointTransforms.Length];
			for (int i = 0; i < joints.Length; ++i)
				joints[i] = new Joint(this, i);
			sockets = new Socket[socketTransforms.Length];
			for (int i = 0; i < sockets.Length; ++i)
				sockets[i] = new Socket(this, i);
		}

		public override T[] ConnectorsOfType<T>() {
			InitConnectors();
			if (typeof(T) == typeof(Joint))
				return (T[])(object)joints;
			if (typeof(T) == typeof(Socket))
				return (T[])(object)sockets;
			return new T[0];
		}

		protected override void OnStart() {
			InitConnectors();
			GameObject meshChild = Util.GetMeshFilterChild(gameObject);
			if (meshChild != null) {
				mesh = meshChild.GetComponent<MeshRenderer>();
				displacer = meshChild.GetComponent<Displacer>();
			}
			if (displacer != null && !string.IsNullOrEmpty(displacerData))
				displacer.SetJSON(Json.Deserialize(displacerData) as Dictionary<string, object>);
			if (mesh != null) {
				if (origMaterial != null) {
					SetMaterial(origMaterial);
				} else if (mesh.sharedMaterial != null) {
					origMaterial = mesh.sharedMaterial;
					origColor = origMaterial.color;
				}
			}
		}

		// The atomic part across the parent connector, also when it sits in another compound part
		public AtomicPart AtomicParent {
			get {
				Connector con = ParentConnector;
				if (con == null || !con.IsConnected || con.Compliment == null)
					return null;
				return con.Compliment.Part;
			}
		}

		// The atomic parts whose parent connector leads to this part
		List<AtomicPart> AtomicChildren {
			get {
				List<AtomicPart> atomicChildren = new List<AtomicPart>();
				foreach (Connector c in Connectors) {
					Connector other = c.IsConnected ? c.Compliment : null;
					if (other != null && other.Part.AtomicParent == this)
						atomicChildren.Add(other.Part);
				}
				return atomicChildren;
			}
		}

		// The part on the connector lying opposite the one joining fromPart (as GetOppositeConnectorPosition), null when that connector is open
		public AtomicPart GetOppositeConnectorPart(AtomicPart fromPart) {
			float bestdot = -1;
			Connector best = null;
			Vector3 conPos = GetConnectorPositionFor(fromPart);
			Vector3 dir = (PartBounds.center-conPos).normalized;
			
			foreach (Connector c in Connectors) {
				if (c.IsConnected && c.Compliment.Part == fromPart)
					continue;
				
				float dot = Vector3.Dot(dir, (c.WorldPosition-conPos).normalized);
				if (dot > bestdot) {
					bestdot = dot;
					best = c;
				}
			}
			
			if (best == null || !best.IsConnected)
				return null;
			return best.Compliment.Part;
		}

		public void MoveWithAtomicChildren(Vector3 deltaPosition, bool smooth) {
			if (smooth) {
				gizmo.DesiredPosition += deltaPosition;
			} else {
				transform.position += deltaPosition;
				gizmo.DesiredPosition = transform.position;
				poser.ikPosition = transform.position;
			}
			foreach (AtomicPart child in AtomicChildren) {
				child.MoveWithAtomicChildren(deltaPosition, smooth);
			}
		}

		public void MoveWithAtomicChildrenToTarget(Vector3 target) {
			MoveWithAtomicChildren(target - transform.position, false);
		}

		public void RotateWithAtomicChildren(Quaternion rotation) {
			RotateWithAtomicChildrenAround(transform.position, rotation);
		}

		public void RotateWithAtomicChildrenAround(Vector3 point, Quaternion rotation) {
			RotateAround(point, rotation);
			foreach (AtomicPart child in AtomicChildren) {
				child.RotateWithAtomicChildrenAround(point, rotation);
			}
		}

		// The nearest hit of the ray on the part's collider, else on its mesh bounds
		public override PickInfo Pick(Ray pickRay, float maxDist) {
			RaycastHit hit;
			Collider col = GetComponent<Collider>();
			if (col != null && col.Raycast(pickRay, out hit, maxDist))
				return new PickInfo(this, hit.point);
			float dist;
			if (PartBounds.IntersectRay(pickRay, out dist) && dist >= 0 && dist <= maxDist)
				return new PickInfo(this, pickRay.GetPoint(dist));
			return PickInfo.none;
		}

		// Detail view: the part goes on the "Focus" layer, its displaced mesh on the "Displacer" layer,
		// with a mesh collider for painting once buildCollider is asked
		public override void ActivateDisplacer(bool buildCollider) {
			gameObject.layer = LayerMask.NameToLayer("Focus");
			if (displacer == null)
				return;
			displacer.gameObject.layer = LayerMask.NameToLayer("Displacer");
			if (buildCollider && displacer.GetComponent<MeshCollider>() == null)
				displacer.gameObject.AddComponent<MeshCollider>();
		}

		public override void DeactivateDisplacer() {
			if (displacer != null) {
				MeshCollider mc = displacer.GetComponent<MeshCollider>();
				if (mc != null)
					Destroy(mc);
			}
			Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Default"));
		}

		// Sets the drag and IK targets back onto where the part stands now
		public override void CleanTransforms() {
			gizmo.DesiredPosition = transform.position;
			if (poser != null) {
				poser.ikPosition = transform.position;
				poser.ikRotation = transform.rotation;
			}
		}

		// Rotates the part's geometry (mesh and connectors) about position and moves it by translation, in part space
		public override void TransformGeometry(Vector3 translation, Quaternion rotation, Vector3 position) {
			foreach (Transform child in transform) {
				child.localPosition = rotation * (child.localPosition - position) + position + translation;
				child.localRotation = rotation * child.localRotation;
			}
			foreach (Vector3[] directions in new Vector3[][] { jointDirections, jointDirectionsUp, socketDirections, socketDirectionsUp }) {
				for (int i = 0; i < directions.Length; ++i)
					directions[i] = rotation * directions[i];
			}
		}
	}
}
