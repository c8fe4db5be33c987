using Telretor;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// The model being built: sits on the "Root" object (with PropControl and PoseAnalyzer) that
// StructureLoader instantiates. Keeps the parts connected to the bot, the floating (loose) and the
// grabbed ones, the root part or the empty-root marker, the blueprint construction steps, the scene
// settings saved with the model, and moves the bot, the grid and the floating parts for the camera.
public class BotControl : MonoBehaviour
{
	// parts connected to the bot (the root part and everything on it); saved first, by index
	public List<PartControl> parts = new List<PartControl>();
	List<PartControl> floatingParts = new List<PartControl>();
	List<PartControl> grabbedParts = new List<PartControl>();
	public List<PropControl> props = new List<PropControl>();

	PartControl rootPart;
	GameObject emptyRootObject;
	public bool isEmpty = true;

	public bool isBlueprint;
	public bool inConstruction;
	public int currentStep;
	public bool fastForwarding;
	public float fastForwardStepTime = 0.5f;

	public Vector3[] activeBackgroundPositions = new Vector3[0];
	public Quaternion[] activeBackgroundRotations = new Quaternion[0];

	[HideInInspector]
	public Camera editorCamera;
	[HideInInspector]
	public GameObject gridCube;
	[HideInInspector]
	public GameObject floatingHolder;

	public Material transparentMaterial0;
	public Material transparentMaterial1;
	public Material lightningMaterial;
	public Material defaultMaterial;

	bool dirtyForPosing = true;
	PartFrameInfo savedFrameInfo;

	StateControl appState;
	ModelPersistence modelPersistence;

	public void Awake() {
		editorCamera = GameObject.FindWithTag(Tags.MAIN_CAMERA).GetComponent<Camera>();
		gridCube = GameObject.FindWithTag(Tags.GRID_CUBE);
		GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
		appState = managers.GetComponent<StateControl>();
		modelPersistence = managers.GetComponent<ModelPersistence>();
	}

	public string ModelID { get; set; }
	public TelretorData.Structure.StructureCategory Category { get; set; }
	public int BlueprintID { get; set; }
	public string BlueprintName { get; set; }

	public bool InConstruction { get { return inConstruction; } set { inConstruction = value; } }

	// the model is shown in the selector: loaded as a model only, with its controls off
	public bool InSelector { get { return !enabled; } }

	public List<PartControl> Parts { get { return parts; } }
	public List<PartControl> FloatingParts { get { return floatingParts; } }
	public List<PartControl> GrabbedParts { get { return grabbedParts; } }

	public List<AtomicPart> AtomicParts {
		get {
			List<AtomicPart> atomicParts = new List<AtomicPart>();
			foreach (PartControl part in parts)
				AddAtomicParts(part, atomicParts);
			return atomicParts;
		}
	}

	void AddAtomicParts(PartControl part, List<AtomicPart> atomicParts) {
		if (part is AtomicPart) {
			atomicParts.Add(part as AtomicPart);
		} else if (part is CompoundPart) {
			foreach (PartControl subPart in (part as CompoundPart).SubParts)
				AddAtomicParts(subPart, atomicParts);
		}
	}

	public Transform GetTransform() {
		return transform;
	}

	public GameObject GetGameObject() {
		return gameObject;
	}

	// Part lists: a part is in one list at a time (connected, floating or grabbed)
	public void AddPart(PartControl part) {
		floatingParts.Remove(part);
		grabbedParts.Remove(part);
		if (!parts.Contains(part))
			parts.Add(part);
		dirtyForPosing = true;
	}

	public void RemovePart(PartControl part) {
		parts.Remove(part);
		dirtyForPosing = true;
	}

	public void AddFloatingPart(PartControl part) {
		parts.Remove(part);
		grabbedParts.Remove(part);
		if (!floatingParts.Contains(part))
			floatingParts.Add(part);
		dirtyForPosing = true;
	}

	public void RemoveFloatingPart(PartControl part) {
		floatingParts.Remove(part);
		dirtyForPosing = true;
	}

	public void AddGrabbedPart(PartControl part) {
		floatingParts.Remove(part);
		if (!grabbedParts.Contains(part))
			grabbedParts.Add(part);
	}

	public void RemoveGrabbedPart(PartControl part) {
		grabbedParts.Remove(part);
	}

	// Root part, or the empty-root marker where the first part goes when the model has none
	public PartControl RootPart { get { return rootPart; } }

	public void SetRootPart(PartControl part) {
		rootPart = part;
		part.IsRoot = true;
		dirtyForPosing = true;
	}

	public AtomicPart GetRootAtomicPart() {
		return FirstAtomicPart(rootPart);
	}

	AtomicPart FirstAtomicPart(PartControl part) {
		if (part is CompoundPart)
			return FirstAtomicPart((part as CompoundPart).SubParts[0]);
		return part as AtomicPart;
	}

	public bool IsEmpty { get { return isEmpty; } }

	public GameObject EmptyRootObject { get { return emptyRootObject; } }

