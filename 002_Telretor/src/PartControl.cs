/*
 * Abstract Unity base component for one buildable part of a bot. It keeps a tree of ParentPart and
 * children plus joint and socket connectors, which subclasses supply through ConnectorsOfType, and
 * most movement, mirroring, layer and floating calls recurse down that children list. Editor
 * interaction goes through the lazily created gizmo for grabbing, moving and dropping. Update
 * drives drawer spin, swiped-part flight and off-screen trashing, hover motion and highlight color
 * fades. Start runs only once and must run before most other methods, because it sets
 * partTransform, botControl, the open joint and socket lists and the Poser. ReplacePart and
 * DuplicatePartAndChildren rewire connectors, the tree and the bot's Parts and FloatingParts lists
 * together.
 */
using Telretor;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Joint = Telretor.Joint;

public abstract class PartControl : MonoBehaviour
{
	[HideInInspector]
	private Telretor.PartGizmo m_gizmo;
	/// <summary>
	/// Created on first read, so the gizmo exists even before Start runs and every later call
	/// shares it. The gizmo handles grab, move, drop and the smoothed DesiredPosition for this
	/// part.
	/// </summary>
	public Telretor.PartGizmo gizmo {
		get {
			if (m_gizmo == null)
				m_gizmo = new Telretor.PartGizmo(this);
			return m_gizmo;
		}
	}

	public enum PartType {
		HEAD,
		TORSO,
		LIMB,
		WAIST,
		TERMINAL,
		GADGET,
		WEAPON,
		CONNECTOR,
		JEWELRY,
	}

	public const float socketRadius = 0.5f;
	
	public PartType partType;
	public GameObject buildPlateClone;

	public bool blueprint;

	public abstract Vector3 Center { get; }
	
	public abstract PartControl IKParent { get; set; }

	public abstract Vector3[] JointDirectionsUp { get; }
	public abstract Vector3[] JointDirections { get; }
	public abstract Vector3[] JointPositions { get; }

	public abstract Transform[] JointTransforms { get; }

	public int order;
	
	public abstract Bounds PartBounds { get; }

	public bool symmetric;

	/// <summary>
	/// These hold the joint indices, and below them the socket indices, that count as the mirrored
	/// side. IsSymmetricJoint and IsSymmetricSocket search them, and OrientPart mirrors a child
	/// attached at one of them. Null is treated as an empty list.
	/// </summary>
	public int[] symmetricJointIndex;
	public int[] symmetricSocketIndex;

	public bool mirrored;

	public abstract Vector3[] SocketDirections { get; }
	public abstract Vector3[] SocketDirectionsUp { get; }
	public abstract Vector3[] SocketPositions { get; }

	public abstract Transform[] Sockets { get; }
	
	/// <summary>
	/// A non-empty array marks the part as an accessory for IsAccessory and IsTerminatingPart. It
	/// must not be null when those run.
	/// </summary>
	[HideInInspector]
	public int[] pinSockets;
	
	public BotControl botControl;

	[HideInInspector]
	public bool stay;
	public bool floating;
	public bool grounded;
	public bool hovering;
	/// <summary>
	/// The hover target is kept in the grid cube's local space, so the Update lerp still follows it
	/// after the grid rotates. hoverTimer counts down each frame, and UnHover runs when it reaches
	/// zero.
	/// </summary>
	private Vector3 hoverPosition;
	private float hoverTimer;
	[HideInInspector]
	public Vector3 floatingPosition;
	[HideInInspector]
	public bool inDrawer;
	[HideInInspector]
	public bool justPulledFromDrawer;
	[HideInInspector]
	public bool partDrawerGrab;

	/// <summary>
	/// Distance from the bot's position at which GetDropPoint places dropped parts.
	/// </summary>
	float floatDistance = 6.0f;

	public List<PartControl> children = new List<PartControl>();
	
	[HideInInspector]
	public GameObject prefab;
	
	public ConfigurableJoint[] joints;
	[HideInInspector]
	public Quaternion[] initialJointRotations;
	
	/// <summary>
	/// Joint count that IsTerminatingPart compares with the number of connected child connectors.
	/// </summary>
	public int[] slotJoints;
	public int[] insetJoints;
	/// <summary>
	/// CalculatePartEndPosition stores this in partTransform's local space, so GetPartEndPosition
	/// still matches after the part moves.
	/// </summary>
	Vector3 endPosition;
	
	[HideInInspector]
	public bool posing;
	
	public PartControl ParentPart;

	[HideInInspector]
	public MeshRenderer mesh;
	public Material origMaterial;
	public Color origColor;
	
	/// <summary>
	/// Read by IsConnectedToRoot; not written in this class.
	/// </summary>
	public bool connectedToRoot;
	
	public bool isRoot;
	public virtual bool IsRoot {
		get {
			return isRoot;
		}
		set {
			isRoot = value;
		}
	}
	
	/// <summary>
	/// These are local axes, converted with TransformVector before use. primaryAxis drives the
	/// GetConnectorPositionAlongAxis searches. forwardAxis is drawn by OnDrawGizmos and returned by
	/// GetPartOrientation.
	/// </summary>
	public Vector3 primaryAxis = new Vector3(0, 1, 0);
	public Vector3 forwardAxis = new Vector3(0, 0, 1);

	public float spineThreshold = 0.7f;
	
	float rotationOffset;
	Vector3 pivot;
	
	public bool grabbed;
	
	bool connected;

	[HideInInspector]
	public bool frozen;

	/// <summary>
	/// SampleDelta keeps the latest deltaSampleSize drag deltas here. DropAndFloat turns them into
	/// a swipe when their summed length reaches minSwipeDist, measured as a fraction of screen
	/// width.
	/// </summary>
	int deltaSampleSize = 2;
	public List<Vector2> deltaSamples;
	public List<float> timeSamples;
	float minSwipeDist = 0.1f;

	public bool justDetached;
	
	public bool swiped;
	/// <summary>
	/// A swiped part moves by swipeVector every frame and is trashed swipedTimeDelta seconds after
	/// SetSwiped. dontSaveOnTrash skips the structure save when the part goes off screen.
	/// </summary>
	float swipedTimeDelta = 0.5f;
	float swipeForce = 1.0f;
	bool dontSaveOnTrash;
	float swipedPartDieTime;
	Vector3 swipeVector;
	/// <summary>
	/// Cached in Start and read in Update, on this part and its direct children, to tell whether a
	/// swiped part has left the view.
	/// </summary>
	Renderer[] renderers;

	[HideInInspector]
	public Displacer displacer;
	[HideInInspector]
	public string displacerData;

	DestroyAfterTimer destroyAfterTimer;

	public Vector3 orbitNormal = Vector3.up;

	/// <summary>
	/// Leaf children that MarkAppendages parented under this transform. IsHub does not count them
	/// as branches.
	/// </summary>
	List<PartControl> appendages = new List<PartControl>();

	public bool rotatingGrabbed;

	[HideInInspector]
	public Poser poser;
	
	/// <summary>
	/// Drops the last seven characters of the GameObject name. A name shorter than seven characters
	/// makes Substring throw.
	/// </summary>
	public string PartID {
		get {
			return name.Substring(0, name.Length-7);
		}
	}
	
	[HideInInspector]
	public Transform partTransform;

	public PartControl lastConnectedPart;
	public Quaternion detachOrientation;
	
	/// <summary>
	/// Fetched once with GetComponent and then cached. Ground starts this timer and UnGround
	/// cancels it.
	/// </summary>
	DestroyAfterTimer DestroyTimer {
		get {
			if (destroyAfterTimer == null)
				destroyAfterTimer = this.GetComponent<DestroyAfterTimer>();
			return destroyAfterTimer;
		}
	}
	
	float baseSpecular;
	
	public SplineLimit.SocketType socketType;

	public bool noConstraint;

	[HideInInspector]
	public Transform oldParent;
	
	/// <summary>
	/// highlighted is the target state. highlightCurve, while non-null, drives the brightness fade
	/// that Update applies.
	/// </summary>
	private bool highlighted;
	private bool hasStarted;
	private LinearInterpol highlightCurve;
	
	public void OnDrawGizmos() {
		Gizmos.color = Color.blue;
		Gizmos.DrawRay(transform.position, transform.TransformVector(forwardAxis));
	}
	
	public Vector3 GetPartOrientation() {
		return transform.TransformVector(forwardAxis);
	}
	
	/// <summary>
	/// Returns the world rotation unchanged unless the parent connector is connected. Otherwise it
	/// returns Inverse(parentQ) * q, so parentQ * result == q.
	/// </summary>
	public Quaternion GetRelativeOrientation() {
		Quaternion q = GetRotation();
		Connector con = ParentConnector;
		if (con != null && con.IsConnected) {
			Quaternion parentQ = con.Compliment.Part.GetRotation();
			return Quaternion.Inverse(parentQ) * q;
		} else {
			return q;
		}
	}
	
	public float GetSpineThreshold() {
		return spineThreshold;
	}
	
	/// <summary>
	/// Picks the connector whose direction from the part origin best matches primaryAxis in world
	/// space. bestdot starts at -1 and the comparison is strict, so an empty connector list, or a
	/// single connector lying exactly against the axis, gives Vector3.zero. Ties keep the first
	/// connector.
	/// </summary>
	public Vector3 GetConnectorPositionAlongAxisMax() {
		Vector3 axis = transform.TransformVector(primaryAxis);
		Vector3 bestpoint = Vector3.zero;
		float bestdot = -1;
		float dot = -1;
		foreach (Connector c in Connectors) {
			dot = Vector3.Dot(axis, (c.WorldPosition - transform.position).normalized);
			if (bestdot < dot) {
				bestpoint = c.WorldPosition;
				bestdot = dot;
			}
		}
		return bestpoint;
	}
	
