/*
 * Shows a horizontally scrolling row of structures on a table object, lets the user drag it by
 * touch with inertia and snapping, and animates the switch between this row and the editor. Awake
 * wires canvas and application-state listeners and finds scene objects. Start measures the focus
 * geometry, loads the saved user-gallery order, loads every filter, builds the user gallery and
 * then announces entry into Selector mode. ReloadSelector is the one path that rebuilds the row:
 * it switches filter, disposes entries, reorders user items and creates and positions new entries.
 * While Browsing, Update drives focus, inertia, snapping and indicator fading from the shared
 * motion fields that the touch callbacks feed and ResetScrollVariables clears.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using TelretorData;
using Telretor.Extensions;

public class TableSelectorController : Controller
{
	/// <summary>
	/// Update and the touch callbacks act only in Browsing; Transitioning covers the editor
	/// animations, and Hidden holds from creation until Start and again after the editor has been
	/// entered.
	/// </summary>
	private enum SelectorState
	{
		Browsing,
		Hidden,
		Transitioning
	};

	[Header("Selector Inline Button")]
	[SerializeField] SpriteRenderer InlineAddButton;

	[Header("Selector Positioning")]
	public Vector3 OriginPoint;
	public float RowSpacing;
	[SerializeField] GameObject gridObject;
	[SerializeField] SelectorEntry EntryPrefab;
	[SerializeField] Vector3 selectorModelBoxSize;
	[SerializeField] float selectorModelMaxScale;
	/// <summary>
	/// Half-width of the index window around the center entry that gets DidEnterOffset; with center
	/// 5 and offset 2, indexes 3 to 7 are inside.
	/// </summary>
	[SerializeField] int SelectorIndexOffset;
	/// <summary>
	/// After DefineEntriesIndex, list position equals entry.Index, and an entry rests at local x
	/// OriginPoint.x + Index * RowSpacing.
	/// </summary>
	List<SelectorEntry> SelectorEntries = new List<SelectorEntry>();

	[Header("Editor Transition")]
	public float sweepDistance;
	public float sweepTime;
	public float EntryActionDuration;
	public float riseTime;
	public float editorFloorHeight;

	[Header("Camera Movement")]
	public GameObject tableObject;
	public float selectorDragSpeed;
	public float focusSnapSpeed;
	/// <summary>
	/// Replaced in InitialTableSetup when the camera ray hits the table plane; otherwise the
	/// inspector value stays.
	/// </summary>
	public float FocusHeight;
	public Vector3 cameraFocusOffset;

	/// <summary>
	/// Damping factor per second in ApplyScrollInertia; stopVelocity is compared with the squared
	/// velocity, not the velocity itself.
	/// </summary>
	public float inertia;
	public float stopVelocity;

	/// <summary>
	/// Distance in world units between the camera anchor and the focused row that starts the snap
	/// timer; forceFocusDelay is how many seconds it must last.
	/// </summary>
	public float forceFocusThreshold;
	public float forceFocusDelay;

	/// <summary>
	/// Table speed along local x in units per second, set while dragging and decayed by inertia
	/// afterwards.
	/// </summary>
	private float velocity;
	private float defaultZoom;
	/// <summary>
	/// Multiplies cameraFocusOffset wherever the camera anchor point is computed.
	/// </summary>
	private float tableZoom = 1;

	[Header("Home Transition")]
	private float gridSelectorHeight;

	private SelectorState State = SelectorState.Hidden;
	private List<Finger> fingers = new List<Finger>();

	private SelectorEntry FocusEntry = null;
	private int FocusIndex = 0;
	private bool forceFocus = false;
	private float forceFocusTimer = 0;
	/// <summary>
	/// Row index that an active snap moves to, fixed when the snap starts so later focus changes
	/// don't redirect it.
	/// </summary>
	private int forceFocusCoordinates = 0;

	/// <summary>
	/// dragging holds while any finger is down; stopping holds while inertia still moves the table;
	/// snapping waits for both to be false.
	/// </summary>
	private bool dragging = false;
	private bool stopping = false;

	/// <summary>
	/// Allowed range of the table's local x, computed by UpdateTableBounds.
	/// </summary>
	private float tableBoundsMin;
	private float tableBoundsMax;
	/// <summary>
	/// Table local position before any scrolling; the bounds are measured from it.
	/// </summary>
	private Vector3 tableStartPosition;	

	[Header("UI Canvas")]
	[SerializeField] TableSelectorCanvasController SelectorCanvas;
	[SerializeField][Header("Selector Filters Path")] string[] SelectorFilterPaths;
	
	List<SelectorFilter> SelectorFilters;
	SelectorFilter CurrentActiveFilter;

	ModelPersistence modelPersistence;
	Camera editorCamera;
	StateControl appState;
	EnvironmentTransition envTransition;

	/// <summary>
	/// Maps structure Guid to row index; values are ints when built here and numbers parsed by
	/// MiniJSON after loading, so readers go through ToString and int.Parse.
	/// </summary>
	Dictionary<string, object> PositionData;

	/// <summary>
	/// Listeners are attached here, before Start sends its own state-change event, so
	/// OnApplicationStateChanged receives it.
	/// </summary>
	void Awake()
	{
		SetUpListeners();
		SetSceneReferences ();
	}

	void SetUpListeners()
	{
		
		EventMessenger.AddListener <ApplicationStateChangeEvent> (OnApplicationStateChanged);
		SelectorCanvas.NewCharacterEventHandler += CreateNewCharacterButtonHandler;
		SelectorCanvas.NewJewelryEventHandler += CreateNewJewelryButtonHandler;
		SelectorCanvas.UserGalleryEventHandler += UserGalleryButtonHandler;
		SelectorCanvas.BlueprintGalleryEventHandler += BlueprintGalleryButtonHandler;
		SelectorCanvas.FigureGalleryEventHandler += FigureCategoryButtonHandler;
		SelectorCanvas.JewelleryGalleryEventHandler += JewelleryCategoryButtonHandler;
	}

	void SetSceneReferences ()
	{
		
		// Needs an object tagged as managers carrying ModelPersistence and StateControl, and an
		// object named GridCube carrying EnvironmentTransition.
		var manageScript = GameObject.FindWithTag(Tags.MANAGERS);
		modelPersistence = manageScript.GetComponent <ModelPersistence> ();
		appState = manageScript.GetComponent <StateControl> ();

		editorCamera = Camera.main;

		envTransition = GameObject.Find("GridCube").GetComponent<EnvironmentTransition>();

		// Captured before any scroll so UpdateTableBounds always measures from the unscrolled
		// position.
		tableStartPosition = tableObject.transform.localPosition;
	}

	/// <summary>
	/// InitialTableSetup must run before ReloadSelector because ScrollToPosition uses FocusHeight
	/// and tableZoom; LoadPositionData and LoadAllFilters must run before it too, since sorting
	/// reads PositionData and the filter switch looks filters up.
	/// </summary>
	public void Start()
	{
		InitialTableSetup ();
		LoadPositionData ();
		LoadAllFilters ();
		ReloadSelector (SelectorFilter.FilterType.UserGallery);

		// Browsing is set only after the entries exist, which enables Update and touch handling.
		State = SelectorState.Browsing;
		TouchControl.AddFirst(this);

		// Reaches OnApplicationStateChanged as a None-to-Selector change, which logs the startup
		// entry.
		var appEvent = new ApplicationStateChangeEvent();
		appEvent.fromMode = Modes.None;
		appEvent.toMode = Modes.Selector;
		EventMessenger.SendEvent(appEvent);
	}

	/// <summary>
	/// Starts from an empty dictionary so later code never sees null; a missing file, empty text or
	/// JSON that isn't an object all leave it empty, and only IOException is caught.
	/// </summary>
	void LoadPositionData ()
	{
		PositionData = new Dictionary <string, object> ();
		if (UnifiedIO.File.Exists ("SelectorPositions")) {
			try {
				string selectorJSONData = UnifiedIO.File.ReadText ("SelectorPositions");

				if (!string.IsNullOrEmpty (selectorJSONData)) {
					PositionData = MiniJSON.Json.Deserialize(selectorJSONData) as Dictionary<string, object> ?? new Dictionary <string, object> ();
				}
			}
			catch (IOException ex) {
				Debug.LogError ("TableSelectorController: Unable to load position data to JSON file (" + ex + ")");
			}
		}
	}

	/// <summary>
	/// Rebuilds PositionData from the current row order first, and writes the file only while the
	/// user gallery is the active filter.
	/// </summary>
	void SavePositionData ()
	{
		if (CurrentActiveFilter != null) {
			UpdatePositionData ();

			if (CurrentActiveFilter.Type == SelectorFilter.FilterType.UserGallery && PositionData != null) {
				try {
					string SelectorJSONData = MiniJSON.Json.Serialize (PositionData);
					UnifiedIO.File.WriteText ("SelectorPositions", SelectorJSONData);
				}
				catch (IOException ex) {
					Debug.LogError ("TableSelectorController: Unable to save position data to JSON file (" + ex + ")");
				}
			}
		}
	}

	/// <summary>
	/// Replaces the whole dictionary with Guid-to-list-position pairs; entries without a Guid are
	/// skipped, and a repeated Guid makes Dictionary.Add throw.
	/// </summary>
	void UpdatePositionData ()
	{
		if (CurrentActiveFilter != null && CurrentActiveFilter.Type == SelectorFilter.FilterType.UserGallery && SelectorEntries != null) {
			PositionData = new Dictionary <string, object> ();
			for (int i = 0; i < SelectorEntries.Count; i++) {
				SelectorEntry entry = SelectorEntries [i];
				if (entry != null && entry.Structure != null && !string.IsNullOrEmpty (entry.Structure.Guid)) {
					PositionData.Add (entry.Structure.Guid, i);
				}
			}
		}
	}

	

	/// <summary>
	/// Casts a ray along the camera's forward axis onto the plane through the origin point whose
	/// normal is the table's forward axis. FocusHeight becomes the hit's local y above
	/// OriginPoint.y, and defaultZoom scales cameraFocusOffset so its z matches the camera
	/// distance: distance 10 with offset z 2 gives zoom 5. A miss leaves tableZoom at 1.
	/// </summary>
	void InitialTableSetup()
	{
		gridSelectorHeight = gridObject.transform.localPosition.y;

		Vector3 center = tableObject.transform.TransformPoint (OriginPoint);
		Plane plane = new Plane (tableObject.transform.forward, center);
		float distance = 0;
		Ray rayFocus = new Ray(editorCamera.transform.position, editorCamera.transform.forward);

		if (plane.Raycast(rayFocus, out distance)) {
			Vector3 RayHitPosition = rayFocus.GetPoint (distance);
			Vector3 cameraDistanceVector = RayHitPosition - editorCamera.transform.position;
			FocusHeight = tableObject.transform.InverseTransformPoint (RayHitPosition).y - OriginPoint.y;
			if (cameraFocusOffset.z > 0) {
				defaultZoom = cameraDistanceVector.magnitude / cameraFocusOffset.z;
			} 
			else {
				defaultZoom = 1;
			}

			tableZoom = defaultZoom;
		}
	}

	/// <summary>
	/// Filter type comes from the array index, so SelectorFilterPaths must follow the FilterType
	/// order. Each call appends, and GetFilterByType returns the first filter of a type.
	/// </summary>
	void LoadAllFilters ()
	{
		if (SelectorFilters == null) {
			SelectorFilters = new List <SelectorFilter> ();
		}

		for (int i = 0; i < SelectorFilterPaths.Length; i++) {
			SelectorFilter selectorFilter = SelectorFilter.New ((SelectorFilter.FilterType)i, SelectorFilterPaths [i]);
			selectorFilter.LoadStructures ();
			SelectorFilters.Add (selectorFilter);
		}
	}

	/// <summary>
	/// Returning from Editor, Construction or CriticalCareKitView rebuilds the row focused on the
	/// returning model, so eventInfo.structure must be set for those changes.
	/// </summary>
	public void OnApplicationStateChanged(ApplicationStateChangeEvent eventInfo) {
		if (eventInfo.toMode == Modes.Selector && (
			eventInfo.fromMode == Modes.Editor || eventInfo.fromMode == Modes.Construction || eventInfo.fromMode == Modes.CriticalCareKitView)) {
			Tracking.LogSelectorEntered (eventInfo.fromMode.ToString ().ToLower ());
			StartSelectorFromEditor (eventInfo.structure.Guid);
		} 
		else if (eventInfo.fromMode == Modes.None && eventInfo.toMode == Modes.Selector) {
			Tracking.LogSelectorEntered ("startup");
		}
	}

	public void OnApplicationQuit()
	{
		SavePositionData ();
	}

	public void OnApplicationPause(bool pause)
	{
		if (pause) {
			SavePositionData ();
		}
	}

	/// <summary>
	/// The filter switch runs before DisposeTable so the old filter's last visited index is read
	/// while its entries still exist; only the user gallery is filtered by persistence and
	/// reordered.
	/// </summary>
	void ReloadSelector (SelectorFilter.FilterType filterType, string focusGUID = null)
	{
		ChangeActiveFilter(filterType);
		DisposeTable ();

		if (filterType == SelectorFilter.FilterType.UserGallery) {
			CurrentActiveFilter.FilterUserData (modelPersistence);
			SortUserDataIndexes ();
		}

		SelectorCanvas.PrepareCanvasForFilterType (CurrentActiveFilter.Type);
		InitSelector (focusGUID);
		SelectorCanvas.EnableCanvas ();
	}

	/// <summary>
	/// With no current filter, the new one is assigned first so UpdateLastPositionVisited writes
	/// into it instead of null. Choosing the current filter again, or a type with no filter,
	/// changes nothing and records no position.
	/// </summary>
	void ChangeActiveFilter (SelectorFilter.FilterType filterType)
	{
		SelectorFilter filter = GetFilterByType (filterType);
		if (filter != null && CurrentActiveFilter != filter) {
			if (CurrentActiveFilter == null) {
				CurrentActiveFilter = filter;
			}

			UpdateLastPositionVisited ();
			CurrentActiveFilter = filter;
		}
	}

	SelectorFilter GetFilterByType (SelectorFilter.FilterType filterType)
	{
		if (SelectorFilters != null) {
			foreach (SelectorFilter filter in SelectorFilters) {
				if (filter != null && filter.Type == filterType) {
					return filter;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// The first pass drops saved Guids that no longer have a structure and lowers each later saved
	/// index by the number dropped so far: {A:0, B:1, C:2} with B gone becomes {A:0, C:1}. The
	/// second pass uses Move to place each saved structure at its stored index. The third places
	/// unsaved structures at indexes 0, 1, 2 in their original order, so new items lead the row.
	/// </summary>
	public void SortUserDataIndexes ()
	{
		if (CurrentActiveFilter.Type == SelectorFilter.FilterType.UserGallery && CurrentActiveFilter.Structures != null && CurrentActiveFilter.Structures.Count > 0) {
			List <string> keys = PositionData.Keys.ToList ();
			int count = 0;

			for (int i = 0; i < keys.Count; i++) {
				bool recordFound = false;
				for (int j = 0; j < CurrentActiveFilter.Structures.Count; j++) {
					if (keys [i] == CurrentActiveFilter.Structures [j].Guid) {
						recordFound = true;
						break;
					}
				}

				if (recordFound == false) {
					count++;
					PositionData.Remove (keys [i]);
				}
				else {
					// The value is either an int or a parsed JSON number, so it is converted
					// through its text.
					PositionData [keys [i]] = int.Parse (PositionData [keys [i]].ToString ()) - count;
				}
			}

			List<Structure> tempStructureList = CurrentActiveFilter.Structures.ToList ();
			foreach (Structure item in CurrentActiveFilter.Structures) {
				if (item != null && PositionData.ContainsKey (item.Guid)) {
					tempStructureList.Move (int.Parse(PositionData [item.Guid].ToString()), item);
				}
			}

			int entryIndex = 0;
			foreach (Structure item in CurrentActiveFilter.Structures) {
				if (item != null && !PositionData.ContainsKey(item.Guid)) {
					tempStructureList.Move (entryIndex, item);
					entryIndex++;
				}
			}
			CurrentActiveFilter.Structures = tempStructureList;
		}
	}

	/// <summary>
	/// With no structures, the bounds collapse to one row and the table scrolls to index 0; with
	/// null Structures or no filter, nothing is built.
	/// </summary>
	void InitSelector(string focusGUID = null)
	{
		if (CurrentActiveFilter != null && CurrentActiveFilter.Structures != null) {
			if (CurrentActiveFilter.Structures.Count == 0) {
				UpdateTableBounds ();
				ScrollToPosition (0);
			}
			else {
				SelectorEntries = new List<SelectorEntry> (CurrentActiveFilter.Structures.Count);

				for (int posIndex = 0; posIndex < CurrentActiveFilter.Structures.Count; posIndex++) {
					Structure structure = CurrentActiveFilter.Structures [posIndex];
					// A null structure yields a null entry that is still added, which keeps list
					// positions aligned with structure indexes.
					SelectorEntry entry = CreateEntryFromStructure (structure, posIndex);
					SelectorEntries.Add (entry);
				}

				UpdateTableBounds ();
				ScrollToPosition (GetSelectorStartingIndex (focusGUID));
				UpdateIndicatorsOpacity ();
			}
		}
	}

	SelectorEntry CreateEntryFromStructure (Structure structure, int positionIndex)
	{
		if (structure != null) {
			SelectorEntry selectorEntry = Instantiate (EntryPrefab);
			selectorEntry.InitWithStructure (structure, selectorModelBoxSize, selectorModelMaxScale, CurrentActiveFilter.Type);
			selectorEntry.Index = positionIndex;
			selectorEntry.transform.SetParent (tableObject.transform, false);
			// Origin x 0, spacing 2 and index 3 place the entry at local x 6.
			selectorEntry.transform.localPosition = OriginPoint + (selectorEntry.Index * RowSpacing * Vector3.right);
			return selectorEntry;
		} 

		return null;
	}

	/// <summary>
	/// Returns an entry with no parent or position set; an empty guid gives null.
	/// </summary>
	SelectorEntry CreateEmptyEntryFromGUID (string guid)
	{
		if (!string.IsNullOrEmpty (guid)) {
			SelectorEntry selectorEntry = Instantiate (EntryPrefab);
			selectorEntry.InitEmptyWithGUID (guid);
			return selectorEntry;
		}

		return null;
	}

	/// <summary>
	/// Applies one limit check to both the canvas add button and the clone option of every entry.
	/// </summary>
	void CheckCreationNumber()
	{
		if (SelectorEntries != null) {
			bool maxCreationNumberReached = DidReachMaxCreationNumber ();
			if (maxCreationNumberReached) {
				SelectorCanvas.DisableAddNewButton ();
			} else {
				SelectorCanvas.EnableAddNewButton ();
			}

			foreach(SelectorEntry entry in SelectorEntries){
				if (maxCreationNumberReached) {
					entry.DisableClonning ();
				} else {	
					entry.EnableClonning ();
				}
			}
		}
	}

	bool DidReachMaxCreationNumber ()
	{
		
		if (modelPersistence != null && FileControl.SelectorState.ModelGuids != null) {
		}

		return false;
	}


	/// <summary>
	/// Starts from the filter's last visited index clamped to the last entry (9 with 4 entries
	/// gives 3); in the user gallery, an entry matching focusGUID overrides it.
	/// </summary>
	int GetSelectorStartingIndex(string focusGUID = null) 
	{	
		int focusIndex = CurrentActiveFilter.LastIndexVisited;

		if (focusIndex >= SelectorEntries.Count) {
			focusIndex = SelectorEntries.Count > 0 ? SelectorEntries.Count - 1 : 0;
		}

		if (CurrentActiveFilter.Type == SelectorFilter.FilterType.UserGallery) {
			SelectorEntry entry = GetEntryByGUID (focusGUID);
			if (entry != null) {
				focusIndex = entry.Index;
			} 	
		}

		return focusIndex;
	}


	/// <summary>
	/// Matches either the Guid or the blueprintID text, so gallery blueprints can be found by id;
	/// non-null entries must have a Structure.
	/// </summary>
	SelectorEntry GetEntryByGUID (string guid)
	{
		if (guid != null && SelectorEntries != null) {
			foreach (SelectorEntry entry in SelectorEntries) {
				if (entry != null && (entry.Structure.Guid == guid || entry.Structure.blueprintID.ToString() == guid)) {
					return entry;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Finds the world point of row `position` at FocusHeight and moves the table at once, without
	/// a tween, so that point lands on the camera anchor (camera position plus cameraFocusOffset *
	/// tableZoom), then recomputes focus.
	/// </summary>
	void ScrollToPosition(int position)
	{
		Vector3 selectorPosition = OriginPoint + ( RowSpacing * position * Vector3.right );
		selectorPosition.y = FocusHeight;
		selectorPosition = tableObject.transform.TransformPoint (selectorPosition);

		Vector3 from = editorCamera.transform.position + cameraFocusOffset*tableZoom;
		Vector3 to = from - selectorPosition;

		Vector3 position2 = tableObject.transform.position + to;
		tableObject.transform.position = position2;

		CalculateFocusEntry ();
	}

	/// <summary>
	/// Stops table tweens and inertia first so nothing moves the table while it is empty, then
	/// releases every entry and asks Unity to unload assets no longer referenced.
	/// </summary>
	public void DisposeTable()
	{
		ResetScrollVariables ();

		foreach (SelectorEntry entry in SelectorEntries) {
			entry.Dealloc ();
		}

		SelectorEntries.Clear ();
		FocusEntry = null;
		FocusIndex = 0;
		fingers.Clear ();
		Resources.UnloadUnusedAssets ();
	}
	
	/// <summary>
	/// Renumbers after inserts and removals so Index, resting position and center-index maths
	/// agree.
	/// </summary>
	void DefineEntriesIndex()
	{
		if (SelectorEntries != null && SelectorEntries.Count > 0) {
			for (int i = 0; i < SelectorEntries.Count; i++) {
				SelectorEntries [i].Index = i;
			}
		}
	}

	public void Update()
	{
		// Runs only in Browsing with at least one entry. Focus is refreshed first so the offset
		// window uses it, inertia moves the table next, and opacity is updated last to match the
		// new position.
		if (State != SelectorState.Hidden && State != SelectorState.Transitioning && SelectorEntries != null && SelectorEntries.Count > 0) {
			UpdateFocusEntry ();
			UpdateEntriesIndexOffset ();
			ApplyScrollInertia ();
			CheckForceFocus();
			UpdateIndicatorsOpacity ();
		}
	}

	void UpdateEntriesIndexOffset ()
	{
		if (SelectorEntries != null) {
			int centerIndex = GetCenterIndex ();

			foreach (SelectorEntry entry in SelectorEntries) {
				if (entry != null) {
					if (entry.Index >= centerIndex - SelectorIndexOffset &&
					    entry.Index <= centerIndex + SelectorIndexOffset) {
						entry.DidEnterOffset ();
					} else {
						entry.DidExitOffset ();
					}
				}
			}
		}
	}

	/// <summary>
	/// Passes the fractional center point so each entry can fade by its distance from the view
	/// center.
	/// </summary>
	void UpdateIndicatorsOpacity ()
	{
		float pointIndex = GetCenterPoint ();

		foreach (SelectorEntry entry in SelectorEntries) {
			if (entry != null) {
				entry.SetIndicatorOpacity (pointIndex);
			}
		}
	}

	/// <summary>
	/// Acts only once the finger is up and inertia has ended. While the focused row stays farther
	/// than forceFocusThreshold from the camera anchor, time accumulates, and after forceFocusDelay
	/// a snap to that row is requested; the timer is cleared only by ResetScrollVariables.
	/// </summary>
	void CheckForceFocus ()
	{
		if (!dragging && !stopping) {
			if (!forceFocus) {
				Vector3 targetPosition;

				targetPosition = new Vector3 ();
				targetPosition.x = OriginPoint.x + (RowSpacing * FocusIndex);
				targetPosition.z = OriginPoint.z;

				targetPosition.y = FocusHeight;
				targetPosition = tableObject.transform.TransformPoint (targetPosition);

				float distance = (editorCamera.transform.position + cameraFocusOffset*tableZoom - targetPosition).magnitude;
				if (distance > forceFocusThreshold) {
					forceFocusTimer += Time.deltaTime;
					if (forceFocusTimer >= forceFocusDelay) {
						forceFocusCoordinates = FocusIndex;
						forceFocus = true;
					}
				}
			}

			// Called even when no new snap was requested, so a pending snap starts as soon as the
			// table has no running tween.
			ApplyForceFocus ();
		}
	}

	/// <summary>
	/// Starts only when the table isn't already tweening, so a running snap is never restarted; it
	/// tweens x alone, leaving y and z where they are.
	/// </summary>
	void ApplyForceFocus()
	{
		if (forceFocus && !DOTween.IsTweening(tableObject.transform)) {
			Vector3 targetPosition = new Vector3 (OriginPoint.x + RowSpacing * forceFocusCoordinates, FocusHeight, OriginPoint.z);
			targetPosition = tableObject.transform.TransformPoint (targetPosition);

			Vector3 to = editorCamera.transform.position + cameraFocusOffset*tableZoom - targetPosition;

			tableObject.transform.DOKill ();
			tableObject.transform.DOMoveX (tableObject.transform.position.x + to.x, focusSnapSpeed).OnComplete(DidFinishForcingFocus);
		}
	}

	/// <summary>
	/// Completes any table tweens still running before clearing the snap flag.
	/// </summary>
	void DidFinishForcingFocus()
	{
		tableObject.transform.DOKill (true);
		forceFocus = false;
	}

	/// <summary>
	/// Each frame delta = (v - v * inertia * dt) * dt and v becomes delta / dt: v 10, inertia 2, dt
	/// 0.1 gives delta 0.8 and v 8. The position is clamped to the bounds but velocity still comes
	/// from the unclamped delta, and motion stops once v squared falls to stopVelocity or below.
	/// </summary>
	void ApplyScrollInertia ()
	{
		if (!dragging && !forceFocus) {
			if (velocity != 0) {
				stopping = true;
				float delta = (velocity - (velocity * inertia * Time.deltaTime)) * Time.deltaTime;
				float position = tableObject.transform.localPosition.x + delta;
				position = Mathf.Clamp (position, tableBoundsMin, tableBoundsMax);

				tableObject.transform.localPosition = new Vector3 (position, tableObject.transform.localPosition.y, tableObject.transform.localPosition.z);
				velocity = delta / Time.deltaTime;

				float velocity2 = velocity * velocity;

				if (velocity2 <= stopVelocity) {
					velocity = 0;
					stopping = false;
				}
			} else {
				stopping = false;
			}
 		}
	}

	void UpdateFocusEntry ()
	{
		// Skipped during a snap so the snap target isn't replaced by the row passing under the
		// center.
		if (State == SelectorState.Browsing && !forceFocus) {
			CalculateFocusEntry ();
		}
	}

	void UpdateFocusEntry (SelectorEntry entry)
	{
		if (entry != null) {
			FocusEntry = entry;
			FocusIndex = entry.Index;
		}
	}

	/// <summary>
	/// Indexes outside the list are ignored.
	/// </summary>
	void UpdateFocusEntry(int index)
	{
		if (index >= 0 && index <= SelectorEntries.Count - 1) {
			FocusEntry = SelectorEntries [index];
			FocusIndex = index;
		}
	}

	/// <summary>
	/// If no entry has the center index, FocusIndex changes while FocusEntry keeps its previous
	/// value.
	/// </summary>
	void CalculateFocusEntry()
	{
		if (SelectorEntries != null) {
			FocusIndex = GetCenterIndex ();

			foreach (SelectorEntry entry in SelectorEntries) {
				if (entry != null && entry.Index == FocusIndex) {
					FocusEntry = entry;
					break;
				}
			}
		}
	}

	int GetCenterIndex()
	{
		return Mathf.RoundToInt (GetCenterPoint ());
	}

	/// <summary>
	/// GetTableViewFocusPoint shifts x by half a row, so the center of row i maps to exactly i:
	/// origin 0, spacing 2, local x 6 gives 7 / 2 - 0.5 = 3.
	/// </summary>
	float GetCenterPoint ()
	{
		return GetTableViewFocusPoint ().x / RowSpacing - 0.5f;
	}

	Vector3 GetTableViewFocusPoint()
	{
		// Projects the screen center through Util.GetPointInPlane onto the plane at FocusHeight
		// above the table, parallel to its surface, then converts it to table space.
		Vector3 focalPoint = Util.GetPointInPlane (new Plane (tableObject.transform.up, tableObject.transform.position + tableObject.transform.up * FocusHeight), editorCamera.pixelRect.center);
		focalPoint = tableObject.transform.InverseTransformPoint (focalPoint);
		focalPoint.x -= OriginPoint.x - RowSpacing * 0.5f;
		return focalPoint;
	}

	/// <summary>
	/// Resting position keeps the entry's current y and z; handlers compare x exactly with it so
	/// buttons respond only while the entry isn't mid-tween.
	/// </summary>
	Vector3 GetAppropriatePositionForEntry (SelectorEntry entry) {
		Vector3 position = Vector3.zero;
		if (entry != null) {
			position = entry.transform.localPosition;
			position.x = OriginPoint.x + (entry.Index * RowSpacing);
		}

		return position;
	}

	/// <summary>
	/// CurrentActiveFilter must be set; the focus is recomputed first so the stored index matches
	/// the current view.
	/// </summary>
	void UpdateLastPositionVisited ()
	{
		CalculateFocusEntry ();
		CurrentActiveFilter.LastIndexVisited = FocusIndex;
	}

	/// <summary>
	/// Saves row state before leaving; the animation gets no entry, so it centers on FocusEntry and
	/// sweeps every entry aside.
	/// </summary>
	void StartEditingNewCreation (string newGuid)
	{
		UpdateLastPositionVisited ();
		SavePositionData ();

		if (!string.IsNullOrEmpty (newGuid)) {			
			Structure newStructure = FileControl.GetStructureFromGuid(newGuid);
			if (newStructure != null) {
				PrepareTransitionToEditor (newStructure);
				AnimateSelectorToEditorTransition (null).OnComplete (()=>{
					FinishEnteringEditor (newStructure.Guid);
				});
				SelectorCanvas.gameObject.SetActive(false);
			}
			else {
				Debug.LogError ("TableSelectorController: Cannot start editor with a null structure from a new creation GUID: " + newGuid);
			}
		}
		else {
			Debug.LogError ("TableSelectorController: Cannot start editor with a new creation with a null GUID");
		}
	}

	/// <summary>
	/// An entry without a Guid is a blueprint: it is replaced by a new construction from its
	/// blueprintID, and the blueprint name makes FinishEnteringEditor log a new construction rather
	/// than a resumed one.
	/// </summary>
	void StartEditingCreation (SelectorEntry entry)
	{
		UpdateLastPositionVisited ();
		SavePositionData ();

		bool hasCreatedCopy = false;
		string blueprintName = null;

		if (entry.Structure != null) {
			if (string.IsNullOrEmpty (entry.Structure.Guid)) {
				int blueprintID = entry.Structure.blueprintID;
				entry.Structure = StructureLoader.NewBlueprintConstruction (blueprintID);
				blueprintName = entry.Structure.StructureName;
				hasCreatedCopy = true;
			}

			if (entry != null) {
				PrepareTransitionToEditor (entry.Structure);
				AnimateSelectorToEditorTransition (entry).OnComplete (()=>{
					FinishEnteringEditor (entry.Structure.Guid, blueprintName);
				});
				SelectorCanvas.gameObject.SetActive(false);
			}
			else {
				Debug.LogError ("TableSelectorController: Cannot start editor with a null structure from a new blueprint copy");
			}
		}
		else {
			Debug.LogError ("TableSelectorController: Cannot start editor with a null structure");
		}
	}

	/// <summary>
	/// Transitioning is set before the rebuild so Update and touches stay idle during the
	/// animation. FocusEntry stays null when the rebuilt row has no entry at the scrolled index, as
	/// with an empty gallery.
	/// </summary>
	void StartSelectorFromEditor (string editorModelGuid) 
	{
		PrepareTransitionToSelector ();
		ReloadSelector (GetAppropriateFilterTypeForGUID (editorModelGuid), editorModelGuid);
		if (FocusEntry == null) {
			Debug.LogWarning ("TableSelectorController: Structure coming from  Editor was empty. It was discarded from the User Gallery");
		}

		AnimateEditorToSelectorTransition ().OnComplete (FinishEnteringSelector);
	}

	/// <summary>
	/// Reactivates the table and grid that the editor transition hid.
	/// </summary>
	void PrepareTransitionToSelector ()
	{
		State = SelectorState.Transitioning;
		tableObject.SetActive (true);
		gridObject.SetActive (true);
	}

	void PrepareTransitionToEditor (Structure structure)
	{
		State = SelectorState.Transitioning;

		// The grid is hidden only for a structure whose foreground is set (not -1) and differs
		// from the environment default.
		if (structure.ForegroundIndex != -1 && structure.ForegroundIndex!= envTransition.defaultForeground) {
			gridObject.SetActive (false);
		}

		EnvironmentTransitionEvent gridTransEvent = new EnvironmentTransitionEvent();
		gridTransEvent.goingIn = true;
		gridTransEvent.structure = structure;
		EventMessenger.SendEvent<EnvironmentTransitionEvent>(gridTransEvent);
		appState.TransitionToState(Modes.Editor, true);
	}

	/// <summary>
	/// Computes the shift that brings the chosen model, at its position once the table's rotation
	/// returns to identity, onto the camera plus an unzoomed cameraFocusOffset, with x set so the
	/// entry lines up with the camera. The table moves and rotates, the grid drops to
	/// editorFloorHeight, and other entries sweep outward. The returned table move lets the caller
	/// finish when the table arrives.
	/// </summary>
	Tween AnimateSelectorToEditorTransition (SelectorEntry selectedEntry)
	{
		// Used with Util.RotateVectorAroundPoint about the table position to estimate where the
		// model will be after the rotation tween to identity.
		Quaternion target = Quaternion.Inverse (tableObject.transform.rotation);
		Vector3 to = Vector3.zero;
		if (selectedEntry != null) {
			Vector3 focalPoint = Util.RotateVectorAroundPoint (selectedEntry.Model.transform.position, tableObject.transform.position, target);
			to = editorCamera.transform.position + cameraFocusOffset - focalPoint;
			to.x = editorCamera.transform.position.x - selectedEntry.transform.position.x;
			selectedEntry.Model.transform.DOKill ();
			// The selected model rises to unit scale at local x and z 0 and its indicator fades
			// over a third of riseTime.
			selectedEntry.Model.transform.DOScale (Vector3.one, riseTime).SetEase (Ease.OutBack);
			selectedEntry.Model.transform.DOLocalMoveX (0, riseTime).SetEase (Ease.OutBack);
			selectedEntry.Model.transform.DOLocalMoveZ (0, riseTime).SetEase (Ease.OutBack);
			selectedEntry.AnimateIndicatorOpacity (0, riseTime/3);
		} else if (FocusEntry != null) {
			SelectorEntry focusEntry = FocusEntry;
			Vector3 focalPoint = Util.RotateVectorAroundPoint (focusEntry.Model.transform.position, tableObject.transform.position, target);
			to = editorCamera.transform.position + cameraFocusOffset - focalPoint;
			to.x = editorCamera.transform.position.x - focusEntry.transform.position.x;
		}

		tableObject.transform.DOKill ();
		gridObject.transform.DOKill ();
		Tween gridTween = tableObject.transform.DOMove (tableObject.transform.position + to, riseTime);
		tableObject.transform.DORotate (Quaternion.identity.eulerAngles, riseTime);

		// Sets the grid's local y to editorFloorHeight minus the table's final world y: floor 0
		// and final y 3 give -3.
		float gridOffset = editorFloorHeight - (tableObject.transform.position.y + to.y);
		gridObject.transform.DOLocalMoveY (gridOffset, riseTime);
		gridObject.transform.DOLocalMoveZ (-(tableObject.transform.position.z + to.z), riseTime);

		if (InlineAddButton != null) {
			InlineAddButton.transform.DOKill ();
			InlineAddButton.transform.DOLocalMoveX (InlineAddButton.transform.localPosition.x - sweepDistance, sweepTime);
		}

		foreach (SelectorEntry entry in SelectorEntries) {
			// With no selected entry, every entry including the focused one is swept.
			if (entry.Index != FocusIndex || selectedEntry == null) {
				Vector3 direction = entry.transform.localPosition;
				// Entries after the focus index move toward +x, the others toward -x.
				direction.x = entry.Index > FocusIndex ? 1 : -1;
				Vector3 targetPosition = entry.transform.localPosition + direction * sweepDistance;
				entry.transform.DOKill ();
				entry.transform.DOLocalMove (targetPosition, sweepTime);
			}
		}

		return gridTween;
	}

	/// <summary>
	/// Reverses the editor transition: the table returns so the focused row sits on the zoomed
	/// camera anchor, the grid regains its selector height, and entries sweep back in. It returns
	/// the table move tween.
	/// </summary>
	Tween AnimateEditorToSelectorTransition ()
	{
		if (FocusEntry != null) {
			FocusEntry.Model.transform.DOKill ();
			FocusEntry.AnimateIndicatorOpacity (0, 1, riseTime/3);
		}

		Vector3 focalPoint;
		focalPoint = new Vector3 ();
		focalPoint.x = OriginPoint.x + (RowSpacing * FocusIndex);
		focalPoint.z = OriginPoint.z;

		focalPoint.y = FocusHeight;
		focalPoint = Util.RotateVectorAroundPoint (tableObject.transform.TransformPoint (focalPoint), tableObject.transform.position, Quaternion.Inverse (tableObject.transform.localRotation));

		Vector3 from = editorCamera.transform.position + cameraFocusOffset*tableZoom;
		Vector3 to = from - focalPoint;
		tableObject.transform.DOKill ();
		gridObject.transform.DOKill ();

		Tween tableTween = tableObject.transform.DOMove (tableObject.transform.position + to, riseTime);
		tableObject.transform.DOLocalRotate (Quaternion.identity.eulerAngles, riseTime);

		Vector3 gridPosition = gridObject.transform.localPosition;
		gridPosition.y = gridSelectorHeight;

		gridObject.transform.DOLocalMove (gridPosition, riseTime);

		if (InlineAddButton != null) {
			InlineAddButton.transform.DOKill ();
			InlineAddButton.transform.DOLocalMoveX (InlineAddButton.transform.localPosition.x + sweepDistance, sweepTime).SetEase (Ease.OutBack, 1.9f);
		}

		foreach (SelectorEntry entry in SelectorEntries) {
			if (entry != FocusEntry) {
				Vector3 direction = entry.transform.localPosition;
				if (entry.Index != FocusEntry.Index) {
					direction.x = entry.Index > FocusEntry.Index ? 1 : -1;
				}
				Vector3 targetPosition = entry.transform.localPosition + direction * sweepDistance;
				entry.transform.DOKill ();
				// From() starts each entry at the swept offset and tweens it back to its current
				// position.
				entry.transform.DOLocalMove (targetPosition, sweepTime).From ().SetEase (Ease.OutBack, 1.9f);
			}
		}

		return tableTween;
	}

	/// <summary>
	/// Loads the model and ends the state transition, enters construction mode when the model is
	/// under construction, then logs a new construction (blueprint name given), a resumed
	/// construction, or a plain editor entry. Last, it hides the table, sets Hidden and frees the
	/// entries.
	/// </summary>
	void FinishEnteringEditor (string modelID, string blueprintName = null) 
	{	
		appState.LoadModel (modelID);
		appState.EndCurrentTransition ();

		if (modelPersistence.activeBotControl.InConstruction) {
			appState.EnterConstructionMode ();
		}

		if (modelPersistence.activeBotControl.InConstruction && blueprintName != null) {
			Tracking.LogConstructionModeEntered (blueprintName);
		} else if (modelPersistence.activeBotControl.InConstruction && blueprintName == null) {
			Tracking.LogConstructionModeResumed (modelPersistence.activeBotControl.BlueprintName);
		} else {
			Tracking.LogEditorEntered ();
		}

		tableObject.gameObject.SetActive (false);
		State = SelectorState.Hidden;
		DisposeTable ();
	}

	/// <summary>
	/// Bounds are recomputed for the rebuilt row before Browsing re-enables scrolling.
	/// </summary>
	void FinishEnteringSelector ()
	{
		SelectorCanvas.gameObject.SetActive(true);
		UpdateTableBounds ();
		State = SelectorState.Browsing;
	}

	/// <summary>
	/// Defaults to the user gallery; a structure with parts and either no normal parts, or as many
	/// normal as floating parts (3 and 3, say), goes to the figures or jewellery gallery that
	/// contains it.
	/// </summary>
	SelectorFilter.FilterType GetAppropriateFilterTypeForGUID (string editorModelGuid)
	{
		SelectorFilter.FilterType filterType = SelectorFilter.FilterType.UserGallery;
		Structure structure = FileControl.GetStructureFromGuid (editorModelGuid);

		if (structure != null && structure.Parts.Count > 0) {
			if (structure.HasNormalPartInStructure () == false || structure.GetNormalPartsCountInStructure () == structure.GetFloatingPartsCountInStructure ()) {
				if (GetFilterByType (SelectorFilter.FilterType.FiguresGalley).ContainsStructure (structure)) {
					filterType = SelectorFilter.FilterType.FiguresGalley;
				}
				else if (GetFilterByType (SelectorFilter.FilterType.JewelleryGalley).ContainsStructure (structure)) {
					filterType = SelectorFilter.FilterType.JewelleryGalley;
				}
			}
		}

		return filterType;
	}

	/// <summary>
	/// Frees the entry, then renumbers and repositions the rest so there is no gap in the row.
	/// </summary>
	void RemoveEntry (SelectorEntry entry) 
	{
		SelectorEntries.Remove (entry);
		entry.Dealloc ();
		DefineEntriesIndex ();
		CorrectEntriesPosition ();
	}

	void InsertEntry (SelectorEntry entry, int position)
	{
		// Push inserts at the source index, so the source and the entries after it move one row
		// right.
		SelectorEntries.Push (position, entry);
		DefineEntriesIndex ();
		CorrectEntriesPosition ();
	}

	/// <summary>
	/// If the center is past the last entry, as after deleting the final focused item, focus moves
	/// to the last entry and snapping is checked. Otherwise the first three misplaced entries tween
	/// with 0, 0.1 and 0.2 s delays and the rest jump at once. DOKill(true) finishes running tweens
	/// first so the comparison uses final positions.
	/// </summary>
	void CorrectEntriesPosition()
	{
		//Last entry on the table
		if (GetCenterIndex () > SelectorEntries.Count - 1) {
			UpdateFocusEntry (SelectorEntries.Count - 1);
			CheckForceFocus ();
		}
		else {
			float entryDelay = 0f;
			int count = 0;
			foreach (SelectorEntry entry in SelectorEntries) {
				Vector3 position = GetAppropriatePositionForEntry (entry);
				entry.transform.DOKill (true);
				if (entry.transform.localPosition.x != position.x) {
					if (count >= 3) {
						entry.transform.localPosition = position;
					}
					else {
						entryDelay = 0.1f * count;
						count++;
						entry.transform.DOLocalMove (position, EntryActionDuration).SetEase (Ease.OutBack).SetDelay (entryDelay);
					}
				}
			}
		}	
		 
		UpdateTableBounds ();
	}
	
	/// <summary>
	/// Table local x may range from start minus the last row's x to start minus the first row's x:
	/// start 0, origin 0, spacing 2 and 5 entries give [-8, 0]. No entries behaves like one row.
	/// </summary>
	void UpdateTableBounds ()
	{
		int start = 0;
		int end = SelectorEntries.Count > 0 ? SelectorEntries.Count - 1 : 0;
		
		float min = OriginPoint.x + (start * RowSpacing);
		float max = OriginPoint.x + (end * RowSpacing);
		tableBoundsMin = tableStartPosition.x - max;
		tableBoundsMax = tableStartPosition.x - min;
	}

	#region Event Handlers
	void DeleteEntryEventHandler (SelectorEntry entry) 
	{	
		// Only the centered entry at rest can ask for deletion; the native alert reports back
		// through DeleteConfirmationHandler.
		if (entry != null && GetAppropriatePositionForEntry (entry).x == entry.transform.localPosition.x && GetCenterIndex () == entry.Index) {
			Tracking.LogSelectorEntryModelButtonClicked ("delete");
			NativeUtil.ShowOptionAlert ("ThingMaker Design", "Are you sure you want to delete this creation?", "Yes", "No", DeleteConfirmationHandler);
		}
	}

	void DeleteConfirmationHandler (NativeUtilListeners.OnAlertStatus status)
	{
		// Re-checks with FocusEntry rather than the tapped entry, and deletes only for the
		// ONALERT1 status.
		if (status == NativeUtilListeners.OnAlertStatus.ONALERT1 && FocusEntry != null && GetAppropriatePositionForEntry (FocusEntry).x == FocusEntry.transform.localPosition.x && GetCenterIndex () == FocusEntry.Index) {
			DeleteEntry (FocusEntry);
			Tracking.LogSelectorDeleteConfirmed ();
		}
	}

	void DeleteEntry (SelectorEntry entry) {
		// Scrolling and snapping are stopped first so they don't move the table while the row is
		// repositioned.
		ResetScrollVariables ();
		CurrentActiveFilter.DeleteStructure (modelPersistence, entry.Structure);
		RemoveEntry (entry);
		Tracking.LogSelectorItemDeleted ();
	}

	void DuplicateEntryEventHandler(SelectorEntry sourceEntry)
	{
		// Same at-rest, centered condition as delete; the copy is inserted at the source's index
		// and the indicators are refreshed at once.
		if (sourceEntry != null && GetAppropriatePositionForEntry (sourceEntry).x == sourceEntry.transform.localPosition.x && GetCenterIndex () == sourceEntry.Index) {
			Tracking.LogSelectorEntryModelButtonClicked ("duplicate");

			SelectorEntry selectorEntry = sourceEntry.Duplicate (modelPersistence, EntryPrefab);
			if (selectorEntry != null) {
				InsertEntry (selectorEntry, sourceEntry.Index);
				UpdateIndicatorsOpacity ();
				Tracking.LogSelectorItemDuplicated ();
			}
		}
	}
	#endregion
	#region Canvas Event Handlers
	public void CreateNewJewelryButtonHandler()
	{
		Tracking.LogSelectorNewJewelleryClicked ();
		NewCreation (Structure.StructureCategory.JEWELRY);
	}

	public void CreateNewCharacterButtonHandler()
	{
		Tracking.LogSelectorNewCharacterClicked ();
		NewCreation (Structure.StructureCategory.CHARACTER);
	}

	/// <summary>
	/// The creation is logged even when persistence returns no guid and the editor isn't opened.
	/// </summary>
	void NewCreation (Structure.StructureCategory category)
	{
		string guid = modelPersistence.NewCreation (category);
		if (!string.IsNullOrEmpty (guid)) {
			StartEditingNewCreation (guid);
		}

		Tracking.LogSelectorItemCreated (category.ToString ().ToLower ());
	}

	void InlineAddButtonHandler()
	{
		if (SelectorCanvas != null) {
			SelectorCanvas.PrepareCanvasForNewModelSelector ();
		}
	}

	public void UserGalleryButtonHandler()
	{		
		// The gallery-exited event is sent only when switching away from another gallery.
		if (CurrentActiveFilter != null && CurrentActiveFilter.Type != SelectorFilter.FilterType.UserGallery)
			EventMessenger.SendEvent (new GallerySelectorExitedEvent ());
		ReloadSelector (SelectorFilter.FilterType.UserGallery);
		Tracking.LogSelectorTabClick ("user gallery");
	}

	public void BlueprintGalleryButtonHandler()
	{
		// Saves first, while the user gallery may still be active, so its order is written before
		// the filter changes.
		SavePositionData ();
		ReloadSelector (SelectorFilter.FilterType.FiguresGalley);
		Tracking.LogSelectorTabClick ("blueprints");
		EventMessenger.SendEvent (new GallerySelectorEnteredEvent ());
	}

	public void PublishButtonHandler()
	{
		// Publishing applies only to user-gallery entries.
		if (FocusEntry != null && CurrentActiveFilter.Type == SelectorFilter.FilterType.UserGallery)
			EventMessenger.SendEvent (new TableSelectorModelSelectedEvent { Guid = FocusEntry.Structure.Guid, Action = TableSelectorModelSelectedEvent.SelectorAction.Upload });
	}

	public void FigureCategoryButtonHandler()
	{		
		ReloadSelector (SelectorFilter.FilterType.FiguresGalley);
	}

	public void JewelleryCategoryButtonHandler()
	{
		ReloadSelector (SelectorFilter.FilterType.JewelleryGalley);
	}
	#endregion
	#region Entry Event Handlers
	void EditButtonEventHandler (SelectorEntry entry) 
	{
		if (entry != null && GetAppropriatePositionForEntry (entry).x == entry.transform.localPosition.x && GetCenterIndex () == entry.Index) {
			// Cancels the entry's model loader before the editor transition starts.
			entry.CancelModelLoader ();
			Tracking.LogSelectorEntryModelButtonClicked ("edit");
			StartEditingCreation (entry);
		}
	} 

	void TappedModelEventHandler(SelectorEntry entry)
	{
		if (entry != null) {
			// Tapping the centered, resting focus entry opens the editor; tapping any other entry
			// makes it the focus and runs the snap check, which moves to it once the distance and
			// delay conditions are met.
			if (FocusEntry == entry) {
				if (GetAppropriatePositionForEntry (entry).x == entry.transform.localPosition.x && GetCenterIndex () == entry.Index) {
					Tracking.LogSelectorEntryModelButtonClicked ("model");
					StartEditingCreation (entry);
				} 
			} else {
				UpdateFocusEntry (entry);
				CheckForceFocus ();		
			}
		}
	}
	#endregion
	#region Touch Control
	/// <summary>
	/// Acts only in Selector mode, while Browsing and as first catcher. A single finger stops
	/// scrolling, the inline button is tested first, and then each entry's delete, duplicate and
	/// edit buttons and its model; the first hit returns true.
	/// </summary>
	public override bool Tap(Finger finger, int catchOrder)
	{	
		bool hitEntry = false;
		if (appState.mode == Modes.Selector && State == SelectorState.Browsing && catchOrder == 0) {
			if (fingers.Count == 1) {
				ResetScrollVariables ();
			}

			//Inline button
			if (HitTestSprite(InlineAddButton, finger.position)) {
				InlineAddButtonHandler ();
				return true;
			}

			foreach (SelectorEntry entry in SelectorEntries) {
				if (entry != null) {
					// Each callback refers to the entry of its own iteration, since a foreach
					// variable is fresh per pass.
					hitEntry = entry.SelectionIndicator.HitTestDeleteButton (finger.position, () => {
						DeleteEntryEventHandler (entry);
					});

					if (hitEntry == false) {
						hitEntry = entry.SelectionIndicator.HitTestDuplicateButton (finger.position, () => {
							DuplicateEntryEventHandler (entry);
						});
					}
					else {
						return hitEntry;
					}

					if (hitEntry == false) {
						hitEntry = entry.SelectionIndicator.HitTestEditButton (finger.position, () => {
							EditButtonEventHandler (entry);
						});
					}
					else {
						return hitEntry;
					}

					if (hitEntry == false) {
						if (HitTestModel(entry.Model, finger.position)) {
							TappedModelEventHandler (entry);
							return true;
						}
					}
					else {
						return true;
					}
				}
			}
		}

		return hitEntry;
	}

	/// <summary>
	/// The first finger down stops inertia and any snap and starts a drag; more fingers are only
	/// recorded.
	/// </summary>
	public override bool Touch(Finger finger, int catchOrder)
	{
		if(!this.enabled) return false;
		if (appState.mode == Modes.Selector && State == SelectorState.Browsing && catchOrder == 0) {
			fingers.Add (finger);
			if (fingers.Count == 1) {
				ResetScrollVariables ();
				dragging = true;
			}

			return true;
		}

		return false;
	}
	
	public override bool Move(Finger finger, int catchOrder)
	{
		if (dragging && appState.mode == Modes.Selector && State == SelectorState.Browsing && catchOrder == 0) {
			Vector3 delta = new Vector3(finger.deltaPosition.x, 0);
			// Scaled by screen width so a swipe of the same fraction moves the same distance: 100
			// px on a 1000 px screen with speed 10 and zoom 1 moves 1 unit.
			delta *= selectorDragSpeed * tableZoom / Screen.width;
			
			Vector3 targetPosition = tableObject.transform.localPosition + delta;
			targetPosition.x = Mathf.Clamp (targetPosition.x, tableBoundsMin, tableBoundsMax);
			tableObject.transform.localPosition = targetPosition;
			// Velocity is smoothed, keeping 75% of the old value and adding 25% of this frame's
			// speed.
			velocity = (velocity * 0.75f) + (delta.x * 0.25f / Time.deltaTime);
			return true;
		}
		return false;
	}

	public override bool Stationary(Finger finger, int catchOrder)
	{
		// A still finger runs Move with zero delta, so velocity decays by 0.75 each frame while
		// held.
		return Move (finger, catchOrder);
	}

	/// <summary>
	/// Removes the finger in any mode; the drag ends only with the last finger, after which inertia
	/// takes over in Update.
	/// </summary>
	public override bool End(Finger finger, int catchOrder)
	{
		fingers.Remove (finger);
		if (fingers.Count == 0) {
			dragging = false;
		}

		return true;
	}

	/// <summary>
	/// Tests the ray against each child renderer's axis-aligned world bounds, so taps in the empty
	/// corners of those boxes also count.
	/// </summary>
	public bool HitTestModel (GameObject model, Vector3 position) {
		if (model != null) {
			Ray ray = editorCamera.ScreenPointToRay(position);
			Renderer[] renderers = model.GetComponentsInChildren<Renderer> ();
			for (int i = 0; i < renderers.Length; i++) {
				if (renderers[i].bounds.IntersectRay (ray)) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Uses Camera.main directly rather than the cached editor camera.
	/// </summary>
	private bool HitTestSprite (SpriteRenderer sprite, Vector3 tapPosition) {
		if (sprite != null) {
			Ray ray= Camera.main.ScreenPointToRay(tapPosition);
			if (sprite.bounds.IntersectRay(ray)) {
				return true;
			}
		}

		return false;
	}
	#endregion
	#region Blob cleaning functions
	/// <summary>
	/// Kills table tweens, which stops any snap, and clears every motion flag, the snap timer and
	/// velocity.
	/// </summary>
	void ResetScrollVariables()
	{
		tableObject.transform.DOKill ();
		forceFocus = false;
		forceFocusTimer = 0;
		stopping = false;
		dragging = false;
		velocity = 0;
	}
	#endregion
}