	public void EmptyRoot() {
		if (emptyRootObject == null) {
			emptyRootObject = new GameObject("EmptyRoot");
			emptyRootObject.transform.parent = transform;
			emptyRootObject.transform.localPosition = Vector3.zero;
			emptyRootObject.transform.localRotation = Quaternion.identity;
		}
		rootPart = null;
		isEmpty = true;
		dirtyForPosing = true;
	}

	public void FillRoot() {
		if (emptyRootObject != null) {
			Destroy(emptyRootObject);
			emptyRootObject = null;
		}
		isEmpty = false;
	}

	// open (unconnected) connectors of the parts on the bot
	public T[] OpenConnectorsOfType<T>() where T : Connector, new() {
		List<T> open = new List<T>();
		foreach (PartControl part in parts) {
			foreach (T connector in part.ConnectorsOfType<T>()) {
				if (!connector.IsConnected)
					open.Add(connector);
			}
		}
		return open.ToArray();
	}

	// Floating parts: loose parts lying beside the bot, not parented to it
	public void SetFloatingHolder(GameObject holder) {
		floatingHolder = holder;
	}

	public bool HasFloatingParts() {
		return floatingParts.Count > 0;
	}

	public void HideFloating() {
		foreach (PartControl part in floatingParts)
			part.Hide();
	}

	public void ShowFloating() {
		foreach (PartControl part in floatingParts)
			part.Show();
	}

	public void DestroyFloating() {
		PartControl[] floating = floatingParts.ToArray();
		floatingParts.Clear();
		foreach (PartControl part in floating)
			Destroy(part.gameObject);
	}

	public void TranslateFloating(Vector3 translation) {
		foreach (PartControl part in floatingParts) {
			part.transform.position += translation;
			part.SetDesiredPosition(part.transform.position);
		}
	}

	public void RotateFloatingAround(Vector3 point, Vector3 axis, float angle) {
		foreach (PartControl part in floatingParts)
			part.RotateAround(point, angle, axis);
	}

	public void RotateFloatingAround(Vector3 point, Quaternion rotation) {
		foreach (PartControl part in floatingParts)
			part.RotateAround(point, rotation);
	}

	// Saving: parts are made children of the bot while it is turned, then put back
	public void ParentPartsToControl() {
		foreach (PartControl part in parts) {
			part.oldParent = part.transform.parent;
			part.transform.parent = transform;
		}
	}

	public void UnParentParts() {
		foreach (PartControl part in parts)
			part.transform.parent = part.oldParent;
	}

	public void CacheAllDisplacers() {
		foreach (PartControl part in parts) {
			foreach (Displacer displacer in part.GetComponentsInChildren<Displacer>())
				displacer.Cache();
		}
		foreach (PartControl part in floatingParts) {
			foreach (Displacer displacer in part.GetComponentsInChildren<Displacer>())
				displacer.Cache();
		}
	}

	// Blueprint construction: the blueprint's parts are ghosts (blueprint flag) placed step by step in
	// the order of Part.Order; only the ghosts of the current step are shown. A ghost becomes real when
	// a matching part is dropped on it (PartGizmo.Drop) or when its step is skipped.
	public void StartConstruction() {
		Material blueprintMaterial = Resources.Load<Material>("Materials/Blueprint");
		foreach (PartControl part in parts) {
			if (part.blueprint)
				part.SetMaterial(blueprintMaterial);
		}
		NextStep();
	}

	public bool BlueprintWasStarted() {
		foreach (PartControl part in parts) {
			if (!part.blueprint)
				return true;
		}
		return false;
	}

	public void CheckStep() {
		foreach (PartControl part in parts) {
			if (part.blueprint && part.order == currentStep)
				return;
		}
		NextStep();
	}

	void NextStep() {
		int step = int.MaxValue;
		foreach (PartControl part in parts) {
			if (part.blueprint && part.order < step)
				step = part.order;
		}
		if (step == int.MaxValue) {
			inConstruction = false;
			appState.ExitConstructionMode();
			return;
		}
		currentStep = step;
		foreach (PartControl part in parts) {
			if (!part.blueprint)
				continue;
			if (part.order == currentStep)
				part.Show();
			else
				part.Hide();
		}
	}

	public void SkipCurrentStep() {
		foreach (PartControl part in parts) {
			if (part.blueprint && part.order == currentStep) {
				part.blueprint = false;
				part.SetMaterial(defaultMaterial);
			}
		}
		CheckStep();
		modelPersistence.SaveActiveStructure(!inConstruction);
	}

	public void FastForward() {
		StartCoroutine(FastForwardSteps());
	}

	IEnumerator FastForwardSteps() {
		fastForwarding = true;
		while (inConstruction) {
			SkipCurrentStep();
			yield return new WaitForSeconds(fastForwardStepTime);
		}
		fastForwarding = false;
	}

	// Scene settings saved with the model
	public int ActiveBackground { get; set; }	// bit field of the shown backgrounds
	public int ActiveSky { get; set; }
	public int ActiveForeground { get; set; }

