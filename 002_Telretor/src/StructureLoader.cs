/*
 * Turns saved Structure data into a live bot hierarchy, writes structures back to disk and keeps a
 * per-guid linear undo/redo history for structures and for scenes. Loading instantiates each part
 * prefab, places it, sets paint and sub-parts, then links parts through their joint and socket
 * lists and finally fills or empties the root. All history state lives in static dictionaries
 * keyed by model guid, and each entry pairs a snapshot list with a cursor index. A guid's history
 * has to be started, through InitializeHistory, InitilizeSceneHistory, a full load or a save,
 * before CanUndo, Undo, CanRedo or Redo is called, because those index the dictionaries directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using UnifiedIO;
using TelretorData;
using MiniJSON;
using Telretor;
using Telretor.Extensions;
using ILFinder.PartMapping;
using SplineTools;


public static class StructureLoader {
	/// <summary>
	/// A static class cannot start coroutines, so this hidden object and its component host the
	/// nested part-loading coroutines that LoadCreationAsync runs.
	/// </summary>
	private static GameObject _coroutineDummyGO;
	private static MonoBehaviour _coroutineDummy;

	/// <summary>
	/// Current structure snapshot per guid: the entry at the history cursor, or whatever was last
	/// loaded or saved.
	/// </summary>
	private static readonly Dictionary<string, Structure> structureData = new Dictionary<string, Structure>();
	/// <summary>
	/// Current scene per guid; IsSceneHistoryInitialized counts its entries.
	/// </summary>
	private static readonly Dictionary<string, Scene> sceneData = new Dictionary<string, Scene>();
	private static readonly List<string> names = new List<string>();

	/// <summary>
	/// Snapshot lists per guid; entries after the cursor are redo states, entries before it are
	/// undo states.
	/// </summary>
	private static readonly Dictionary<string,List<Structure>> structureDataHistory = new Dictionary<string, List<Structure>>();
	private static readonly Dictionary<string,List<Scene>> sceneDataHistory = new Dictionary<string, List<Scene>>();
	/// <summary>
	/// Cursor into structureDataHistory; it stays between 0 and Count-1 of that guid's list.
	/// </summary>
	private static readonly Dictionary<string,int> historyPosition = new Dictionary<string, int>();
	/// <summary>
	/// Cursor into sceneDataHistory; InitializeHistory also resets it to 0 for a structure guid.
	/// </summary>
	private static readonly Dictionary<string,int> sceneHistoryPosition = new Dictionary<string, int>();

	/// <summary>
	/// Runs once, before the first use of any static member, and builds the "_dummy" host object.
	/// </summary>
	static StructureLoader() {
		if (_coroutineDummy == null) {
			_coroutineDummyGO = new GameObject("_dummy");
			_coroutineDummy = _coroutineDummyGO.AddComponent<CoroutineHost>();
		}
	}

	/// <summary>
	/// Empty component whose only job is to be added by AddComponent as the coroutine host.
	/// </summary>
	private class CoroutineHost : MonoBehaviour {
	}
		
	/// <summary>
	/// Scans every text asset under Resources/SaveData/blueprints, whose names take the form
	/// "&lt;number&gt;_&lt;name&gt;", and returns the first one whose number matches. For example,
	/// asset "12_Walker" asked for with 12 gives a Structure named "Walker"; "12_Big_Walker" would
	/// give "Big". Returns null when nothing matches. A name with no underscore or a non-numeric
	/// prefix throws while scanning.
	/// </summary>
	public static Structure GetBlueprintStructure(int blueprintID)
	{
		TextAsset[] assets = Resources.LoadAll<TextAsset>("SaveData/blueprints");
		Structure returnStructure = null;
		for(int i = 0; i<assets.Length; i++)
		{
			string[] stuff = assets[i].name.Split("_"[0]);
			string guid = stuff[0];
			string name = stuff[1];
			int guidInt= System.Convert.ToInt32(guid);
			if(guidInt == blueprintID)
			{
				returnStructure = ProtoLoader.deserializeProtoObject<Structure>(assets[i].bytes);
				returnStructure.StructureName = name;
				break;
			}

		}
		return returnStructure;
	}
	/// <summary>
	/// Full load at LOD 0, with history tracking.
	/// </summary>
	public static BotControl LoadCreation(string guid) {
		return LoadCreation(guid, 0, false);
	}

	public static BotControl LoadCreation(string guid, int lodLevel, bool modelOnly) {
		Structure structure = FileControl.GetStructureFromGuid(guid);
		return LoadCreation(structure, lodLevel, modelOnly);
	}

	/// <summary>
	/// Coroutine version of LoadCreation: it fills an existing base object instead of instantiating
	/// "Root" and fetches each prefab through an async inventory operation. It does not return the
	/// BotControl or set BlueprintName.
	/// </summary>
	public static IEnumerator LoadCreationAsync(GameObject baseStructure, Structure structure, int lodLevel, bool modelOnly) {
		var botControl = baseStructure.GetComponent<BotControl>();
		botControl.ModelID = structure.Guid;
		botControl.Category = structure.Category;
		// The object is deactivated here and stays inactive through every yield below, and the
		// method never reactivates it.
		botControl.gameObject.SetActive(false);
		// Model-only loads switch off behaviour components so the result is a static display
		// model.
		if(modelOnly) {
			botControl.enabled = false;
			baseStructure.GetComponent<PropControl>().enabled = false;
			baseStructure.GetComponent<PoseAnalyzer>().enabled = false;
		}
		botControl.isBlueprint = structure.Type == Structure.StructureType.Blueprint;
		botControl.BlueprintID = structure.blueprintID;
		List<PartControl> parts = new List<PartControl>(structure.Parts.Count);
		List<PartControl> floatingParts = new List<PartControl>(structure.Parts.Count);
		// Parts are processed strictly in structure order, so the lists below keep the indices
		// that ConnectPart relies on.
		for(var partIdx=0; partIdx<structure.Parts.Count; partIdx++) {
			var part = structure.Parts[partIdx];
			// Model-only loads drop floating parts entirely, so floatingParts stays empty.
			if(modelOnly && part.Floating) {
				continue;
			}

			var asyncPartLoadingOperation = new SimpleInventory.AsyncInventoryPartLoadingOperation(part.PartName);
			// Waits for the nested coroutine to finish before Result is read, which makes parts
			// load one at a time.
			yield return _coroutineDummy.StartCoroutine(asyncPartLoadingOperation.Start());
			GameObject partObject = UnityEngine.Object.Instantiate(asyncPartLoadingOperation.Result);
			partObject.BroadcastMessage("SetLOD", lodLevel, SendMessageOptions.DontRequireReceiver);
			if (partObject == null) {
				Debug.Log("No part found with name " + part.PartName);
			}	
			var partControl = partObject.GetComponent<PartControl>();
			if(modelOnly) {
				partControl.selectorPart = true;
			}
			partControl.botControl = botControl;
			partControl.order = part.Order;
			if(part.Floating) {
				partControl.floating = true;
				floatingParts.Add(partControl);
				partObject.transform.parent = botControl.transform;
			}
			else {
				parts.Add(partControl);
				botControl.AddPart(partControl);
				partObject.transform.parent = botControl.transform;
			}
			// The first non-floating part in the structure becomes the root.
			if(!partControl.floating && parts.Count == 1) {
				botControl.SetRootPart(partControl);
			}

			// A blueprint part inside a non-blueprint bot marks the whole bot as under
			// construction.
			if (part.IsBlueprint) {
				partControl.blueprint = true;
				if (!botControl.isBlueprint)
					botControl.inConstruction = true;
			}


			// Floating parts end up unparented, so the Position stored for them is applied by
			// LoadPartControl as a world position, while other parts stay relative to the bot
			// transform.
			if(partControl.floating) {
				partObject.transform.parent = null;
				botControl.AddFloatingPart(partControl);
			}
			LoadPartControl(partControl, part, modelOnly);
		}

		// Each pair is linked only from its lower-index side. This assumes structure.Parts lists
		// every non-floating part before any floating one, so that list index plus offset matches
		// the structure index.
		for(int i=0;i<parts.Count;i++) {
			ConnectPart(structure, parts, i, 0);
		}
		for(int i=0;i<floatingParts.Count;i++) {
			// Floating parts are indexed in their own list, and the offset maps them back onto
			// structure.Parts past the non-floating ones.
			ConnectPart(structure, floatingParts, i, parts.Count);
		}
		// Grounding runs only after every link has been made.
		for(int i=0;i<floatingParts.Count;i++) {
			floatingParts[i].Ground();
		}
		if(botControl.isBlueprint) {
			botControl.ModelID = structure.Guid;
		} 
		else {
			botControl.ModelID = structure.Guid;
		}
		// Whether any non-floating part exists decides FillRoot or EmptyRoot.
		if(parts.Count>0) {
			botControl.FillRoot();
		} else {
			botControl.EmptyRoot();
		}
		// Model-only loads leave history alone. A known guid has its current snapshot replaced
		// without a new history entry, and an unknown guid starts a one-entry history.
		if(!modelOnly) {
			if(structureData.ContainsKey(structure.Guid)) {
				structureData[structure.Guid] = structure;
			} else {
				InitializeHistory(structure);
			}
		}
	}
	/// <summary>
	/// Synchronous load: the part prefab comes straight from PartSupplier, and the finished
	/// BotControl is returned.
	/// </summary>
	public static BotControl LoadCreation(Structure structure, int lodLevel, bool modelOnly) {
		GameObject baseStructure = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Root"));
		BotControl botControl = baseStructure.GetComponent<BotControl>();
		botControl.ModelID = structure.Guid;
		botControl.Category = structure.Category;
		if(modelOnly) {
			botControl.enabled = false;
			baseStructure.GetComponent<PropControl>().enabled = false;
			baseStructure.GetComponent<PoseAnalyzer>().enabled = false;
		}
		botControl.isBlueprint = structure.Type == Structure.StructureType.Blueprint;
		botControl.BlueprintID = structure.blueprintID;
		List<PartControl> parts = new List<PartControl>(structure.Parts.Count);
		List<PartControl> floatingParts = new List<PartControl>(structure.Parts.Count);
		for(var partIdx=0; partIdx<structure.Parts.Count; partIdx++) {
			var part = structure.Parts[partIdx];
			if(modelOnly && part.Floating) {
				continue;
			}

			GameObject partObject  =  UnityEngine.Object.Instantiate(PartSupplier.GetPart(part.PartName));
			partObject.BroadcastMessage("SetLOD", lodLevel, SendMessageOptions.DontRequireReceiver);
			if (partObject == null) {
				Debug.Log("No part found with name " + part.PartName);
			}	
			var partControl = partObject.GetComponent<PartControl>();
			if(modelOnly) {
				partControl.selectorPart = true;
			}
			partControl.botControl = botControl;
			partControl.order = part.Order;
			if(part.Floating) {
				partControl.floating = true;
				floatingParts.Add(partControl);
				partObject.transform.parent = botControl.transform;
			}
			else {
				parts.Add(partControl);
				botControl.AddPart(partControl);
				partObject.transform.parent = botControl.transform;
			}
			if(!partControl.floating && parts.Count == 1) {
				botControl.SetRootPart(partControl);
			}

			if (part.IsBlueprint) {
				partControl.blueprint = true;
				if (!botControl.isBlueprint)
					botControl.inConstruction = true;
			}


			if(partControl.floating) {
				partObject.transform.parent = null;
				botControl.AddFloatingPart(partControl);
			}
			LoadPartControl(partControl, part, modelOnly);
		}

		for(int i=0;i<parts.Count;i++) {
			ConnectPart(structure, parts, i, 0);
		}
		for(int i=0;i<floatingParts.Count;i++) {
			ConnectPart(structure, floatingParts, i, parts.Count);
		}
		for(int i=0;i<floatingParts.Count;i++) {
			floatingParts[i].Ground();
		}
		if(botControl.isBlueprint) {
			botControl.ModelID = structure.Guid;
		}
		else {
			botControl.ModelID = structure.Guid;
		}
		if(parts.Count>0) {
			botControl.FillRoot();
		} else {
			botControl.EmptyRoot();
		}
		if(!modelOnly) {
			if(structureData.ContainsKey(structure.Guid)) {
				structureData[structure.Guid] = structure;
			} else {
				InitializeHistory(structure);
			}
		}
		// StructureName is set by GetBlueprintStructure, so blueprints loaded that way carry their
		// asset name.
		if(!string.IsNullOrEmpty(structure.StructureName)) {
			botControl.BlueprintName = structure.StructureName;
		}
		return botControl;
	}
	
	/// <summary>
	/// Applies one part record to its PartControl: local pose, paint, displacer data, then the same
	/// steps recursively for compound sub-parts.
	/// </summary>
	private static void LoadPartControl(PartControl partControl, Part part, bool modelOnly) {
		GameObject obj = partControl.gameObject;
		
		//Add position and rotation data to the part
		Position loc = part.Position;
		Rotation rot = part.Rotation;
		obj.transform.localPosition = new Vector3(loc.X, loc.Y, loc.Z);
		// Stored components are used as-is, with no normalisation.
		obj.transform.localRotation = new Quaternion(rot.X, rot.Y, rot.Z, rot.W);
	
		string paintName = part.PaintMaterial;
		Material mat = null;
		// Paint names other than "Blueprint" need at least three underscore-separated segments,
		// and the first two name the folders; for example "A_B_C" loads Materials/A/B/A_B_C. The
		// empty name written by GetPartData when there is no material splits into one segment, so
		// it only logs an error.
		if(paintName == "Blueprint") {
			mat = Resources.Load("Materials/Blueprint") as Material;
		} else {
			var bits = paintName.Split("_"[0]);
			if(bits.Length>=3) {
				mat = Resources.Load("Materials/"+bits[0]+"/"+bits[1]+"/"+paintName) as Material;
			} else {
				Debug.LogError("Bad material name: "+paintName+" on "+obj.name);
			}
		}
		// OrigMaterial is always recorded, but renderers are recoloured only for model-only loads.
		if(mat != null) {
			partControl.OrigMaterial = mat;
			if(modelOnly) {
				Util.SetObjectAndChildrenMaterial(obj, mat);
			}
		}
		partControl.displacerData = part.LegacyDisplacerData;
		if(partControl is CompoundPart) {
			var compoundPart = partControl as CompoundPart;
			// Sub-parts are paired by index up to the shorter of the two lists, and extra entries
			// on either side are ignored.
			compoundPart.TempDisableDefaultChild();
			for(int kidx=0;kidx<compoundPart.SubParts.Length && kidx < part.SubParts.Count; kidx++) {
				var subPart = compoundPart.SubParts[kidx];
				var subPartData = part.SubParts[kidx];
				LoadPartControl(subPart, subPartData, modelOnly);
				subPart.SuperPart = compoundPart;
			}
		}
	}

	
	/// <summary>
	/// Links one part to higher-index partners in the same list, first through its joints and then
	/// through its sockets. Each list entry is a partner index or -1 for "unconnected". An
	/// out-of-range or self index, or a partner that does not list this part back, logs a message
	/// and stops processing the rest of that list.
	/// </summary>
	private static void ConnectPart(Structure structure, List<PartControl> partList, int partIndex, int indexOffset) {
		List<int> ConnectedPartIndicies;
		int jointIndex = 0;
		int socketIndex = 0;
		int connectedPartIndex = 0;
		int otherPartIndex = 0;
		
		//Joint and socket variables pertaining to what is being placed (i.e. this)
		List<int> ConnectPart = structure.Parts[partIndex + indexOffset].JointConnectedParts;
		Vector3 Jdir = Vector3.zero;
		Vector3 Jup = Vector3.zero;
		Vector3 Sdir = Vector3.zero;
		Vector3 Sup = Vector3.zero;
		
		//Part with the joints is placed on the part with the sockets
		for(jointIndex = 0; jointIndex < ConnectPart.Count; jointIndex++)
		{
			if(jointIndex >= partList[partIndex].JointConnections.Length) {
				Debug.Log("More connected parts listed than joints");
				break;
			}
			
			connectedPartIndex = Convert.ToInt32(ConnectPart[jointIndex]);
			if(connectedPartIndex < -1 || connectedPartIndex > partList.Count || connectedPartIndex == partIndex) {
				Debug.Log("Invalid connected part index");
				break;	
			}
			
			// The partner's socket list must name this part, and its position in that list is the
			// socket index. For example, part 0 with joints [2, -1] and part 2 with sockets [-1,
			// 0] links joint 0 of part 0 to socket 1 of part 2.
			if(connectedPartIndex != -1 && connectedPartIndex > partIndex) //Do our placement
			{
				ConnectedPartIndicies = structure.Parts[connectedPartIndex + indexOffset].SocketConnectedParts;
				socketIndex = -1;
				for(otherPartIndex = 0; otherPartIndex < ConnectedPartIndicies.Count; otherPartIndex++)
				{
					if(Convert.ToInt32(ConnectedPartIndicies[otherPartIndex]) == partIndex)
					{
						socketIndex = otherPartIndex;
						break;
					}
				}
				if(socketIndex == -1) {
					Debug.Log("Socket index not found");
					break;
				}
				partList[connectedPartIndex].SetParent(partList[partIndex], jointIndex);
				// The pose produced by OrientPart is saved here and restored after AttachJoint.
				// Align therefore only moves the partner temporarily so the joint can be attached.
				partList[connectedPartIndex].OrientPart(partList[partIndex], jointIndex, -1);
				
				Quaternion saveRot = partList[connectedPartIndex].transform.localRotation;
				Vector3 savePos = partList[connectedPartIndex].transform.localPosition;
					
				Sup = partList[partIndex].transform.TransformDirection(partList[partIndex].JointDirectionsUp[jointIndex]);
				Sdir = partList[partIndex].transform.TransformDirection(partList[partIndex].JointDirections[jointIndex]);
				Jup = partList[connectedPartIndex].transform.TransformDirection(partList[connectedPartIndex].SocketDirectionsUp[socketIndex]);
				// The socket direction is negated so that it faces against the joint direction it
				// meets.
				Jdir = -1.0f*partList[connectedPartIndex].transform.TransformDirection(partList[connectedPartIndex].SocketDirections[socketIndex]);
				

				
				partList[connectedPartIndex].Align(Sdir, Sup, Jdir, Jup, partList[connectedPartIndex].Sockets[socketIndex].position);
				partList[partIndex].AttachJoint(partList[connectedPartIndex], jointIndex, socketIndex);
				partList[connectedPartIndex].transform.localRotation = saveRot;
				partList[connectedPartIndex].transform.localPosition = savePos;
				partList[connectedPartIndex].IKParent = partList[partIndex];
			}		
		}
		
		//Other part with the sockets is placed on the part with the joints (hopefully not both)
		ConnectPart = structure.Parts[partIndex + indexOffset].SocketConnectedParts;
		for(socketIndex = 0; socketIndex < ConnectPart.Count; socketIndex++) {
			if(socketIndex >= partList[partIndex].Sockets.Length) {
				Debug.Log("More connected parts listed than Sockets");
				break;
			}
			connectedPartIndex = Convert.ToInt32(ConnectPart[socketIndex]);
			if(connectedPartIndex < -1 || connectedPartIndex > partList.Count || connectedPartIndex == partIndex) {
				Debug.Log("Invalid connected part index");
				break;	
			}
			
			if(connectedPartIndex != -1 && connectedPartIndex > partIndex) //Do our placement
			{
				ConnectedPartIndicies = structure.Parts[connectedPartIndex + indexOffset].JointConnectedParts;
				jointIndex = -1;
				for(otherPartIndex = 0; otherPartIndex < ConnectedPartIndicies.Count; otherPartIndex++)
				{
					if(Convert.ToInt32(ConnectedPartIndicies[otherPartIndex]) == partIndex) {
						jointIndex = otherPartIndex;
						break;
					}
				}
				if(jointIndex == -1) {
					Debug.Log("Joint index not found");
					break;
				}
				partList[connectedPartIndex].SetParent(partList[partIndex]);
				partList[connectedPartIndex].OrientPart(partList[partIndex], -1, socketIndex);
				Quaternion saveRot = partList[connectedPartIndex].transform.localRotation;
				Vector3 savePos = partList[connectedPartIndex].transform.localPosition;
				
				Sup = partList[partIndex].transform.TransformDirection(partList[partIndex].SocketDirectionsUp[socketIndex]);
				// This time the socket side is on this part, so its direction is the one negated.
				Sdir = -1.0f*partList[partIndex].transform.TransformDirection(partList[partIndex].SocketDirections[socketIndex]);
				Jup = partList[connectedPartIndex].transform.TransformDirection(partList[connectedPartIndex].JointDirectionsUp[jointIndex]);
				Jdir = partList[connectedPartIndex].transform.TransformDirection(partList[connectedPartIndex].JointDirections[jointIndex]);
				
				partList[connectedPartIndex].Align(Sdir, Sup, Jdir, Jup, partList[partIndex].Sockets[socketIndex].position);
				partList[connectedPartIndex].AttachJoint(partList[partIndex], jointIndex, socketIndex);
				partList[connectedPartIndex].transform.localRotation = saveRot;
				partList[connectedPartIndex].transform.localPosition = savePos;
				// In both loops the lower-index part becomes the IK parent.
				partList[connectedPartIndex].IKParent = partList[partIndex];
			}		
		}
	}
	
	//Saves a given botControl using the current save format
	public static void SaveStructure(BotControl botControl)
	{		
		// Takes a fresh snapshot of the live bot before saving it.
		Structure structure = botControl.GetStructureData();
		SaveStructure(structure);
	}
	/// <summary>
	/// Writes Models/&lt;guid&gt;.bin and then records the structure in history. If it equals the
	/// entry at the cursor, only the redo tail is trimmed. Otherwise the cursor advances,
	/// everything from it onward is dropped and the structure is appended. For example, [A,B,C]
	/// with the cursor at 1 becomes [A,B,D] with the cursor at 2 when D is saved. A new guid gets
	/// [S] at cursor 0 and adds nothing more.
	/// </summary>
	public static void SaveStructure(Structure structure)
	{
		ProtoLoader.saveObjectToPath<Structure>(string.Format("Models/{0}.bin", structure.Guid), structure);
		if(structureData.ContainsKey(structure.Guid)) {
			structureData[structure.Guid] = structure;
		} else {
			InitializeHistory(structure);
		}

		var history = structureDataHistory[structure.Guid][historyPosition[structure.Guid]];
		if(history == structure) {
			while(structureDataHistory[structure.Guid].Count > historyPosition[structure.Guid]+1) {
				structureDataHistory[structure.Guid].RemoveAt(structureDataHistory[structure.Guid].Count-1);
			}
		} else {
			historyPosition[structure.Guid]++;
			while(structureDataHistory[structure.Guid].Count > historyPosition[structure.Guid]) {
				structureDataHistory[structure.Guid].RemoveAt(structureDataHistory[structure.Guid].Count-1);
			}
			structureDataHistory[structure.Guid].Add(structure);
		}
	}


	/// <summary>
	/// Clears every cache and history; names is not touched.
	/// </summary>
	public static void Initialize() {
		structureData.Clear();
		sceneData.Clear();
		structureDataHistory.Clear();
		sceneDataHistory.Clear();
		historyPosition.Clear();
		sceneHistoryPosition.Clear();
	}

	/// <summary>
	/// True once any guid has scene history.
	/// </summary>
	public static bool IsSceneHistoryInitialized() {
		return sceneData.Count!=0;
	}
	
	/// <summary>
	/// Starts a one-entry structure history and also resets the scene cursor, but it leaves the
	/// scene list alone.
	/// </summary>
	public static void InitializeHistory(Structure stru) {
		structureData[stru.Guid] = stru;
		structureDataHistory[stru.Guid] = new List<Structure>() {stru};
		historyPosition[stru.Guid] = 0;
		sceneHistoryPosition[stru.Guid] = 0;
	}

	/// <summary>
	/// A null scene is replaced with a blank one at a default root pose.
	/// </summary>
	public static void InitilizeSceneHistory(Scene scene, string guid) {
		if(scene == null) {
			scene = new Scene();
			scene.Guid = guid;
			scene.rootPosition = new Position();
			scene.rootRotation = new Rotation();
		}
		sceneData[guid] = scene;
		sceneDataHistory[guid] = new List<Scene>() {scene};
		sceneHistoryPosition[guid] = 0;
	}


	/// <summary>
	/// Same history rules as SaveStructure, but no file is written.
	/// </summary>
	public static void UpdateSceneHistory(Scene scene) {
		if(sceneData.ContainsKey(scene.Guid)) {
			sceneData[scene.Guid] = scene;
		} else {
			InitilizeSceneHistory(scene, scene.Guid);
		}
		var history = sceneDataHistory[scene.Guid][sceneHistoryPosition[scene.Guid]];
		if(history == scene) {
			while(sceneDataHistory[scene.Guid].Count > sceneHistoryPosition[scene.Guid]+1) {
				sceneDataHistory[scene.Guid].RemoveAt(sceneDataHistory[scene.Guid].Count-1);
			}
		} else {
			sceneHistoryPosition[scene.Guid]++;
			while(sceneDataHistory[scene.Guid].Count > sceneHistoryPosition[scene.Guid]) {
				sceneDataHistory[scene.Guid].RemoveAt(sceneDataHistory[scene.Guid].Count-1);
			}
			sceneDataHistory[scene.Guid].Add(scene);
		}
	}
	
	/// <summary>
	/// The blueprint is written under a new guid and read back from disk. The type change and
	/// blueprintID are then set only in memory and in history, not rewritten to the file here.
	/// </summary>
	public static Structure NewBlueprintConstruction(int blueprintID) {
		Structure structure = GetBlueprintStructure(blueprintID);
		if (structure == null)
			return null;
		string creationGUID = CopyCreation(structure);
		
		Structure newStructure = FileControl.GetStructureFromGuid(creationGUID);
		newStructure.Type = Structure.StructureType.ConstructedBlueprint;
		newStructure.blueprintID = structure.blueprintID;

		InitializeHistory(newStructure);
		InitilizeSceneHistory(null, creationGUID);
		
		return newStructure;
	}
	
	/// <summary>
	/// Saves an empty structure, registers its guid in the selector state and persists that state
	/// before starting both histories.
	/// </summary>
	public static string NewCreation(Structure.StructureCategory category) {
		string creationGUID = FileControl.GetShortGuid();
		
		Structure structure = new Structure();
		structure.Guid = creationGUID;
		structure.Category = category;
		ProtoLoader.saveObjectToPath<Structure>("Models/" + creationGUID + ".bin", structure);
		FileControl.SelectorState.ModelGuids.Add(creationGUID);
		FileControl.WriteState();

		InitializeHistory(structure);
		InitilizeSceneHistory(null, creationGUID);
		return creationGUID;
	}
	
	public static string CopyCreation(Structure structure) {
		string creationGUID = FileControl.GetShortGuid();
		string newpath = "Models/"+creationGUID+".bin";
		// The passed object's Guid is overwritten, so the caller's instance now carries the new
		// guid.
		structure.Guid = creationGUID;
		ProtoLoader.saveObjectToPath<Structure>(newpath, structure);

		FileControl.SelectorState.ModelGuids.Add(creationGUID);
		FileControl.WriteState();
		return creationGUID;
	}
	
	public static string CopyCreation(string modelID) {
		string creationGUID = FileControl.GetShortGuid();
		var path = "Models/"+modelID+".bin";
		var newpath = "Models/"+creationGUID+".bin";
		// The file is copied first and then rewritten so its stored Guid matches the new name.
		File.Copy(path, newpath);
		Structure structure = ProtoLoader.loadObjectFromPath<Structure>(newpath);
		structure.Guid = creationGUID;
		ProtoLoader.saveObjectToPath<Structure>(newpath, structure);

		FileControl.SelectorState.ModelGuids.Add(creationGUID);
		FileControl.WriteState();
		return creationGUID;
	}

	public static Part GetPartData(PartControl part, bool makeBlueprint = false) {
		// Drops the last seven characters, which is the "(Clone)" suffix Unity adds to
		// instantiated objects; "Wheel(Clone)" becomes "Wheel". A name shorter than seven
		// characters throws.
		Part data = new Part() {
			PartName = part.GetGameObject().name.Substring(0, part.GetGameObject().name.Length - 7), 
			IsBlueprint = part.Blueprint || makeBlueprint,
			Order = part.order, 
			PaintMaterial = string.Empty
		};

		Vector3 p = part.GetTransform().localPosition; // structure is always relative to RootPart's transform
        data.Position = p.GetAsPosition();

		Quaternion r = part.GetTransform().localRotation; // structure is always relative to RootPart's transform
        data.Rotation = r.GetAsRotation();

		data.JointConnectedParts.AddRange(part.FindJointConnectedPartIndicies());
		data.SocketConnectedParts.AddRange(part.FindSocketConnectedPartIndicies());	

		// Paint material
		if (part.OrigMaterial != null) {
			string paintName = part.OrigMaterial.name;
			// Keeps only the first space-separated token, so "A_B_C (Instance)" becomes "A_B_C",
			// the form LoadPartControl expects.
			string[] bits = paintName.Split(" "[0]);
			paintName = bits[0].Trim();
			data.PaintMaterial = paintName;
		}

		Displacer displacer = part.Displacer;
		// Displacer data is saved only while the displacer is enabled.
		if(displacer != null && displacer.enabled) {
			data.LegacyDisplacerData = Json.Serialize(part.Displacer.GetJSON());
		}

		if(part is CompoundPart) {
			var compoundPart = part as CompoundPart;
			foreach(var subPart in compoundPart.SubParts) {
				// makeBlueprint carries down into every sub-part.
				data.SubParts.Add(GetPartData(subPart, makeBlueprint));
			}
		}

		return data;
	}

	/// <summary>
	/// Removes the model file, any scene file and the selector entry. The history lists are
	/// dropped, but structureData and both cursors keep their entries.
	/// </summary>
	public static void DeleteStructure(string modelID) {
		File.Delete("Models/"+modelID+".bin");
		var scenePath = "Scenes/scene_"+modelID+".bin";
		if(File.Exists(scenePath)) {
			File.Delete(scenePath);
		}
		FileControl.SelectorState.ModelGuids.Remove(modelID);
		FileControl.WriteState();
		structureDataHistory.Remove(modelID);
		sceneDataHistory.Remove(modelID);
	}
	
	/// <summary>
	/// The guid must already have history, or the lookup throws.
	/// </summary>
	public static bool CanUndo(string modelID) {
		return historyPosition[modelID] > 0;
	}
	public static bool CanUndoScene(string modelID) {
		return sceneHistoryPosition[modelID] > 0;
	}

	/// <summary>
	/// Moves the cursor back, makes that snapshot current and rewrites the model file; no scene
	/// objects are rebuilt here.
	/// </summary>
	public static bool Undo(string modelID) {
		if(!CanUndo(modelID)) {
			return false;
		}
		historyPosition[modelID]--;
		structureData[modelID] = structureDataHistory[modelID][historyPosition[modelID]]; 
		ProtoLoader.saveObjectToPath<Structure>("Models/"+modelID+".bin", structureData[modelID]);
		return true;
	}
	/// <summary>
	/// Scene counterpart of Undo, writing Scenes/scene_&lt;guid&gt;.bin.
	/// </summary>
	public static bool UndoScene(string modelID) {
		if(!CanUndoScene(modelID)) {
			return false;
		}
		sceneHistoryPosition[modelID]--;
		sceneData[modelID] = sceneDataHistory[modelID][sceneHistoryPosition[modelID]]; 
		ProtoLoader.saveObjectToPath<Scene>("Scenes/scene_"+modelID+".bin", sceneData[modelID]);
		return true;
	}

	public static bool CanRedo(string modelID) {
		// Redo is possible while entries remain after the cursor.
		return historyPosition[modelID] < structureDataHistory[modelID].Count - 1;
	}
	public static bool CanRedoScene(string modelID) {
		// Unlike CanRedo, an unknown guid returns false instead of throwing.
		if(sceneHistoryPosition.ContainsKey(modelID) == false ||
			sceneDataHistory.ContainsKey(modelID)==false) {
			return false;
		}
		return sceneHistoryPosition[modelID] < sceneDataHistory[modelID].Count -1;
	}

	/// <summary>
	/// Moves the cursor forward and rewrites the model file with that snapshot.
	/// </summary>
	public static bool Redo(string modelID) {
		if(!CanRedo(modelID)) {
			return false;
		}
		historyPosition[modelID]++;
		structureData[modelID] = structureDataHistory[modelID][historyPosition[modelID]];
		ProtoLoader.saveObjectToPath<Structure>("Models/"+modelID+".bin", structureData[modelID]);
		return true;
	}

	/// <summary>
	/// Scene counterpart of Redo.
	/// </summary>
	public static bool RedoScene(string modelID) {
		if(!CanRedoScene(modelID)) {
			return false;
		}
		sceneHistoryPosition[modelID]++;
		sceneData[modelID] = sceneDataHistory[modelID][sceneHistoryPosition[modelID]];
		ProtoLoader.saveObjectToPath<Scene>("Scenes/scene_"+modelID+".bin", sceneData[modelID]);
		return true;
	}

	/// <summary>
	/// Collapses history to the current snapshot alone, so neither undo nor redo is possible
	/// afterwards.
	/// </summary>
	public static void ClearHistory(string modelID) {
		structureDataHistory[modelID] = new List<Structure>{structureData[modelID]};
		historyPosition[modelID] = 0;
	}
}