	/// <summary>
	/// Same search, but it keeps the smallest dot, so it finds the connector lying most against the
	/// axis. A connector exactly along the axis never beats the start value 1.
	/// </summary>
	public Vector3 GetConnectorPositionAlongAxisMin() {
		Vector3 axis = transform.TransformVector(primaryAxis);
		Vector3 bestpoint = Vector3.zero;
		float bestdot = 1;
		float dot = 1;
		foreach (Connector c in Connectors) {
			dot = Vector3.Dot(axis, (c.WorldPosition - transform.position).normalized);
			if (bestdot > dot) {
				bestpoint = c.WorldPosition;
				bestdot = dot;
			}
		}
		return bestpoint;
	}
	
	public Vector3 GetPrimaryAxis() {
		return primaryAxis;
	}
	
	/// <summary>
	/// &amp;&amp; binds tighter than ||, so a parent connector is always required. The part then
	/// counts as terminating in two cases: it has no connected child connectors and is no
	/// accessory, or its slot joint count equals its child connector count (for example 2 and 2).
	/// </summary>
	public bool IsTerminatingPart() {
		return (ParentConnector != null && (ChildConnectors.Length == 0 && !IsAccessory()
			|| (slotJoints.Length > 0 && slotJoints.Length == ChildConnectors.Length)));
	}
	
	public bool IsAccessory() {
		return pinSockets.Length > 0;
	}
	
	public Transform GetTransform() {
		return transform;
	}
	
	public void SetDesiredPosition(Vector3 position) {
		gizmo.DesiredPosition = position;
	}
	
	public PartControl GetParent() {
		return ParentPart;
	}
	