	public Vector3[] ActiveBackgroundPositions { get { return activeBackgroundPositions; } }
	public Quaternion[] ActiveBackgroundRotations { get { return activeBackgroundRotations; } }

	public void SaveEnvironmentPositionAndRotation(int index, Vector3 localPosition, Quaternion localRotation) {
		if (activeBackgroundPositions.Length <= index)
			Array.Resize(ref activeBackgroundPositions, 32);
		if (activeBackgroundRotations.Length <= index)
			Array.Resize(ref activeBackgroundRotations, 32);
		activeBackgroundPositions[index] = localPosition;
		activeBackgroundRotations[index] = localRotation;
	}

	// puts the lowest point of the bot on the grid's floor and keeps the scene's root reference with it
	public void SnapToGround() {
		Transform grid = gridCube.transform;
		Plane ground = new Plane(grid.up, grid.Find("PlacementGrid").position);
		transform.position -= grid.up * ground.GetDistanceToPoint(GetMinBounds(gameObject));
		grid.Find("RootReference").localPosition = grid.InverseTransformPoint(transform.position);
	}

	// lowest corner of the bounds of the object's renderers
	public static Vector3 GetMinBounds(GameObject go) {
		Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
			return go.transform.position;
		Bounds bounds = renderers[0].bounds;
		foreach (Renderer r in renderers) {
			bounds.Encapsulate(r.bounds.min);
			bounds.Encapsulate(r.bounds.max);
		}
		return bounds.min;
	}

	// Camera: the camera stays put, the bot, the grid and the floating parts move instead
	public void CameraTranslate(Vector3 translation) {
		transform.position += translation;
		gridCube.transform.position += translation;
		TranslateFloating(translation);
	}

	public void CameraOrbit(float angle) {
		if (!isEmpty) {
			rootPart.CameraOrbit(angle, GetCenter());
		} else {
			Vector3 normal = gridCube.transform.up;
			gridCube.transform.RotateAround(transform.position, normal, angle);
			RotateFloatingAround(transform.position, normal, angle);
		}
	}

	public void CameraTilt(float angle) {
		if (!isEmpty) {
			rootPart.CameraTilt(angle, GetCenter());
		} else {
			gridCube.transform.RotateAround(transform.position, Vector3.right, angle);
			RotateFloatingAround(transform.position, Vector3.right, angle);
		}
	}

	// turns the bot alone (construction, detail view), the grid stays
	public void BotOrbit(float angle) {
		BotOrbit(angle, GetCenter());
	}

	public void BotOrbit(float angle, Vector3 around) {
		transform.RotateAround(around, Vector3.up, angle);
	}

	public void BotTilt(float angle) {
		BotTilt(angle, GetCenter());
	}

	public void BotTilt(float angle, Vector3 around) {
		transform.RotateAround(around, Vector3.right, angle);
	}

	// bounds of the shown parts on the bot
	public Bounds GetBounds() {
		Bounds bounds = new Bounds(transform.position, Vector3.zero);
		bool first = true;
		foreach (PartControl part in parts) {
			if (!part.gameObject.activeInHierarchy)
				continue;
			Bounds partBounds = part.PartBounds;
			if (first) {
				bounds = partBounds;
				first = false;
			} else {
				bounds.Encapsulate(partBounds.min);
				bounds.Encapsulate(partBounds.max);
			}
		}
		return bounds;
	}

	public Vector3 GetCenter() {
		return GetBounds().center;
	}

	public Vector3 ComputeCenterOfMass() {
		if (parts.Count == 0)
			return transform.position;
		Vector3 sum = Vector3.zero;
		foreach (PartControl part in parts)
			sum += part.Center;
		return sum / parts.Count;
	}

	// detail view: every other part turns see-through
	public void FocusPart(PartControl focus) {
		FocusPart(focus, 0);
	}

	public void FocusPart(PartControl focus, int transparencyLevel) {
		foreach (PartControl part in parts) {
			if (part != focus)
				part.MakeTransparent(transparencyLevel);
		}
	}

	public void ResetFocus() {
		foreach (PartControl part in parts) {
			if (part.IsTransparent())
				part.RestoreMaterial();
		}
	}

	// Posing: the analysis is redone after the structure changed
	public bool IsDirtyForPosing() {
		return dirtyForPosing;
	}

	public void SetIsDirtyForPosing(bool dirty) {
		dirtyForPosing = dirty;
	}

	public void SaveTransforms() {
		savedFrameInfo = new PartFrameInfo();
		foreach (PartControl part in parts)
			part.GetFrameInfo(savedFrameInfo);
	}

	public void RestoreTransforms() {
		foreach (PartControl part in parts)
			part.SetFrameInfo(savedFrameInfo);
	}

	public void UnHoverAll() {
		foreach (PartControl part in floatingParts)
			part.UnHover();
	}

	public void UnHighlightAll(bool immediately) {
		foreach (PartControl part in parts)
			part.UnHighlight(immediately);
	}
}
