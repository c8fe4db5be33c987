/*
 * Builds compound parts from lists of sub-part IDs and a connection description, then attaches a
 * print mesh to each. MakeChain turns a start ID, repeated link IDs and an end ID into a
 * description whose parts array holds IDs and whose connections array joins neighbouring indices.
 * Generate instantiates every sub-part, places them by walking the connections outward from part
 * 0, centers them and stores the flattened connection data. Each print mesh goes into printMeshes,
 * and LateUpdate activates every queued mesh and then clears the list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Telretor {
	public class Compounder : MonoBehaviour {

		public const string DescKeyParts = "parts";
		public const string DescKeyConnections = "connections";
		
		public const string PartDescKeyName = "name";
		public const string PartDescKeyTransform = "transform";
		
		/// <summary>
		/// In a connection dictionary, jointPart and socketPart hold sub-part indices, while joint
		/// and socket hold connector indices within those parts.
		/// </summary>
		public const string ConnDescKeyJoint = "joint";
		public const string ConnDescKeyJointPart = "jointPart";
		public const string ConnDescKeySocket = "socket";
		public const string ConnDescKeySocketPart = "socketPart";

		/// <summary>
		/// Filled by Generate and emptied by LateUpdate, so each queued mesh is activated once, on
		/// the frame it was built.
		/// </summary>
		List<GameObject> printMeshes;
		#region Builtins
		void Start() {
			printMeshes = new List<GameObject>();
			// With 4 links and two link IDs the parts become 00333, 00334, 00333, 00334 between
			// start and end, which gives six parts and five connections.
			Make2LinkChain("00332", "00333", "00334", "00335", 4, "00336", "OvalChain_Small");
		}

		void LateUpdate() {
			foreach (GameObject printMesh in printMeshes) {
				printMesh.SetActive(true);
			}
			printMeshes.Clear();
		}
		#endregion

		void Make1LinkChain(string partID, string startPartID, string linkPartID, int links, string endPartID, string printMeshName) {
			string[] linkPartIDs = new string[]{ linkPartID };
			MakeChain(partID, startPartID, linkPartIDs, links, endPartID, printMeshName);
		}
		
		void Make2LinkChain(string partID, string startPartID, string linkPartID1, string linkPartID2, int links, string endPartID, string printMeshName) {
			string[] linkPartIDs = new string[]{ linkPartID1, linkPartID2 };
			MakeChain(partID, startPartID, linkPartIDs, links, endPartID, printMeshName);
		}
		
		void MakeChain(string partID, string startPartID, string[] linkPartIDs, int links, string endPartID, string printMeshName) {
			string printMeshPath = "Kits/0/Models/Jewelry/" + printMeshName;
			
			List<string> subPartIDs = new List<string>();
			subPartIDs.Add(startPartID);
			// Link IDs cycle by i mod the array length, so linkPartIDs must not be empty.
			for (int i=0; i<links; i++) {
				subPartIDs.Add(linkPartIDs[i%linkPartIDs.Length]);
			}
			subPartIDs.Add(endPartID);
			
			List<Dictionary<string, int>> connections = new List<Dictionary<string, int>>();
			// Connector 0 of part i joins connector 0 of part i+1, so n parts give n-1
			// connections.
			for (int i=0; i<subPartIDs.Count-1; i++) {
				Dictionary<string, int> connDesc = new Dictionary<string, int>();
				connDesc[ConnDescKeyJointPart] = i;
				connDesc[ConnDescKeyJoint] = 0;
				connDesc[ConnDescKeySocketPart] = i+1;
				connDesc[ConnDescKeySocket] = 0;
				connections.Add(connDesc);
			}
			
			Dictionary<string, object> description = new Dictionary<string, object>();
			description[DescKeyParts] = subPartIDs.ToArray();
			description[DescKeyConnections] = connections.ToArray();
			
			// Only part 0 receives this half-turn about Z, and later parts take their rotation
			// from it through PositionPart.
			Quaternion part0Rotation = Quaternion.AngleAxis(180, Vector3.forward);
			Generate(partID, description, part0Rotation, printMeshPath);
		}
		
		/// part0Rotation specifies the rotation that should be applied to the first part in this compound, usually to make sure the part faces the right direction
		public CompoundPart Generate(string name, Dictionary<string, object> description, Quaternion part0Rotation, string printMeshPath) {
			GameObject compoundPartGO = new GameObject(name);
			CompoundPart compoundPart = compoundPartGO.AddComponent<CompoundPart>();
			
			string[] subPartNames = description[DescKeyParts] as string[];
			if (subPartNames != null) {
				// Cloning keeps later changes to the caller's array away from the compound part.
				compoundPart.subPartNames = subPartNames.Clone() as string[];
			}
			
			// The three arrays are resized to the sub-part count and are indexed in parallel by
			// sub-part index.
			Array.Resize(ref compoundPart.SubParts, compoundPart.subPartNames.Length);
			Array.Resize(ref compoundPart.subPartPositions, compoundPart.subPartNames.Length);
			Array.Resize(ref compoundPart.subPartRotations, compoundPart.subPartNames.Length);
			for (int i=0; i<compoundPart.subPartNames.Length; i++) {
				string subPartName = compoundPart.subPartNames[i];
				GameObject subPartGO = GameObject.Instantiate(PartSupplier.GetPart(subPartName));
				PartControl subPartControl = subPartGO.GetComponent<PartControl>();
				
				compoundPart.SubParts[i] = subPartControl;
				
				subPartControl.InitConnectors();
				subPartControl.SuperPart = compoundPart;
				subPartControl.transform.SetParent(compoundPart.transform, false);
				// The new compound object sits at the origin with identity rotation, so this world
				// rotation equals the part's local rotation.
				if (i == 0) {
					subPartControl.transform.rotation = part0Rotation;
				}
			}
			
			//determine which part in the compound is going first
			bool[] positioned = new bool[compoundPart.SubParts.Length];
			bool foundFirst = false;
			// Marks only index 0 as positioned, so placement spreads outward from the first part.
			for (int i=0; i<positioned.Length; i++) {
				if (foundFirst) {
					positioned[i] = false;
				} else {
					positioned[i] = true;
					foundFirst = true;
				}
			}
			
			//position subparts based on description of connections
			Dictionary<string, int>[] connections = description[DescKeyConnections] as Dictionary<string, int>[];
			
			List<int> connectionData = new List<int>();
			// Only a connection with exactly one placed side moves the other side onto it. A
			// connection with both sides or neither side placed is recorded but moves nothing, so
			// connections must be ordered to touch an already placed part. In a chain, part i is
			// always placed first, so the socket side moves.
			foreach (Dictionary<string, int> connDesc in connections) {
				int jointPart = connDesc[ConnDescKeyJointPart];
				int jointID = connDesc[ConnDescKeyJoint];
				int socketPart = connDesc[ConnDescKeySocketPart];
				int socketID = connDesc[ConnDescKeySocket];
				
				// Four ints are stored per connection, in the order joint part, joint, socket
				// part, socket.
				connectionData.Add(jointPart);
				connectionData.Add(jointID);
				connectionData.Add(socketPart);
				connectionData.Add(socketID);
				
				Connection conn = compoundPart.ConnectParts(compoundPart.SubParts[jointPart], jointID, compoundPart.SubParts[socketPart], socketID);

				if (positioned[socketPart] && !positioned[jointPart]) {
					PositionPart(conn.Joint, conn.Socket, compoundPart);
					positioned[jointPart] = true;
				}
				else if (!positioned[socketPart] && positioned[jointPart]) {
					PositionPart(conn.Socket, conn.Joint, compoundPart);
					positioned[socketPart] = true;
				}
			}
			
			//center sub parts on compound center
			Vector3 center = compoundPart.Center;
			foreach (PartControl subPart in compoundPart.SubParts) {
				subPart.transform.position = subPart.transform.position - center;
			}
			
			compoundPart.connectionData = connectionData.ToArray();
			
			GameObject printMesh = GameObject.Instantiate(Resources.Load<GameObject>(printMeshPath));
			GameObject meshGO = Util.GetMeshFilterChild(printMesh);
			MeshFilter meshFilter = meshGO.GetComponent<MeshFilter>();
			//center print mesh on mesh filter bounds
			meshGO.transform.position = -meshFilter.mesh.bounds.center;
			meshGO.transform.parent = compoundPart.transform;
			// Sibling index 0 places the mesh ahead of the sub-parts among the compound's
			// children.
			meshGO.transform.SetSiblingIndex(0);
			
			// When the mesh is a child of the prefab, the rest of the prefab instance is destroyed
			// once the mesh has been moved out.
			if (meshGO != printMesh) {
				GameObject.Destroy(printMesh);
			}
			
			printMeshes.Add(meshGO);
			return compoundPart;
		}
		
		/// <summary>
		/// Places the child connector's part so its connector lands on the parent connector. Any
		/// exception is printed and swallowed, which leaves the part where it was even though the
		/// caller still marks it positioned.
		/// </summary>
		void PositionPart(Connector childConnector, Connector parentConnector, CompoundPart compoundPart) {
			try {
				AtomicPart childPart = childConnector.Part;
				AtomicPart parentPart = parentConnector.Part;
				
				Transform parentTransform = parentPart.transform;
				Matrix4x4 parentLocalToWorld = Matrix4x4.TRS(parentTransform.localPosition, parentTransform.localRotation, parentTransform.localScale);
				
				// The rotation delta maps the child connector's orientation onto the parent's, and
				// it is composed with the parent's local rotation.
				Quaternion rotationDelta = PositionalOrientation(parentConnector) * Quaternion.Inverse(PositionalOrientation(childConnector));
				Quaternion childLocalRotation = parentTransform.localRotation * rotationDelta;
				Matrix4x4 rotationDeltaMatrix = Matrix4x4.TRS(Vector3.zero, childLocalRotation, Vector3.one);
				// The position is the parent connector point in compound space minus the child
				// connector offset under the child's new rotation, which makes the two connector
				// points coincide.
				Vector3 childLocalPosition = parentLocalToWorld.MultiplyPoint3x4(parentConnector.Position) - rotationDeltaMatrix.MultiplyPoint3x4(childConnector.Position);
				
				childPart.transform.localRotation = childLocalRotation;
				childPart.transform.localPosition = childLocalPosition;
				
				int childIndex = System.Array.IndexOf(compoundPart.SubParts, childPart);
				if (childIndex >= 0) {
					compoundPart.subPartPositions[childIndex] = childLocalPosition;
					compoundPart.subPartRotations[childIndex] = childLocalRotation;
				}
			}
			catch (System.Exception e) {
				print(e.ToString());
			}
			
		}
		
		Quaternion PositionalOrientation(Connector connector) {
			// A peg faces opposite its Direction so it points into its mate, while other connector
			// types use their Orientation as is.
			if (connector.Type == ConnectorType.Peg) {
				return Quaternion.LookRotation(-connector.Direction, connector.Up);
			} else {
				return connector.Orientation;
			}
		}

	}
}