	/// <summary>
	/// Vector3.zero doubles as the result when there is no connected parent connector.
	/// </summary>
	public Vector3 GetParentConnectorPosition() {
		if (ParentConnector != null && ParentConnector.IsConnected) {
			return ParentConnector.Compliment.WorldPosition;
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// The first connector linked to part wins; the result is Vector3.zero when none is.
	/// </summary>
	public Vector3 GetConnectorPositionFor(PartControl part) {
		foreach (Connector c in Connectors) {
			if (c.IsConnected && c.Compliment.Part == part)
				return c.WorldPosition;
		}
		
		return Vector3.zero;
	}
	
	public GameObject GetGameObject() {
		return gameObject;
	}
	
	/// <summary>
	/// The opposite connector becomes the end point only when it lies almost straight through the
	/// center from the connector (cosine above 0.95) and beyond the center. Otherwise a ray is cast
	/// toward the connector from a start point three times the center offset away, over exactly
	/// that length. Example: center (0,1,0) and connector (0,0,0) give start (0,3,0), direction
	/// (0,-3,0) and length 3. The part sits on the "Active" layer only during the cast. A miss
	/// leaves the default RaycastHit, whose point is Vector3.zero.
	/// </summary>
	private Vector3 CalculatePartEndPosition(Vector3 oppositePosition, Vector3 connectorPosition) {
		Vector3 ret = oppositePosition;
		Vector3 center = Center;
		Vector3 centerToConnector = (center - connectorPosition).normalized;
		Vector3 oppositeToConnector = (oppositePosition - connectorPosition).normalized;
		Vector3 oppositeToCenter = (oppositePosition - center).normalized;
		
		float similarity = Vector3.Dot(centerToConnector, oppositeToConnector);
		float opposition = Vector3.Dot(oppositeToCenter, oppositeToConnector);
		
		if (!(similarity > 0.95f) || !(opposition > 0)) {
			int layer = gameObject.layer;
			gameObject.layer = LayerMask.NameToLayer("Active");
			Vector3 start = 3.0f*(center-connectorPosition) + connectorPosition;
			Vector3 dir = connectorPosition - start;
			RaycastHit hit = new RaycastHit();
			Physics.Raycast(start, dir, out hit, dir.magnitude, 1<<LayerMask.NameToLayer("Active"));
			gameObject.layer = layer;
			ret = hit.point;
		}
		return ret;
	}
	
	/// <summary>
	/// When fromPart is this part, both points are the axis-max connector, so oppositeToConnector
	/// is zero and similarity is 0. The raycast path therefore always runs. The result is cached in
	/// endPosition in local space and also returned.
	/// </summary>
	public Vector3 CalculatePartEndPosition(PartControl fromPart) {
		Vector3 center = Center;
		Vector3 cp = Vector3.zero;
		Vector3 op = Vector3.zero;
		
		if (this == fromPart) {
			cp = GetConnectorPositionAlongAxisMax();
			op = cp;
		} else {
			op = GetOppositeConnectorPosition(fromPart);
			cp = fromPart.GetConnectorPositionFor(this);
		}
		
		endPosition = partTransform.InverseTransformPoint(CalculatePartEndPosition(op, cp));
		return endPosition;
	}
	
	public Vector3 GetPartEndPosition() {
		return partTransform.TransformPoint(endPosition);
	}
	
	/// <summary>
	/// Among connectors not linked to fromPart, keeps the one whose direction from fromPart's
	/// connector is closest to the direction toward the bounds center. Returns Vector3.zero when
	/// there is none.
	/// </summary>
	public Vector3 GetOppositeConnectorPosition(PartControl fromPart) {
		float bestdot = -1;
		float dot = 0;
		Vector3 bestPoint = Vector3.zero;
		Vector3 conPos = GetConnectorPositionFor(fromPart);
		Vector3 dir = (PartBounds.center-conPos).normalized;
		
		foreach (Connector c in Connectors) {
			if (c.IsConnected && c.Compliment.Part == fromPart)
				continue;
			
			Vector3 dir2 = (c.WorldPosition-conPos).normalized;
			dot = Vector3.Dot(dir, dir2);
			if (dot > bestdot) {
				bestdot = dot;
				bestPoint = c.WorldPosition;
			}
		}
		
		return bestPoint;
	}
	
	/// <summary>
	/// Counts children plus one for a parent; connectors are not consulted.
	/// </summary>
	public int GetNumConnections() {
		int c = children.Count;
		if (ParentPart != null)
			++c;
		return c;
	}
	
	public Vector3 GetPosition() {
		return transform.position;
	}
	
	public Quaternion GetRotation() {
		return transform.rotation;
	}
	
	/// <summary>
	/// The parent's part, when there is one, comes first. The loop skips each connector that is its
	/// part's parent connector, so the parent is not added twice.
	/// </summary>
	public List<AtomicPart> GetConnectedParts() {
		List<AtomicPart> parts = new List<AtomicPart>();
		
		if (ParentConnector != null) {
			parts.Add(ParentConnector.Compliment.Part);
		}
		
		foreach (Connector c in Connectors) {
			if (c != null && c != c.Part.ParentConnector && c.IsConnected) {
				parts.Add(c.Compliment.Part);
			}
		}
		
		return parts;
	}
	
	// Use this for initialization
	public void Start () {
		// The hasStarted guard lets DuplicatePartAndChildren call Start directly on a fresh copy
		// without the work running again when Unity calls it later.
		if (hasStarted)
			return;
		hasStarted = true;
		// A selector part with an original material only gets that material and then disables
		// itself, so Update never runs for it.
		if (selectorPart && origMaterial != null) {
			Util.SetObjectAndChildrenMaterial(gameObject, origMaterial);
			enabled = false;
			return;
		}
		
		// The manager and audio objects are optional. Their components stay null when the tags are
		// absent, and the methods that use them check for null.
		GameObject manager = GameObject.FindWithTag(Tags.MANAGERS);
		if (manager != null) {
			modelPersistence = manager.GetComponent<ModelPersistence>();
			appState = manager.GetComponent<StateControl>();
		}
		GameObject audio = GameObject.FindWithTag(Tags.AUDIO);
		if (audio != null) {
			guiAudio = audio.GetComponent<GUIAudio>();
		}
		if (manager != null) {
			GUIController guiControl = manager.GetComponent<GUIController>();
			modDrawer = guiControl.modifyDrawer as ModDrawerRoot;
		}
		
		partTransform = transform;
		
		// A BotControl on the direct transform parent takes precedence over the active bot from
		// persistence.
		if (transform.parent != null && transform.parent.GetComponent<BotControl>() != null) {
			botControl = transform.parent.GetComponent<BotControl>();
		} else if (modelPersistence != null && modelPersistence.activeBot != null) {
			botControl = modelPersistence.activeBot.GetComponent<BotControl>();
		}
		
		// The lists are created before OnStart so subclass setup can fill them.
		openJoints = new List<PartIndexPair>();
		openSockets = new List<PartIndexPair>();
		OnStart();
		
		renderers = GetComponentsInChildren<Renderer>();
		
		// Removes these three components from the part's own GameObject.
		LightningRenderer lr = GetComponent<LightningRenderer>();
		if (lr != null)
			Destroy(lr);
		
		LineRenderer ln = GetComponent<LineRenderer>();
		if (ln != null)
			Destroy(ln);
		
		AudioSource a = GetComponent<AudioSource>();
		if (a != null)
			Destroy(a);
		
		// A Poser is added only when none is assigned, and it is initialized right after.
		if (poser == null) {
			poser = this.gameObject.AddComponent<Poser>();
			poser.Init();
		}
	}
	
	[SerializeField]
	private string[] replacementParts;

	protected abstract void OnStart();
	
	// Update is called once per frame
	public void Update ()
	{
		if (nonInteractive)
			return;
		// Parts in the drawer spin at 30 degrees per second about world up, in the negative
		// direction, while they are not grabbed from the drawer.
		if (inDrawer && !partDrawerGrab) {
			this.transform.Rotate (Vector3.up * Time.deltaTime * -30.0f);
		}
			
		// Only the root of a swiped subtree drives the motion, and MoveWithChildren carries its
		// children along. swipeVector is applied once per frame, not scaled by deltaTime.
		if (swiped && RootPart == this) {
			if (Time.time > swipedPartDieTime)
				Trash();
			MoveWithChildren(swipeVector, false);
			
			// Destroy the part if it is not visible to the camera
			foreach (Renderer r in renderers) {
				// The part is trashed when any of its own renderers is off screen and no renderer
				// of a direct child is visible. Grandchildren are not checked. Saving is skipped
				// for parts pulled from the drawer.
				if (!r.isVisible) {
					bool childrenVisible = false;
					foreach (PartControl child in children) {
						foreach (Renderer cr in child.renderers) {
							if (cr.isVisible) {
								childrenVisible = true;
								break;
							}
						}
					}
					
					if (!childrenVisible) {
						Trash();
						if (modelPersistence != null && !dontSaveOnTrash)
							modelPersistence.SaveActiveStructure(false);
						break;
					}
				}
			}
		}
		
		gizmo.Update();
		
		// p from Highlight rises to at most 0.5, so the base color gains at most (0.05, 0.05,
		// 0.05) and alpha is untouched. The curve is dropped once its position reaches 1.
		if (highlightCurve != null) {
			float p = highlightCurve.V();
			Material[] mats = new Material[mesh.materials.Length];
			for (int i = 0; i < mats.Length; ++i) {
				mats[i] = mesh.materials[i];
				mats[i].color = OrigColor + new Color(0.1f, 0.1f, 0.1f, 0.0f) * p;
			}
			mesh.materials = mats;
			
			if (highlightCurve.Position() >= 1)
				highlightCurve = null;
		}
		
		// The pulse factor (1 + sin(4t)) * 0.5 swings between 0 and 1. That adds up to 0.1 per
		// channel, with a period of about 1.57 seconds.
		if (hovering) {
			Material[] mats = new Material[mesh.materials.Length];
			for (int i = 0; i < mats.Length; ++i) {
				mats[i] = mesh.materials[i];
				mats[i].color = 
					OrigColor + new Color(0.1f, 0.1f, 0.1f, 0.0f) * (1 + Mathf.Sin(Time.time * 4)) * 0.5f;
			}
			mesh.materials = mats;
			
			// Only a part without a parent moves here. Lerping by deltaTime*10 closes about a
			// sixth of the remaining gap per frame at 60 fps, measured in the grid cube's local
			// space.
			if (botControl != null && ParentPart == null) {
				Vector3 relPos = botControl.gridCube.transform.InverseTransformPoint(transform.position);
				Vector3 rel = Vector3.Lerp(relPos, hoverPosition, Time.deltaTime * 10.0f);
				MoveWithChildrenToTarget(botControl.gridCube.transform.TransformPoint(rel));
				
				hoverTimer -= Time.deltaTime;
				if (hoverTimer <= 0)
					UnHover();
			}
		}
	}
	
	/// <summary>
	/// OrigColor is captured from the shared material only when no fade is running. That way a
	/// highlight interrupting a fade-out does not take the partly brightened color as its base. The
	/// new curve starts from the current value and rises to 0.5.
	/// </summary>
	public virtual void Highlight() {
		if (!highlighted && mesh != null) {
			if (highlightCurve == null) {
				OrigColor = mesh.sharedMaterial.color;
			}
			
			float start = highlightCurve == null ? 0 : highlightCurve.V();
			highlightCurve = new LinearInterpol(start, 0.5f, 0.2f);
			highlightCurve.timeWarp = Interpol.SineSlowStartEnd;
			highlighted = true;
		}
	}
	
	/// <summary>
	/// Immediate mode also cancels a fade that is still running after highlighted was cleared. The
	/// gradual fade starts from the current curve value, or 1.0 when there is no curve, and ends at
	/// 0.
	/// </summary>
	public virtual void UnHighlight(bool immediately) {
		if (mesh == null)
			return;
		if (highlighted || (immediately && highlightCurve != null)) {
			if (immediately) {
				SetColor(OrigColor);
				highlightCurve = null;
			} else {
				float start = highlightCurve == null ? 1.0f : highlightCurve.V();
				highlightCurve = new LinearInterpol(start, 0.0f, 0.2f);
				highlightCurve.timeWarp = Interpol.SineSlowStartEnd;
			}
			highlighted = false;
		}
	}

	/// <summary>
	/// mesh must be set. Reading mesh.materials gives this renderer its own material instances, so
	/// the shared material is not recolored.
	/// </summary>
	public virtual void SetColor(Color color) {
		Material[] mats = new Material[mesh.materials.Length];
		for (int i = 0; i < mats.Length; ++i) {
			mats[i] = mesh.materials[i];
			mats[i].color = color;
		}
		mesh.materials = mats;
	}
	
	/// <summary>
	/// Also writes the "_SpecColor" shader property on each instance.
	/// </summary>
	public virtual void SetColor(Color color, Color specular) {
		Material[] mats = new Material[mesh.materials.Length];
		for (int i = 0; i < mats.Length; ++i) {
			mats[i] = mesh.materials[i];
			mats[i].color = color;
			mats[i].SetColor("_SpecColor", specular);
		}
		mesh.materials = mats;
	}

	/// <summary>
	/// Reads only the first material. Returns black when there is no mesh or material.
	/// </summary>
	public Color GetColor() {
		if (mesh != null && mesh.materials.Length > 0 && mesh.materials[0] != null) {
			return mesh.materials[0].color;
		} else {
			return Color.black;
		}
	}

	public Color GetSpecular() {
		if (mesh != null && mesh.materials.Length > 0 && mesh.materials[0] != null) {
			return mesh.materials[0].GetColor("_SpecColor");
		} else {
			return Color.black;
		}
	}
	
	/// <summary>
	/// -1 means opaque. MakeTransparent stores the chosen level, and RestoreMaterial and
	/// SetMaterial set it back to -1.
	/// </summary>
	protected int transparencyLevel = -1;
	
	public virtual bool IsTransparent() {
		return transparencyLevel >= 0;
	}
	
	/// <summary>
	/// Level 0 uses the bot's transparentMaterial0 and any other level uses transparentMaterial1,
	/// in every slot. The current first material is saved as OrigMaterial first, so RestoreMaterial
	/// can bring it back. Nothing happens without a bot or mesh.
	/// </summary>
	public virtual void MakeTransparent(int level) {
		if (botControl != null && mesh != null) {
			OrigMaterial = mesh.material;
			Material[] mats = new Material[mesh.materials.Length];
			for (int i = 0; i < mats.Length; ++i) {
				if (level == 0)
					mats[i] = botControl.transparentMaterial0;
				else
					mats[i] = botControl.transparentMaterial1;
			}
			mesh.materials = mats;
			transparencyLevel = level;
		}
	}
	
	/// <summary>
	/// Every slot gets the single OrigMaterial, whatever materials the mesh had before.
	/// </summary>
	public virtual void RestoreMaterial() {
		if (mesh != null) {
			Material[] mats = new Material[mesh.materials.Length];
			for (int i = 0; i < mats.Length; ++i) {
				mats[i] = OrigMaterial;
			}
			mesh.materials = mats;
			transparencyLevel = -1;
		}
	}
	
	public virtual Material Material {
		get {
			if (mesh != null) {
				return mesh.sharedMaterial;
			} else {
				return null;
			}
		}
	}

	public virtual Material OrigMaterial { get { return origMaterial; } set { origMaterial = value; } }
	public virtual Color OrigColor { get { return origColor; } set { origColor = value; } }
	
	public void SetMaterial(Material material) {
		SetMaterial(material, true);
	}
	
	/// <summary>
	/// With overwriteOriginal, the material and its color become the originals that
	/// RestoreMaterial, highlighting and hovering return to. The transparency level is reset even
	/// without a mesh.
	/// </summary>
	public virtual void SetMaterial(Material material, bool overwriteOriginal) {
		if (mesh != null) {
			Material[] mats = mesh.materials;
			for (int i = 0; i < mats.Length; ++i)
				mats[i] = material;
			mesh.materials = mats;
		}
		if (overwriteOriginal) {
			OrigMaterial = material;
			OrigColor = material.color;
		}
		transparencyLevel = -1;
	}
	
	public void DownScalePart(float maxSize) {
		Vector3 size = PartBounds.size;
		Vector3 scale = new Vector3(1, 1, 1);
		// Axes are handled in turn. When the bounds exceed maxSize on an axis, 1 - maxSize/size is
		// subtracted from all three scale components and the bounds are read again. Example: scale
		// 1, size.x 4 and maxSize 2 subtract 0.5, giving scale 0.5 and size 2.
		if (size.x > maxSize) {
			scale.x = 1.0f - maxSize / size.x;
			transform.localScale -= new Vector3(scale.x, scale.x, scale.x);
		}
		size = PartBounds.size;
		if (size.y > maxSize) {
			scale.y = 1.0f - maxSize / size.y;
			transform.localScale -= new Vector3(scale.y, scale.y, scale.y);
		}
		size = PartBounds.size;
		if (size.z > maxSize) {
			scale.z = 1.0f - maxSize / size.z;
			transform.localScale -= new Vector3(scale.z, scale.z, scale.z);
		}
		
		transform.localScale.Scale(scale);
	}
	
	public void DownScalePartVolume(float maxVolume) {
		// Sets a uniform absolute scale from the cube root of the volume ratio. A volume of 8 with
		// maxVolume 1 gives scale 0.5. The previous local scale is replaced, not multiplied, and
		// parts already within the limit are left alone.
		MeshFilter mf = mesh.GetComponent<MeshFilter>();
		float[] areaAndVolume = MeshUtils.MeshAreaAndVolume(mf.mesh, 1);
		float volume = areaAndVolume[1];
		if (volume > maxVolume) {
			float scale = Mathf.Pow(maxVolume / volume, 1.0f / 3.0f);
			transform.localScale = Vector3.one * scale;
		}
	}
	
	public bool IsSymmetricJoint(int joint) {
		if (symmetricJointIndex == null) {
			return false;
		}
		for (int i = 0; i < symmetricJointIndex.Length; ++i) {
			if (symmetricJointIndex[i] == joint) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsSymmetricSocket(int socket) {
		if (symmetricSocketIndex == null) {
			return false;
		}
		for (int i = 0; i < symmetricSocketIndex.Length; ++i) {
			if (symmetricSocketIndex[i] == socket) {
				return true;
			}
		}
		return false;
	}
	
	public void AddChild(PartControl child) {
		children.Add(child);
	}
	
	public void RemoveChild(PartControl child) {
		// Matches by instance ID and removes only the first match, then trims the list's capacity.
		int id = child.GetInstanceID();
		for (int i = 0; i < children.Count; ++i) {
			if (children[i].GetInstanceID() == id) {
				children.RemoveAt(i);
				break;
			}
		}
		children.TrimExcess();
	}
	
	public int GetIndexForConnectionTo(PartControl part) {
		// Joint indices are checked before socket indices, and the returned index does not say
		// which kind matched. Returns -1 when no connector reaches part.
		for (int i = 0; i < JointConnections.Length; ++i) {
			if (JointConnections[i] == part) {
				return i;
			}
		}
		for (int i = 0; i < SocketConnections.Length; ++i) {
			if (SocketConnections[i] == part) {
				return i;
			}
		}
		return -1;
	}
	
	public void AttachJoint(PartControl socketPart, int jointIndex, int socketIndex) {
		// Links both sides: this part's joint jointIndex points to socketPart, and socketPart's
		// socket socketIndex points back here. A placeholder tagged "EmptyJoint" on that joint is
		// destroyed first. When initialJointRotations is non-empty, it records socketPart's world
		// rotation at that joint index.
		if (JointConnections[jointIndex] != null && JointConnections[jointIndex].tag == "EmptyJoint") {
			Destroy(JointConnections[jointIndex]);
			JointConnections[jointIndex] = null;
		}
		JointConnections[jointIndex] = socketPart;
		if (initialJointRotations.Length > 0)
			initialJointRotations[jointIndex] = socketPart.transform.rotation;
		
		socketPart.SocketConnections[socketIndex] = this;
	}
	
	public void SetParent(PartControl partControl) {
		SetParent(partControl, -1);
	}
	
	public void SetParent(PartControl partControl, int jointIndex) {
		// A jointIndex of -1 means the link runs through one of this part's joints rather than a
		// parent joint, and Separate relies on this to find which slots to clear. Nothing changes
		// when partControl is already the parent.
		if (ParentPart != partControl) {
			ParentPart = partControl;
			parentJointIndex = jointIndex;
			ParentPart.AddChild(this);
		}
	}
	
	public void Align(Vector3 to, Vector3 toUp, Vector3 along, Vector3 alongUp, Vector3 around) {
		Align(to, toUp, along, alongUp, around, false);
	}
	
	public void Align(Vector3 to, Vector3 toUp, Vector3 along, Vector3 alongUp, Vector3 around, bool smooth) {
		GetAlignRotation(to, toUp, along, alongUp, around, true, smooth);
	}
	
	public Quaternion GetAlignRotation(Vector3 to, Vector3 toUp, Vector3 along, Vector3 alongUp, Vector3 around) {
		return GetAlignRotation(to, toUp, along, alongUp, around, false, false);
	}
	
	public Quaternion GetAlignRotation(Vector3 to, Vector3 toUp, Vector3 along, Vector3 alongUp, Vector3 around, 
		bool applyRotation, bool smooth) {
		// First turns along onto to, skipped when they are already aligned, then turns the carried
		// alongUp onto toUp. When the two up vectors are parallel or opposite their cross product
		// is zero, so the axis falls back to to and a flip happens about the aligned direction.
		// With applyRotation, the result is applied to the whole subtree about around, smoothed
		// through the gizmo when smooth is set.
		Quaternion my_rotation = Quaternion.identity;
		if (!Mathf.Approximately(Vector3.Angle(along, to), 0))
			my_rotation = Quaternion.FromToRotation(along, to);
		alongUp = my_rotation * alongUp;
		float theta = Vector3.Angle(alongUp, toUp);
		Vector3 perp = to;
		
		if (theta != 0 && theta != 180) {
			perp = Vector3.Cross(alongUp, toUp);
		}
		Quaternion rq = Quaternion.AngleAxis(theta, perp);
		my_rotation = rq * my_rotation;
		
		if (applyRotation) {
			float angle = 0;
			Vector3 axis = Vector3.zero;
			
			my_rotation.ToAngleAxis(out angle, out axis);
			RotateWithChildrenAround(around, angle, axis, smooth, gizmo.DesiredPosition);
		}
		return my_rotation;
	}
	
	public void OrientPart(PartControl parentPart, int jointIndex, int socketIndex) {
		// A child should be mirrored when it attaches at a symmetric joint or socket of the
		// parent, and a mirrored parent inverts that choice. For example, a non-symmetric joint on
		// a mirrored parent yields a mirrored child. Mirror is called only when the current state
		// differs.
		bool partShouldBeMirrored = false;
		if (jointIndex != -1 && parentPart.IsSymmetricJoint(jointIndex)) {
			partShouldBeMirrored = true;
		} else if (socketIndex != -1 && parentPart.IsSymmetricSocket(socketIndex)) {
			partShouldBeMirrored = true;
		}
		
		if (parentPart.mirrored) {
			if (!mirrored && !partShouldBeMirrored) {
				Mirror(true);
			} else if (mirrored && partShouldBeMirrored) {
				Mirror(false);
			}
		} else {
			if (!mirrored && partShouldBeMirrored) {
				Mirror(true);
			} else if (mirrored && !partShouldBeMirrored) {
				Mirror(false);
			}
		}
	}
	
	public void Mirror(bool mirror) {
		// Only symmetric parts reflect their directions, and only on a state change. Every child
		// is still recursed and set to the same state.
		if (symmetric && mirror != mirrored) {
			MirrorDirections();
		}
		for (int i = 0; i < children.Count; ++i) {
			children[i].Mirror(mirror);
		}
		
		mirrored = mirror;
	}
	
	public void MirrorDirections() {
		// Reflecting across the plane with normal -x negates only the x component, so (1, 0, 2)
		// becomes (-1, 0, 2). The writes last only if the subclass getters return their stored
		// arrays.
		for (int i = 0; i < JointDirections.Length; ++i) {
			JointDirections[i] = Vector3.Reflect(JointDirections[i], -Vector3.right);
		}
		
		for (int i = 0; i < SocketDirections.Length; ++i) {
			SocketDirections[i] = Vector3.Reflect(SocketDirections[i], -Vector3.right);
		}
	}
	
	[HideInInspector]
	public int parentJointIndex = -1;
	
	public void RemoveFromControl() {
		if (botControl != null)
			botControl.RemovePart(this);
	}

	public void Detach(Vector2 position) {
		// The zero move below re-syncs gizmo.DesiredPosition and poser.ikPosition with the current
		// transforms across the subtree before dragging starts. lastConnectedPart and
		// detachOrientation keep the old parent and rotation; ParentPart itself is not cleared
		// here.
		poser.DeactivatePose(false, false, true);
		int childrenCount = 0;
		foreach (Transform child in transform) {
			++childrenCount;
		}
		Grab(position);
		Vector3 dir = Vector3.zero;
		if (ParentPart != null) {
			dir = (transform.position - ParentPart.transform.position).normalized;
		} else {
			dir = -Vector3.up;
		}
		lastConnectedPart = ParentPart;
		
		if (dir != Vector3.zero) {
			MoveWithChildren(Vector3.zero, false);
		}
		justDetached = true;
		gizmo.Detaching = true;
		detachOrientation = transform.rotation;
	}
	
	public void Grab(Vector2 position) {
		gizmo.Grab(position);
	}

	public void RotateGrab(Vector2 position, Vector2 deltaPosition) {
		// The drag direction is compared with the direction from the touch point to the part's
		// screen position, and the sign of the angle difference picks the turn direction. The
		// subtree turns smoothly about world forward through the part, by half the drag length in
		// degrees: a 20 pixel drag turns it 10 degrees.
		if (nonInteractive || botControl == null)
			return;
		Vector2 transDir = deltaPosition;
		Vector2 controlDir = Vector2.zero;
		controlDir = botControl.editorCamera.WorldToScreenPoint(transform.position)-(Vector3)position;
		float transAngle = Mathf.Atan2(transDir.y, transDir.x);
		float controlAngle = Mathf.Atan2(controlDir.y, controlDir.x);
		float angle = controlAngle - transAngle;
		if (angle > Mathf.PI) {
			angle = -angle + Mathf.PI/2;
		} else if (angle < -Mathf.PI) {
			angle = -angle -Mathf.PI/2;
		}
		float mag = transDir.magnitude;
		if (angle < 0)
			mag *= -1;
		RotateWithChildrenAround(transform.position, mag*0.5f, Vector3.forward, true, gizmo.DesiredPosition);
		rotatingGrabbed = true;
	}

	public void StopRotateGrab() {
		rotatingGrabbed = false;
	}
	
	public void Move(Vector2 position, Vector2 deltaPosition) {
		if (!nonInteractive)
			gizmo.Move(position, deltaPosition); 		
	}
	
	public void SampleDelta(Vector2 deltaPosition) {
		// Works as a two-slot window: with samples [a, b], a new delta c shifts them to [b, c].
		// timeSamples is kept in step.
		if (deltaSamples.Count < deltaSampleSize) {
			deltaSamples.Add(deltaPosition);
			timeSamples.Add(Time.time);
		} else {
			for (int i = 0; i < deltaSamples.Count-1; ++i) {
				deltaSamples[i] = deltaSamples[i+1];
				timeSamples[i] = timeSamples[i+1];
			}
			
			deltaSamples[deltaSamples.Count-1] = deltaPosition;
			timeSamples[timeSamples.Count-1] = Time.time;
		}
	}
	
	public void MoveWithChildren(Vector3 deltaPosition, bool smooth) {
		// Smooth mode only shifts the gizmo's target. Immediate mode moves the transform and sets
		// the gizmo target and IK position to match, so later smoothing does not pull it back.
		// Recursion follows the children list, not the transform hierarchy.
		if (smooth) {
			gizmo.DesiredPosition += deltaPosition;
		} else {
			transform.position += deltaPosition;
			gizmo.DesiredPosition = transform.position;
			poser.ikPosition = transform.position;
		}
		foreach (PartControl child in children) {
			child.MoveWithChildren(deltaPosition, smooth);
		}
	}
	
	public void MoveWithChildrenToTarget(Vector3 target) {
		MoveWithChildrenToTarget(target, false);
	}
	
	public void MoveWithChildrenToTarget(Vector3 target, bool smooth) {
		// Measuring from DesiredPosition in smooth mode makes repeated calls aim at the same
		// target. Without it, moves would add up while the part is still catching up.
		Vector3 moveDir = Vector3.zero;
		if (smooth) {
			moveDir = target - gizmo.DesiredPosition;
		} else {
			moveDir = target - transform.position;
		}
		MoveWithChildren(moveDir, smooth);
	}

	public void RotateAround(Vector3 point, Quaternion rotation) {
		float angle = 0;
		Vector3 axis = Vector3.zero;
		rotation.ToAngleAxis(out angle, out axis);
		RotateAround(point, angle, axis);
	}
	
	public void RotateAround(Vector3 point, float angle, Vector3 axis) {
		// Turns only this transform and snaps the gizmo target to the new position.
		transform.RotateAround(point, axis, angle);
		gizmo.DesiredPosition = transform.position;
	}
	
	public void RotateWithChildrenToTarget(Vector3 point, Quaternion rotation) {
		// target * Inverse(current) is the world-space turn that, applied to the current rotation,
		// gives target. It is split into angle and axis so the children orbit point along with it.
		Quaternion rot = rotation * Quaternion.Inverse(transform.rotation);
		float a1 = 0; Vector3 a2 = Vector3.zero;
		rot.ToAngleAxis(out a1, out a2);
		
		RotateWithChildrenAround(point, a1, a2);
	}
	
	public virtual void RotateWithChildrenAround(Vector3 point, Quaternion rotation) {
		float angle = 0;
		Vector3 axis = Vector3.zero;
		rotation.ToAngleAxis(out angle, out axis);
		RotateWithChildrenAround(point, angle, axis);
	}
	
	public void RotateWithChildrenAround(Vector3 point, float angle, Vector3 axis) {
		RotateWithChildrenAround(point, angle, axis, false, Vector3.zero);
	}
	
	public void RotateWithChildrenAround(Vector3 point, float angle, Vector3 axis, bool smooth, Vector3 desired) {
		// Smooth mode turns the transform now but orbits the gizmo target about desired instead of
		// point. Callers pass the grabbed part's DesiredPosition, which leaves that target fixed
		// while the children's targets swing around it. Immediate mode snaps each target to its
		// transform.
		if (smooth) {
			transform.RotateAround(point, axis, angle);
			gizmo.DesiredPosition = Util.RotateVectorAroundPoint(gizmo.DesiredPosition, desired, angle, axis);
		} else {
			RotateAround(point, angle, axis);
		}
		foreach (PartControl child in children) {
			child.RotateWithChildrenAround(point, angle, axis, smooth, desired);
		}
	}
	
	public virtual void RotateBy(Quaternion rotation) {
		transform.rotation = rotation * transform.rotation;
	}
	
	public virtual void RotatePartAround(Vector3 point, Vector3 axis, float angle) {
		transform.RotateAround(point, axis, angle);
	}
	
	public void RotateWithChildrenToTarget(Quaternion target) {
		Quaternion rot = target * Quaternion.Inverse(transform.rotation);
		float a1 = 0; Vector3 a2 = Vector3.zero;
		rot.ToAngleAxis(out a1, out a2);
		RotateWithChildrenAround(transform.position, a1, a2);
	}
	
	public virtual void RotateWithChildren(Quaternion rotation) {
		RotateWithChildren(rotation, transform.position);
	}
	
	public virtual void RotateWithChildren(Quaternion rotation, Vector3 around) {
		// Turns the orientation and orbits the position about around, with the same pivot for
		// every descendant. The single-argument form pivots on this part, so its children swing
		// around it. The gizmo target is not updated here.
		transform.rotation = rotation * transform.rotation;
		transform.position = Util.RotateVectorAroundPoint(transform.position, around, rotation);
		foreach (PartControl child in children) {
			child.RotateWithChildren(rotation, around);
		}
	}
	
	public void CameraOrbit(float angle, Vector3 around) {
		// Turns the part tree, the grid cube and the floating parts by the same angle about
		// orbitNormal, so they keep their places relative to each other.
		if (botControl == null)
			return;
		RotateWithChildrenAround(around, angle, orbitNormal);
		botControl.gridCube.transform.RotateAround(around, orbitNormal, angle);
		botControl.RotateFloatingAround(around, orbitNormal, angle);
	}
	
	public void CameraTilt(float angle, Vector3 around) {
		if (botControl == null)
			return;
		// orbitNormal itself is tilted about world x, so later orbits turn about the tilted up
		// direction.
		orbitNormal = Util.RotateVectorAroundPoint(orbitNormal, Vector3.zero, angle, Vector3.right);
		RotateWithChildrenAround(around, angle, Vector3.right);
		botControl.gridCube.transform.RotateAround(around, Vector3.right, angle);
		botControl.RotateFloatingAround(around, Vector3.right, angle);
	}
	
	public void PartOrbit(float angle) {
		if (botControl == null)
			return;
		// The bot's own transform turns about this part's position; the part tree is not moved
		// through its own methods.
		botControl.GetTransform().RotateAround(transform.position, Vector3.up, angle);
	}
	
	public void PartTilt(float angle, Vector2 point) {
		if (botControl == null)
			return;
		// Uses the ray through the given x at mid-height of the screen, negates its x and turns it
		// 90 degrees about world up. The result is the tilt axis through this part.
		point.y = Screen.height / 2;
		Ray ray = botControl.editorCamera.ScreenPointToRay(point);
		Vector3 pointVec = ray.direction;
		pointVec.x *= -1;
		Vector3 dir = Util.RotateVectorAroundPoint(pointVec, Vector3.zero, 90, Vector3.up);
		botControl.GetTransform().RotateAround(transform.position, dir, angle);
	}
	
	GUIAudio guiAudio;
	
	ModDrawerRoot modDrawer;
	
	public void PlaySound(string sound) {
		if(guiAudio != null) {
			guiAudio.Play(sound);
		}
	}
	
	public bool Drop() {
		return gizmo.Drop();
	}
	
	public void Hover(float time, Vector3 position, Quaternion rotation) {
		// Only a floating part with a bot hovers. It snaps to position and rotation, then targets
		// a spot 0.8 units along world x on the side of the bot it is on (positive when its x is
		// not less than the bot's) and 0.5 units along -z. For example, a part right of the bot at
		// p targets p + (0.8, 0, -0.5), stored in grid cube space.
		if (!floating || botControl == null)
			return;
		
		MoveWithChildrenToTarget(position);
		RotateWithChildrenToTarget(rotation);
		
		int posneg = transform.position.x >= botControl.GetTransform().position.x ? 1 : -1;
		
		hoverPosition = position + Vector3.right*0.8f*posneg - Vector3.forward*0.5f;
		hoverPosition = botControl.gridCube.transform.InverseTransformPoint(hoverPosition);
		hoverTimer = time;
		
		SetHovering(true);
	}
	
	public void UnHover() {
		// Ends the hover by placing the part at the drop point along the camera ray, resetting
		// rotation to identity and clearing both hover color and highlight.
		if (!hovering || botControl == null)
			return;
		print("Unhovering!");
		Vector3 dp = GetDropPoint(transform.position, transform.position - botControl.editorCamera.transform.position);
		MoveWithChildrenToTarget(dp);
		RotateWithChildrenToTarget(Quaternion.identity);
		
		hoverTimer = 0;
		SetHovering(false);
		
		UnHighlight(true);
	}
	
	public void SetHovering(bool state) {
		// Restores the original color and puts the whole object hierarchy on the "Highlight" or
		// "Default" layer. The children list is recursed as well.
		hovering = state;
		
		SetColor(OrigColor);
		string layerName = state ? "Highlight" : "Default";
		Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer(layerName));
		for (int i = 0; i < children.Count; ++i) {
			children[i].SetHovering(state);
		}
	}
	
	public void EmplacePart(PartControl part) {
		// Takes over the old part's pose and orbit normal, then lets the subclass copy its own
		// state through OnReplacePart.
		transform.position = part.transform.position;
		transform.rotation = part.transform.rotation;
		orbitNormal = part.orbitNormal;
		OnReplacePart(part);
	}
	
	public virtual void ReplacePart(PartControl part) {
		// This part takes over the old part's place in the tree, its place as the bot's root or in
		// the bot's parts list, and its connections; then the old object is destroyed. The
		// children are copied into a new list and re-pointed to this part.
		EmplacePart(part);
		ParentPart = part.ParentPart;
		children = new List<PartControl>(part.children);
		botControl = part.botControl;
		
		if (ParentPart != null) {
			ParentPart.RemoveChild(part);
			ParentPart.AddChild(this);
		} else if (botControl != null) {
			botControl.SetRootPart(this);
		}
		
		foreach (PartControl child in children) {
			child.ParentPart = this;
		}
		
		parentJointIndex = part.parentJointIndex;
		transform.parent = part.transform.parent;
		
		IsRoot = part.IsRoot;
		
		// Connections
		for (int i = 0; i < Connectors.Length && i < part.Connectors.Length; ++i) {
			// Connectors are paired by index, which assumes the replacement lists them in the same
			// order; indices past the shorter array are dropped. Each new connector is joined with
			// the old connector's partner, whichever of the two is the joint. A pair of the same
			// kind is skipped.
			Connector o = part.Connectors[i];
			if (!o.IsConnected)
				continue;
			Connector n = Connectors[i];
			
			Joint j = n is Joint ? n as Joint : o.Compliment as Joint;
			Socket s = n is Socket ? n as Socket : o.Compliment as Socket;
			
			if (j == null || s == null)
				continue;
			
			Connection c = new Connection(j, s);
			c.ConnectRoots();
		}
		
		IKParent = part.ParentPart;
		
		CleanTransforms();
		
		// Different names mean a different part shape, so the subtree is shifted until connection
		// points meet again. First this part is aligned against its parent, then each other
		// neighbor against this part.
		if (gameObject.name != part.gameObject.name) {
			Vector3 parentOrigin = Vector3.zero;
			Vector3 origin = Vector3.zero;
			int jointIndex = 0;
			int socketIndex = 0;
			
			if (ParentPart != null) {
				socketIndex = Util.GetSocketIndex(ParentPart, this);
				jointIndex = Util.GetJointIndex(ParentPart, this);
				
				// socketIndex != -1 means the parent holds this part at a socket, so this part's
				// joint is moved onto that socket. Otherwise the parent's joint is matched with
				// this part's socket.
				if (socketIndex != -1) {
					parentOrigin = ParentPart.transform.TransformPoint(ParentPart.SocketPositions[socketIndex]);
					jointIndex = Util.GetJointIndex(this, ParentPart);
					origin = transform.TransformPoint(JointPositions[jointIndex]);
					MoveWithChildren(parentOrigin - origin, false);
				} else if (jointIndex != -1) {
					origin = ParentPart.transform.TransformPoint(ParentPart.JointPositions[jointIndex]);
					socketIndex = Util.GetSocketIndex(this, ParentPart);
					parentOrigin = transform.TransformPoint(SocketPositions[socketIndex]);
					
					MoveWithChildren(origin - parentOrigin, false);
				}
			}
			
			for (int i = 0; i < SocketConnections.Length; ++i) {
				if (SocketConnections[i] != null && SocketConnections[i] != ParentPart) {
					jointIndex = Util.GetJointIndex(SocketConnections[i], this);
					origin = SocketConnections[i].transform.TransformPoint(SocketConnections[i].JointPositions[jointIndex]);
					parentOrigin = transform.TransformPoint(SocketPositions[i]);
					
					SocketConnections[i].MoveWithChildren(parentOrigin - origin, false);
				}
			}
			
			for (int i = 0; i < JointConnections.Length; ++i) {
				if (JointConnections[i] != null && JointConnections[i] != ParentPart) {
					socketIndex = Util.GetSocketIndex(JointConnections[i], this);
					parentOrigin = JointConnections[i].transform.TransformPoint(JointConnections[i].SocketPositions[socketIndex]);
					origin = transform.TransformPoint(JointPositions[i]);
					
					JointConnections[i].MoveWithChildren(origin - parentOrigin, false);
				}
			}
		}
		
		if (botControl != null) {
			// Writing this part into the old part's slot keeps its index in the bot's Parts list.
			// The part also stops floating.
			int partIndex = botControl.Parts.IndexOf(part);
			if (partIndex != -1) {
				botControl.Parts[partIndex] = this;
			} else {
				Debug.Log("Replace part index not found.");
			}
			
			floating = false;
			botControl.RemoveFloatingPart(this);
		}
		
		// Unparenting first takes the old object out of the bot's hierarchy right away, since
		// Destroy only takes effect at the end of the frame.
		part.transform.parent = null;
		Destroy(part.gameObject);
	}
	
	public void Separate() {
		// A root part becomes floating and the bot's root is emptied. Otherwise only the
		// connection slots on both sides are cleared: either the parent's joint plus this part's
		// first socket pointing to it, or this part's first joint plus the parent's first socket
		// pointing back. ParentPart stays set.
		if (ParentPart == null) {
			Float();
			IsRoot = true;
			if (botControl != null) {
				botControl.EmptyRoot();
			}
		} else {
			ParentPart.RemoveChild(this);
			if (parentJointIndex != -1) {
				ParentPart.JointConnections[parentJointIndex] = null;
				parentJointIndex = -1;
				
				for (int i = 0; i < SocketConnections.Length; ++i) {
					if (SocketConnections[i] == ParentPart) {
						SocketConnections[i] = null;
						break;
					}
				}
			} else {
				for (int i = 0; i < JointConnections.Length; ++i) {
					if (JointConnections[i] == ParentPart) {
						JointConnections[i] = null;
						break;
					}
				}
				for (int i = 0; i < ParentPart.SocketConnections.Length; ++i) {
					if (ParentPart.SocketConnections[i] == this) {
						ParentPart.SocketConnections[i] = null;
						break;
					}
				}
			}
		}
	}
	
	public void SetParentWithChildren(Transform parent) {
		// Every descendant gets the same transform parent, so the hierarchy under parent becomes
		// flat.
		transform.parent = parent;
		foreach (PartControl child in children) {
			child.SetParentWithChildren(parent);
		}
	}
	
	public Vector3 GetDropPoint(Vector3 position, Vector3 screenVector) {
		// Finds the point along screenVector from position that lies floatDistance from the bot,
		// using the law of sines in the triangle of position, bot and drop point. 0.01745329
		// converts degrees to radians. Example: floatDistance 6, a 30 degree angle and the bot 6
		// away give h = 12, 30 degrees at the drop point, 120 at the bot, and depth = 12 * sin 120
		// ≈ 10.39.
		if (botControl == null)
			return Vector3.zero;
		Vector3 distVec = botControl.GetTransform().position - position;
		
		float angleRad = 0.01745329f * Vector3.Angle(distVec, screenVector);
		float h = floatDistance / Mathf.Sin(angleRad);
		float angleDist = Mathf.Asin(distVec.magnitude/h);
		float angleH = Mathf.PI - angleDist - angleRad;
		float depth = h * Mathf.Sin(angleH);
		return position + screenVector.normalized * depth;
	}
	
	public void DropAndFloat() {
		// After the subtree is floated and placed, its up direction is turned to the grid's up, or
		// to world up when the bot is empty, and then it is grounded.
		if (botControl == null)
			return;
		Float();
		Vector3 dp = GetDropPoint(transform.position, transform.position - botControl.editorCamera.transform.position);
		MoveWithChildrenToTarget(dp, false);
		
		if (!botControl.IsEmpty) {
			RotateWithChildren(Quaternion.FromToRotation(transform.up, botControl.gridCube.transform.up));
		} else {
			RotateWithChildren(Quaternion.FromToRotation(transform.up, Vector3.up));
		}
		
		Ground();
		
		// A swipe needs a full window of samples. avgDelta holds their sum over screen width,
		// while dir holds their mean. Example: deltas (60, 0) and (40, 0) on a 1000 pixel screen
		// give 0.1, enough for minSwipeDist, and a swipe of (1, 0, 0) per frame. UnFloat(false)
		// reparents the part under the bot without adding it back to the parts list.
		if (deltaSamples != null && deltaSamples.Count == deltaSampleSize) {
			Vector2 avgDelta = Vector2.zero;
			Vector2 dir = Vector2.zero;
			for(int i = 0; i < deltaSamples.Count; ++i) {
				avgDelta += deltaSamples[i]; 
			}
			dir = avgDelta/deltaSampleSize/Screen.width;
			avgDelta /= Screen.width;
			
			if (avgDelta.magnitude >= minSwipeDist) {
				SetSwiped(dir.normalized*swipeForce);
				UnFloat(false);
				
				if (justPulledFromDrawer)
					dontSaveOnTrash = true;
			}
		}
		
		// Other way to discard parts
		if (appState != null) {
			// In the trash zone the part is flung outward from the screen center at a sixth of the
			// swipe force.
			bool inTrashZone = appState.IsInTrashZone(transform.position);

			if (inTrashZone) {
				Vector2 pos = botControl.editorCamera.WorldToScreenPoint(transform.position);
				Vector2 cen = new Vector2(Screen.width/2, Screen.height/2);
				SetSwiped(((pos - cen).normalized * swipeForce) / 6.0f);
				UnFloat(false);
			}
		}
	}
	
	private void SetSwiped(Vector3 newSwipeVector) {		
		// Callers pass Vector2 values, which convert with z = 0, so swipe motion stays in world x
		// and y.
		swipeVector = newSwipeVector;
		swiped = true;
		swipedPartDieTime = Time.time + swipedTimeDelta;
	}
	
	public void Float() {
		// Recursively, each part leaves the transform hierarchy with unit scale, leaves the bot's
		// parts list and joins its floating list.
		floating = true;
		transform.parent = null;
		transform.localScale = Vector3.one;
		RemoveFromControl();
		if (botControl != null)
			botControl.AddFloatingPart(this);
		for (int i = 0; i < children.Count; ++i) {
			children[i].Float();
		}
	}
	
	public void UnFloat() {
		UnFloat(true);
	}
	
	public void UnFloat(bool addToControl) {
		// Does nothing for a non-floating part or without a bot. With addToControl false the
		// subtree stays out of the bot's parts list, as happens for swiped parts.
		if (!floating || botControl == null)
			return;
		floating = false;
		transform.parent = botControl.GetTransform();
		botControl.RemoveFloatingPart(this);
		if (addToControl)
			botControl.AddPart(this);
		for (int i = 0; i < children.Count; ++i) {
			children[i].UnFloat(addToControl);
		}
	}
	
	public void RemoveFromFloatingList() {
		// Registers the whole subtree through botControl.AddGrabbedPart.
		if (botControl != null)
			botControl.AddGrabbedPart(this);
		for (int i = 0; i < children.Count; ++i) {
			children[i].RemoveFromFloatingList();
		}
	}
	
	public void Ground() {
		// The grounded flag makes this safe to repeat. Only the first call doubles the box
		// collider's size (or, without a box, the sphere's radius, e.g. 0.5 becomes 1) and starts
		// the destroy timer. UnGround halves it again and cancels the timer, recursing the same
		// way.
		if (!grounded) {
			BoxCollider bc = GetComponent<BoxCollider>();
			SphereCollider sc = GetComponent<SphereCollider>();
			if (bc != null) {
				bc.size *= 2;
			} else if (sc != null) {
				sc.radius *= 2;
			}
			DestroyTimer.StartTimer();
		}
		grounded = true;
		foreach (PartControl child in children) {
			child.Ground();
		}
	}
	
	public void UnGround() {
		if (grounded) {
			BoxCollider bc = GetComponent<BoxCollider>();
			SphereCollider sc = GetComponent<SphereCollider>();
			if (bc != null) {
				bc.size *= 0.5f;
			} else if (sc != null) {
				sc.radius *= 0.5f;
			}
			DestroyTimer.CancelTimer();
		}
		grounded = false;
		foreach (PartControl child in children) {
			child.UnGround();
		}
	}
	
	public void ActivatePose(Finger finger) {
		poser.ActivatePose(finger);
	}
	
	public bool Pose(Finger finger) {
		return poser.Pose(finger.position);
	}
	
	public void Trash() {
		// Float first takes the part out of the bot's parts list, and the next call removes it
		// from the floating list too. Children are trashed before Destroy, which Unity applies at
		// the end of the frame.
		Float();
		if (botControl != null)
			botControl.RemoveFloatingPart(this);
		transform.parent = null;
		for (int i = 0; i < children.Count; ++i) {
			children[i].Trash();
		}
		GameObject.Destroy(gameObject);
	}
	
	public List<int> FindJointConnectedPartIndicies() {
		// One entry per joint: -1 for an empty or "EmptyJoint" slot, otherwise the neighbor's
		// index in the bot's Parts, or in FloatingParts while this part floats. A neighbor missing
		// from that list, or a missing bot, adds no entry, and then later entries no longer line
		// up with joint indices.
		List<int> indices = new List<int>();
		for (int i = 0; i < JointConnections.Length; ++i) {
			
			if (JointConnections[i] == null || JointConnections[i].tag == "EmptyJoint") {
				indices.Add(-1);
				continue;
			}
			
			PartControl part = JointConnections[i];
			if (part == null) {
				Debug.Log("PartControl not found");
			} else if (!floating) {
				if (botControl != null) {
					for (int j = 0; j < botControl.Parts.Count; ++j) {
						if (part == botControl.Parts[j]) {
							indices.Add(j);
							break;
						}
					}
				}
			} else if (botControl != null) {
				for (int j = 0; j < botControl.FloatingParts.Count; ++j) {
					if (part == botControl.FloatingParts[j]) {
						indices.Add(j);
						break;
					}
				}
			}
		}
		return indices;
	}
	
	public List<int> FindSocketConnectedPartIndicies() {
		// Same mapping for sockets, without the placeholder check.
		List<int> indices = new List<int>();
		for (int i = 0; i < SocketConnections.Length; ++i) {
			if (SocketConnections[i] == null) {
				indices.Add(-1);
				continue;
			}
			
			PartControl part = SocketConnections[i];
			if (part == null) {
				continue;
			}
			if (botControl != null) {
			if (!floating) {
					for (int j = 0; j < botControl.Parts.Count; ++j) {
						if (part == botControl.Parts[j]) {
							indices.Add(j);
							break;
						}
					}
				} else {
					for (int j = 0; j < botControl.FloatingParts.Count; ++j) {
						if (part == botControl.FloatingParts[j]) {
							indices.Add(j);
							break;
						}
					}
				}
			}
		}
		return indices;
	}
	
	public int GetGeneration() {
		return GetGeneration(0);
	}
	
	public int GetGeneration(int gen) {
		// Counts steps up the ParentPart chain: a root gives 0 and a grandchild gives 2.
		if (ParentPart == null) {
			return gen;
		} else {
			return ParentPart.GetGeneration(gen+1);
		}
	}
	
	public bool IsHub() {
		// Needs more than two connectors in total and more than one child that is not an
		// appendage. Example: 2 joints and 1 socket with 3 children, one of them an appendage, is
		// a hub.
		return (JointConnections.Length + Sockets.Length) > 2 && children.Count-appendages.Count > 1;
	}
	
	public bool IsEmptyHub() {
		// Counts only connectors, ignoring what is attached to them.
		return JointConnections.Length + Sockets.Length > 2;
	}
	
	public PartControl GetLinkNeighbor(PartControl to) {
		return GetLinkNeighbor(to, null);
	}
	
	public void MarkAppendages(PartControl excluding) {
		// Leaf children other than excluding are moved under this transform so they follow it.
		// ClearAppendages hands them back to this part's transform parent and empties the list.
		for (int i = 0; i < children.Count; ++i) {
			if (children[i] != excluding && children[i].children.Count == 0) {
				appendages.Add(children[i]);
				children[i].transform.SetParent(transform);
			}
		}
	}
	
	public void ClearAppendages() {
		for (int i = 0; i < appendages.Count; ++i) {
			appendages[i].transform.SetParent(transform.parent);
		}
		appendages = new List<PartControl>();
	}
	
	public bool IsParentBranch(PartControl child) {
		// Climbs through single-child parts. At the root it is true with one child, or with two
		// when the other child is a chain down to a leaf. Any hub along the way gives false.
		if (IsHub()) {
			return false;
		}
		if (ParentPart == null) {
			if (children.Count == 1) {
				return true;
			} else if (children.Count == 2) {
				if (children[0] == child)
					return children[1].IsChildBranch();
				else
					return children[0].IsChildBranch();
			} else {
				return false;
			}
		} else {
			if (children.Count == 1)
				return ParentPart.IsParentBranch(this);
			else
				return false;
		}
	}
	
	public PartControl GetLinkNeighbor(PartControl to, PartControl last) {
		// Searches depth-first over children and parent, never stepping back into last. It returns
		// the part visited just before to on the path, or null. For the chain A-B-C,
		// A.GetLinkNeighbor(C) recurses into B, whose child is C, and returns B.
		PartControl ret = null;
		foreach (PartControl child in children) {
			if (child == last)
				continue;
			if (child == to)
				return this;
			ret = child.GetLinkNeighbor(to, this);
			if (ret != null)
				return ret;
		}
		if (ParentPart != null && ParentPart != last) {
			if (ParentPart == to)
				return this;
			ret = ParentPart.GetLinkNeighbor(to, this);
			if (ret != null)
				return ret;
		}
		
		return null;
	}
	
	public bool IsChildBranch() {
		// True when the chain below is single-child all the way to a leaf, with no hub.
		if (IsHub())
			return false;
		if (children.Count == 0)
			return true;
		if (children.Count == 1)
			return children[0].IsChildBranch();
		return false;
	}
	
	public bool IsAdjacentTo(PartControl part) {
		// The parent, the grandparent and direct children all count as adjacent.
		if (ParentPart != null) {
			if (part == ParentPart) {
				return true;
			}
			if (ParentPart.ParentPart != null && ParentPart.ParentPart == part)
				return true;
		}
		
		for (int i = 0; i < children.Count; ++i) {
			if (children[i] == part) {
				return true;
			}
		}
		
		return false;
	}
	
	public bool IsGrabbed() {
		return gizmo.Grabbed;
	}
	
	public void Paint() {
		// Blueprint parts are never painted; recolor mode logs with an extra flag.
		if (blueprint)
			return;
		if (modDrawer != null) {
			if (appState != null && appState.mode == Modes.RECOLOR) {
				Tracking.LogTexturesApplied("colors", modDrawer.paintMaterial.name, true);
			} else {
				Tracking.LogTexturesApplied("colors", modDrawer.paintMaterial.name);
			}
			PaintMeshRecursively(modDrawer.paintMaterial);
		}
	}
	
	public virtual void PaintMeshRecursively(Material material) {
		// Affects only this part's mesh. OrigMaterial is set even without a mesh, OrigColor only
		// with one.
		OrigMaterial = material;
		if (mesh != null) {
			Material[] mats = mesh.materials;
			for (int i = 0; i < mats.Length; ++i) {
				mats[i] = material;
			}
			mesh.materials = mats;
			OrigColor = material.color;
		}
	}
	
	public void Hide() {
		gameObject.SetActive(false);
	}
	
	public void Show() {
		// Resets the layer first, clearing any "Highlight" layer left by hovering.
		Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Default"));
		
		gameObject.SetActive(true);
	}
	
	public void ShowWithChildren() {
		Show();

		foreach (PartControl child in children) {
			child.ShowWithChildren();
		}
	}
	
	public bool IsConnectedToRoot() {
		return connectedToRoot;
	}
	
	public string[] GetReplacementParts() {
		return replacementParts;
	}

	public PartControl DuplicatePartAndChildren() {
		// Start is called at once, so the copy has its transform cache, connector lists and poser
		// before OnDuplicatePartAndChildren rebuilds its connections. That method clears the
		// copied children list and re-creates neighbors through connections instead. Float runs
		// last, so the copy and its cloned subtree end up floating.
		GameObject partGO = Instantiate(this.gameObject);
		partGO.name = this.gameObject.name;
		partGO.transform.position = this.transform.position;
		partGO.transform.rotation = this.transform.rotation;
		
		PartControl part = partGO.GetComponent<PartControl>();
		part.Start();
		part.children = new List<PartControl>(children);
		part.PaintMeshRecursively(OrigMaterial);
		part.OrigColor = OrigColor;
		part.ParentPart = null;
		Component wc = partGO.GetComponent<ContextWheel>();
		if (wc != null) {
			Destroy(wc);
		}
		
		OnDuplicatePartAndChildren(part);
		part.Float();
		return part;
	}
	
	public void SetLayer(string layer) {
		Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer(layer));
		for (int i = 0; i < children.Count; ++i) {
			children[i].SetLayer(layer);
		}
	}
	
	public void Tap() {
		poser.Tap();
	}
	
	public ModelPersistence modelPersistence;
	
	public StateControl appState;
	
	public void OnDestroy() {
		// Removes the part from the bot's floating list when it was floating or grounded, and
		// destroys its MeshFilter component.
		if ((floating || grounded) && botControl != null) {
			botControl.RemoveFloatingPart(this);
		}
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf != null)
			GameObject.Destroy(mf);
	}
	
	float disableTime;
	
	public void OnDisable() {
		// The recorded time lets OnEnable add the drawer spin missed while disabled. For example,
		// 2 seconds disabled turns the part -60 degrees, as if it had kept spinning.
		disableTime = Time.time;
	}
	
	public void OnEnable() {
		if (inDrawer && !partDrawerGrab) {
			this.transform.Rotate (Vector3.up * (Time.time - disableTime) * -30.0f);
		}
	}

	public void OnGUI() {
	}

	/// <summary>
	/// Both lists are created in Start before OnStart.
	/// </summary>
	public List<PartIndexPair> openJoints;
	public List<PartIndexPair> openSockets;
	
	public List<PartIndexPair> OpenJoints {
		get {
			return openJoints;
		}
	}
	
	public List<PartIndexPair> OpenSockets {
		get {
			return openSockets;
		}
	}
	
	public virtual Connector ParentConnector {
		// The first connected connector whose neighbor is IKParent. Null when there is no IKParent
		// or no such connector.
		get {
			if (IKParent == null)
				return null;
			Connector parentConnector = null;
			foreach (Connector c in Connectors) {
				if (c.IsConnected && c.ConnectedTo == IKParent) {
					parentConnector = c;
					break;
				}
			}
			return parentConnector;
		}
	}
	
	public PartControl RootPart {
		// Follows the SuperPart chain, not ParentPart, up to the outermost compound part.
		get {
			if (SuperPart != null)
				return SuperPart.RootPart;
			return this;
		}
	}
	
	public CompoundPart SuperPart;

	Connector[] conns;
	public Connector[] Connectors {
		// Built once from ForEachConnector and then cached, so connectors added after the first
		// read are not listed.
		get {
			if (conns == null) {
				List<Connector> connectors = new List<Connector>();
				this.ForEachConnector(o => {
					connectors.Add(o);
				});
				
				conns = connectors.ToArray();
			}
			return conns;
		}
	}
	
	public Connector[] ChildConnectors {
		// A part with no parent connector reports no child connectors, even when others are
		// connected.
		get {
			if (ParentConnector == null) {
				return new Connector[0];
			}

			var parentConnector = ParentConnector;
			return Connectors.Where<Connector>(o => { 
				return o.IsConnected && o != parentConnector;
			}).ToArray();
		}
	}
	
	public ConnectorProperties<Joint,PartControl> JointConnections {
		// Each read creates a new wrapper whose get and set go through Connector.ConnectedTo, so
		// writing an index changes the connector itself.
		get {
			return new ConnectorProperties<Joint,PartControl>(this, 
				new Func<Connector, PartControl>(delegate (Connector o) { return o.ConnectedTo; }),
				new Action<Connector, PartControl>(delegate (Connector o, PartControl p) { o.ConnectedTo = p; }));
		}
	}
	
	public ConnectorProperties<Socket, PartControl> SocketConnections {
		get {
			return new ConnectorProperties<Socket,PartControl>(this, 
				new Func<Connector, PartControl>(delegate (Connector o) { return o.ConnectedTo; }),
				new Action<Connector, PartControl>(delegate (Connector o, PartControl p) { o.ConnectedTo = p; }));
		}
	}
	
	public void ForEachConnector(Action<Connector> action) {
		// Joints come before sockets, which fixes the index order of Connectors and the pairing in
		// ReplacePart.
		Array.ForEach<Connector>(this.ConnectorsOfType<Joint>(), 	action);
		Array.ForEach<Connector>(this.ConnectorsOfType<Socket>(), action);
	}
	
	public Joint[] JointConnectors {
		get {
			return this.ConnectorsOfType<Joint>();
		}
	}
	
	public Socket[] SocketConnectors {
		get {
			return this.ConnectorsOfType<Socket>();
		}
	}

	public virtual void GetFrameInfo(PartFrameInfo frameInfo) {
		// Stores this part's world pose keyed by this part; SetFrameInfo restores it.
		frameInfo.positions[this] = transform.position;
		frameInfo.rotations[this] = transform.rotation;
	}
	
	public virtual void SetFrameInfo(PartFrameInfo frameInfo) {
		transform.position = frameInfo.positions[this];
		transform.rotation = frameInfo.rotations[this];
	}
	
	public T ConnectorToPart<T>(PartControl part) where T : Connector, new() {
		// When no connector of type T on this part is connected to part, the search retries with
		// part's SuperPart, up the chain until it is null.
		if (part == null) {
			return null;
		}
		
		foreach(T o in this.ConnectorsOfType<T>()) {
			if (o.ConnectedTo == part) {
				return o;
			}
		}
		
		return ConnectorToPart<T>(part.SuperPart);
	}
	
	protected void OnDuplicatePartAndChildren(PartControl duplicate) {
		// Clears every connector and tree link on the copy, then duplicates each neighbor except
		// the parent. That call re-enters this method, so the whole connected subtree away from
		// the parent is copied. Each clone is linked at the original indices and turned before
		// being moved, because the turn pivots on the clone's own position.
		if (duplicate == null) {
			return;
		}
		
		duplicate.ForEachConnector(o => { o.ConnectedTo = null;	});
		
		duplicate.children.Clear();
		duplicate.IKParent = null;
		
		for (int i = 0; i < SocketConnections.Length; ++i) {
        	// A neighbor at a socket holds its joint idx there, so the clone's joint attaches to
        	// the copy's socket i.
        	if (SocketConnections[i] != null && SocketConnections[i] != ParentPart) {
				PartControl clonedPart = SocketConnections[i].DuplicatePartAndChildren();
				clonedPart.SetParent(duplicate);
				int idx = SocketConnections[i].GetIndexForConnectionTo(this);
				clonedPart.AttachJoint(duplicate, idx, i);
				clonedPart.IKParent = duplicate;
				clonedPart.RotateWithChildrenToTarget(SocketConnections[i].transform.rotation);
				clonedPart.MoveWithChildrenToTarget(SocketConnections[i].transform.position);
			}
		}
		
		for (int i = 0; i < JointConnections.Length; ++i) {
        	// Here the copy's joint i holds the clone's socket idx.
        	if (JointConnections[i] != null && JointConnections[i] != ParentPart) {
				PartControl clonedPart = JointConnections[i].DuplicatePartAndChildren();
				clonedPart.SetParent(duplicate);
				int idx = JointConnections[i].GetIndexForConnectionTo(this);
				duplicate.AttachJoint(clonedPart, i, idx);
				clonedPart.IKParent = duplicate;
				clonedPart.RotateWithChildrenToTarget(JointConnections[i].transform.rotation);
				clonedPart.MoveWithChildrenToTarget(JointConnections[i].transform.position);
			}
		}
	}
	
	protected virtual void OnReplacePart(PartControl part) {
	}
	
	/// <summary>
	/// PickInfo.none, with a null part, marks a miss.
	/// </summary>
	public struct PickInfo {
		public PartControl pickedPart;
		public Vector3 pickLocation;
		public PickInfo(PartControl part, Vector3 loc) {
			pickedPart = part; pickLocation = loc;
		}
		public static PickInfo none = new PickInfo(null, Vector3.zero);
	};
	
	public abstract void ActivateDisplacer(bool buildCollider);
	
	public abstract void CleanTransforms();
	
	public abstract void DeactivateDisplacer();
	
	public Displacer Displacer { get { return displacer; } }
	
	public Vector3 OrbitNormal { get { return orbitNormal; } set { orbitNormal = value; } }
	
	public string DisplacerData { get { return displacerData; } set { displacerData = value; } }
	
	public abstract T[] ConnectorsOfType<T>() where T : Connector, new();
	
	public abstract void InitConnectors();
	
	public abstract PickInfo Pick(Ray pickRay, float maxDist);
	
	public Poser Poser_ { get { return poser; } }
	
	public abstract void TransformGeometry(Vector3 translation, Quaternion rotation, Vector3 position);

	public bool InDrawer { get { return inDrawer; } set { inDrawer = value; } }

	public bool Floating {
		get {
			return floating;
		}
		set {
			floating = value;
		}
	}

	public bool Blueprint {
		get {
			return blueprint;
		}
	}

	public int Order { get { return order; } }
	
	public DrawerSource drawerSource;
	
	public DrawerSource DrawerSource { get { return drawerSource; } set { drawerSource = value; } }
	
	public Vector3 FloatingPosition { get { return floatingPosition; } set { floatingPosition = value; } }
	
	/// <summary>
	/// nonInteractive makes Update, RotateGrab and Move return at once. selectorPart makes Start
	/// disable the component when origMaterial is set.
	/// </summary>
	public bool nonInteractive;
	public bool selectorPart;
}
