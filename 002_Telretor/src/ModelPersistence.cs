/*
 * Keeps the single active structure (activeBot with its BotControl) and its scene, routing load,
 * save, copy, delete and undo/redo through StructureLoader and scene files saved as
 * Scenes/scene_<ModelID>.bin. Mode-change events decide when the active structure is cleaned up,
 * saved or has its history cleared. Loading a structure replaces the active objects, moves
 * floating parts with the bot and re-aligns floatingHolder and gridCube, then sends
 * ActiveStructureChangedEvent. Saving rotates parts into an unrotated frame for StructureLoader
 * and back again, and is held off for a frame after a load through readyToSave. Scene undo and
 * redo re-read the scene file, while structure undo and redo rebuild the structure through
 * ReloadActiveStructure.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnifiedIO;
using TelretorData;
using Telretor.Extensions;

public class ModelPersistence : MonoBehaviour {

	/// <summary>
	/// The control and its GameObject are replaced together on every load and cleared when the
	/// editor is left for the menu.
	/// </summary>
	public BotControl activeBotControl;
	public GameObject activeBot;
    /// <summary>
    /// Pivot object reset to the grid cube and used to rotate floating parts as a group.
    /// </summary>
    public GameObject floatingHolder;
    public List<BotControl> loadedBots;
    /// <summary>
    /// Cleared by SetActiveStructure and set again on every Update, so SaveActiveStructure does
    /// nothing until a frame has passed after a load.
    /// </summary>
    public bool readyToSave;
    
    private StateControl appState;
    /// <summary>
    /// Cached once in Start; the scene methods look the grid cube up by tag again themselves.
    /// </summary>
    private GameObject gridCube;

	public void Awake() {
        // The Scenes folder must exist before SaveActiveScene writes a file into it.
        if (!UnifiedIO.Directory.Exists("Scenes"))
		{
            UnifiedIO.Directory.Create("Scenes");
		}

        appState = GetComponent<StateControl>();
        EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationStateChange);
		StructureLoader.Initialize();
	}

    public void Start()
    {
        gridCube = GameObject.FindWithTag(Tags.GRID_CUBE);
    }
    
    public void Update()
    {
        readyToSave = true;
    }

    public void OnApplicationStateChange(ApplicationStateChangeEvent eventInfo) 
    {
        // Leaving blueprint view shows floating parts; leaving an editor mode for the menu runs
        // the cleanup; leaving construction for any other mode drops its undo history.
        switch (eventInfo.fromMode)
        {
            // Exiting from 3D view
            case Modes.BLUEPRINT:
                activeBotControl.ShowFloating();
                break;
            // Exiting from the editor
            case Modes.DESIGN:
            case Modes.CONSTRUCTION:
            case Modes.EDIT_SCENE:
                // Construction to menu takes this branch, so cleanup runs there instead of a
                // history clear.
                if (eventInfo.toMode == Modes.MENU && activeBotControl != null)
                {
                    OnExitEditorCleanUpSaveState();
                }
                else if (eventInfo.fromMode == Modes.CONSTRUCTION)
                {
                    StructureLoader.ClearHistory(activeBotControl.ModelID);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Empty structures are deleted, structures with floating parts are saved after those parts are
    /// destroyed, and other structures are not saved here; the GameObject is destroyed in every
    /// case.
    /// </summary>
    private void OnExitEditorCleanUpSaveState()
    {
        // Put the active bot out of the way to be loaded later if the user decides to
        // re-enter the structure.
        activeBot.SetActive(false);
        
        if (activeBotControl.isEmpty) 
        {
            DeleteStructure(activeBotControl.ModelID);
        }
        else if (activeBotControl.HasFloatingParts())
        {
            activeBotControl.DestroyFloating();
            // This save still skips when parts are grabbed or readyToSave is false, and it keeps
            // the undo history.
            SaveActiveStructure(false);       
        }

        // Cleanup
        Destroy(activeBot); // Free memory reserved for the bot
        activeBotControl = null;
    }

    public void OnApplicationQuit()
    {
        if (activeBotControl != null) 
        {                        
            // A structure is deleted on quit if it is under construction with no blueprint
            // started, or if it has no placed, floating or grabbed parts.
            if (activeBotControl.InConstruction && !activeBotControl.BlueprintWasStarted())
            {
                DeleteStructure(activeBotControl.ModelID);
            }
            else if (activeBotControl.Parts.Count == 0 &&
                     activeBotControl.FloatingParts.Count == 0 &&
                     activeBotControl.GrabbedParts.Count == 0) 
            {
                DeleteStructure(activeBotControl.ModelID);
            }
        }
    }
    
    public bool CanUndo()
    {
        // No undo without an active structure or while it is fast-forwarding.
        if (activeBotControl == null || activeBotControl.fastForwarding)
        {
            return false;
        }

		// To make the editor undo function also update the scene we ask 
        // for the scene that corresponds to the editor's model id
        // then we both undo the scene and load it.
        if (appState.mode == Modes.EDIT_SCENE)
        {
	    	// The scene editor keeps its own history under the same model ID, separate from the
	    	// structure history.
	    	return StructureLoader.CanUndoScene(activeBotControl.ModelID);
        }
        else
        {
            return StructureLoader.CanUndo(activeBotControl.ModelID);
        }
    }

    public bool Undo()
    {
	    if (!CanUndo())
	    {
		    return false;
	    }

        // Scene undo re-reads the scene file into the current structure; structure undo replaces
        // the whole active structure.
        if (appState.mode == Modes.EDIT_SCENE)
        {
            // Udo the Scene at the current modelID 
            StructureLoader.UndoScene(activeBotControl.ModelID);
            
            // Load the new version of the Scene
            LoadActiveScene();
        }
        else
        {    
            // Called on the current control before the history step and the reload replace it.
            activeBotControl.CacheAllDisplacers();
            StructureLoader.Undo(activeBotControl.ModelID);
            ReloadActiveStructure();
        }
        
        return true;
    }

    public bool CanRedo()
    {
        if (activeBotControl == null || activeBotControl.fastForwarding)
        {
            return false;
        }
        
        // Allow to redo from state "empty" in construction.
        if (appState.mode == Modes.CONSTRUCTION && activeBotControl.InConstruction) 
        {
            // In construction mode a structure under construction can always redo, even when the
            // history shows nothing to redo.
            return true;
        }

        if (appState.mode == Modes.EDIT_SCENE)
        {
			return StructureLoader.CanRedoScene(activeBotControl.ModelID);
        }
        else
        {
            return StructureLoader.CanRedo(activeBotControl.ModelID);
        }
    }

    public bool Redo()
    {
        if (!CanRedo())
	    {
		    return false;
	    }

	    // Mirrors Undo: the scene branch reloads the scene file, the other branch rebuilds the
	    // structure.
	    if (appState.mode == Modes.EDIT_SCENE)
        {
            // Redo the Scene at the current modelID 
            StructureLoader.RedoScene(activeBotControl.ModelID);
            
            // Load the new version of the Scene
            LoadActiveScene();
        }
        else
        {        
            activeBotControl.CacheAllDisplacers();
            StructureLoader.Redo(activeBotControl.ModelID);
            ReloadActiveStructure();
        }
        
        return true;
    }

    public void ReloadActiveStructure()
    {
        // Loads the model again and carries the old control's position, rotation, floating parts
        // and orbit normal over before replacing it.
        BotControl loadedBot = StructureLoader.LoadCreation(activeBotControl.ModelID);

        // move the arrow
        Vector3 displacement = loadedBot.GetTransform().position;
        // For example a loaded bot at (0,0,0) moved to (2,0,1) gives a displacement of (2,0,1),
        // which is then added to every floating part.
        loadedBot.GetTransform().position = activeBotControl.GetTransform().position;

        // move floating to the new structure
        loadedBot.SetFloatingHolder(floatingHolder);
        // get the displacement vector between new position (always 0) and the one we need
        displacement = loadedBot.GetTransform().position - displacement;
        // to avoid .parent = null and so on we will add all this displacenemnt to the parts that are floating
        loadedBot.TranslateFloating(displacement);

        // reset rotations without changing parts
        floatingHolder.transform.position = gridCube.transform.position;
        // The holder is made unrotated at the grid cube's position, the floating parts are rotated
        // by the grid cube's rotation around it, and then the holder takes that rotation too.
        floatingHolder.transform.rotation = Quaternion.identity;
        // rotate parts
        loadedBot.RotateFloatingAround(floatingHolder.transform.position, gridCube.transform.rotation);
        // now rotate holder back to correct gizmo
        floatingHolder.transform.rotation = gridCube.transform.rotation;

        loadedBot.GetTransform().rotation = activeBotControl.GetTransform().rotation;
        
        // Both non-empty copies the old root normal; a loaded structure replacing an empty one
        // uses the grid cube's up; a loaded empty structure keeps its own.
        if (!loadedBot.IsEmpty && !activeBotControl.IsEmpty)
        {
            loadedBot.RootPart.OrbitNormal = activeBotControl.RootPart.OrbitNormal;
        }
        else if (!loadedBot.IsEmpty && activeBotControl.IsEmpty)
        {
            loadedBot.RootPart.OrbitNormal = gridCube.transform.up;
        }
		
		// The old bot is destroyed only after every value has been read from it.
		Destroy(activeBot); // Free the memory first.
		activeBot = loadedBot.GetGameObject();
		activeBotControl = loadedBot;
		
		bool newConstruction = activeBotControl.InConstruction;
       	// A structure still under construction has its construction restarted on the new control.
       	if (newConstruction)
        {
			activeBotControl.StartConstruction();
		}
        
		// Run after the old bot is destroyed so its assets can be freed.
		Resources.UnloadUnusedAssets();
		
		activeBot = activeBotControl.GetGameObject();
		
        // Listeners receive the new control after it has become the active one.
        EventMessenger.SendEvent<ActiveStructureChangedEvent>(new ActiveStructureChangedEvent { newBotControl = activeBotControl });
    }

    // This fuction is called when choosing a structure from the LocalStorage menu
    public void SetActiveStructure(string modelID, bool startConstruction = false)
    {
        // Any previous bot is destroyed before the new one is loaded.
        if (activeBot != null)
        {
            Destroy(activeBot); // Free the memory first.
        }

        activeBotControl = StructureLoader.LoadCreation(modelID);

        // Blueprints always open in construction.
        if (activeBotControl.isBlueprint)
        {
            startConstruction = true;
        }

        activeBot = activeBotControl.GetGameObject();
        activeBotControl.SetFloatingHolder(floatingHolder);

        // reset the center of the bot
        Vector3 displacement;
        // With the bot loaded at P, it moves to the origin and the floating parts move by origin
        // minus P.
        displacement = activeBot.transform.position;
        activeBot.transform.position = CameraConstants.origin;

        displacement = activeBot.transform.position - displacement;
        activeBotControl.TranslateFloating(displacement);

        FileControl.SelectorState.LastUsedModelGuid = modelID;

        // Grid cube and floating holder are reset to the origin unrotated, so a newly chosen
        // structure starts aligned with the world.
        gridCube.transform.rotation = Quaternion.identity;
        gridCube.transform.position = CameraConstants.origin;

        floatingHolder.transform.rotation = Quaternion.identity;
        floatingHolder.transform.position = CameraConstants.origin;

        if (!activeBotControl.IsEmpty) 
        {
            var normRot = Quaternion.FromToRotation(activeBotControl.RootPart.GetTransform().up, Vector3.up);
            float angle;
            Vector3 axis;
            normRot.ToAngleAxis(out angle, out axis);
			
		   // The root's orbit normal is reset to world up.
		   activeBotControl.RootPart.OrbitNormal = Vector3.up;
        }
        
        // Construction starts when asked, for blueprints, or when the structure is already under
        // construction; InConstruction is forced true.
        if (startConstruction || activeBotControl.InConstruction)
        {
            activeBotControl.InConstruction = true;
            activeBotControl.StartConstruction();
        }
        
	    //reset saving issue when loading a bot
		readyToSave = false;
		
        // Run after the old bot is destroyed and the new one is set up.
        Resources.UnloadUnusedAssets();
        
        ActiveStructureChangedEvent e = new ActiveStructureChangedEvent { newBotControl = activeBotControl };
        EventMessenger.SendEvent<ActiveStructureChangedEvent>(e);
    }
    
    public void LoadScene(string modelID) 
    {
        // A null result means no scene file exists for the active model, and the current props are
        // left untouched.
        TelretorData.Scene _scene = LoadActiveScene();
        
        if (_scene == null)
        {
            // No saved scene yet, so fall back to the default foreground.
            EnvironmentTransition _et = gridCube.GetComponent<EnvironmentTransition>();
            // The true flag is passed only for this default switch, which LoadActiveScene does not
            // pass.
            _et.SwitchEnvironments("foregrounds", _et.defaultForeground, true);
        }

        // Scene history is set up only once, and it may start from a null scene.
        if (!StructureLoader.IsSceneHistoryInitialized())
        {
            StructureLoader.InitilizeSceneHistory(_scene, modelID);
        }
    }

    public string NewCreation(TelretorData.Structure.StructureCategory category) 
    {        
	    return StructureLoader.NewCreation(category);
    }
    
    public string CopyCreation(GameObject go) 
    {
        var control = go.GetComponent<BotControl>();
        // Objects without a BotControl yield null and copy nothing.
        if (control == null)
        {
            return null;
        }

        // Copies from the structure data the control builds now, not from a model ID.
        Structure structure = control.GetStructureData();
        return StructureLoader.CopyCreation(structure);
    }

    public string CopyCreation(string modelID) 
    {
        return StructureLoader.CopyCreation(modelID);
    }

    public void DeleteStructure(string modelID) 
    {
        StructureLoader.DeleteStructure(modelID);
    }
    
    public void SaveActiveScene()
    {
        TelretorData.Scene scene = new TelretorData.Scene();
        // The scene is keyed by the structure's model ID, matching the file name used below and in
        // LoadActiveScene.
        scene.Guid = activeBotControl.ModelID;
        
        BotControl BC = activeBotControl;
        Vector3[] propPositions = new Vector3[BC.props.Count];
        Quaternion[] propRotations = new Quaternion[BC.props.Count];
        string[] propNames = new string[BC.props.Count];
        int[] propIDs = new int[BC.props.Count];
        
        for (int i = 0; i < BC.props.Count; i++)
        {
            // Props are stored by their parent's local pose, the same object LoadActiveScene
            // destroys and rebuilds.
            propPositions[i] = BC.props[i].transform.parent.localPosition;
            propRotations[i] = BC.props[i].transform.parent.localRotation;
            propNames[i] = BC.props[i].m_resourcePath;
            propIDs[i] = BC.props[i].GetID();
        }
        
        GameObject gridCube = GameObject.FindGameObjectWithTag(Tags.GRID_CUBE);
        GameObject gridCubeRoot = gridCube.transform.Find("RootReference").gameObject;

        for (int i = 0; i < propNames.Length; i++)
        {
            TelretorData.Prop p = new TelretorData.Prop();
            p.Rotation = propRotations[i].GetAsRotation();
            p.Position = propPositions[i].GetAsPosition();
            p.Id = propIDs[i];
            p.ResourceLocation = propNames[i];
            scene.Props.Add(p);
        }
        
        // some activeBackgroundPositions are causing nullpointers when user exits out from scene editor
        if (BC.ActiveBackgroundPositions.Length == 0)
        {
            // Empty arrays are replaced with 32 default entries; a default Quaternion is all
            // zeros, not identity.
            BC.activeBackgroundPositions = new Vector3[32];
        } 
        // some activeBackgroundRotations are causing nullpointers when user exits out from scene editor
        if (BC.ActiveBackgroundRotations.Length == 0)
        {
            BC.activeBackgroundRotations = new Quaternion[32];
        }

        // transition positions
        for (int i = 0; i < BC.ActiveBackgroundPositions.Length; i++)
        {
            TelretorData.Position p = new TelretorData.Position();
            p.X = BC.ActiveBackgroundPositions[i].x;
            p.Y = BC.ActiveBackgroundPositions[i].y;
            p.Z = BC.ActiveBackgroundPositions[i].z;
            scene.EnvironmentPositions.Add(p);
        }

        // transition rotations
        for (int i = 0; i < BC.ActiveBackgroundRotations.Length; i++)
        {
            TelretorData.Rotation r = new TelretorData.Rotation();
            r.X = BC.ActiveBackgroundRotations[i].x;
            r.Y = BC.ActiveBackgroundRotations[i].y;
            r.Z = BC.ActiveBackgroundRotations[i].z;
            r.W = BC.ActiveBackgroundRotations[i].w;
            scene.EnvironmentRotations.Add(r);
        }

        // Only the sky, background and foreground indices are stored; LoadActiveScene switches the
        // environments from them.
        scene.SkyIndex = BC.ActiveSky;
        scene.BackgroundIndex = BC.ActiveBackground;
        scene.ForegroundIndex = BC.ActiveForeground;

        // The grid cube's RootReference local pose is stored so LoadActiveScene can put it back.
        scene.rootPosition = gridCubeRoot.transform.localPosition.GetAsPosition();
        scene.rootRotation = gridCubeRoot.transform.localRotation.GetAsRotation();
        
        // Writing the file and then updating the history makes this save the newest scene undo
        // step.
        ProtoLoader.saveObjectToPath<TelretorData.Scene>("Scenes/scene_" + activeBotControl.ModelID + ".bin", scene);
        StructureLoader.UpdateSceneHistory(scene);
    }

    public TelretorData.Scene LoadActiveScene()
    {
        // Returns null before anything changes when no scene file exists; otherwise the props,
        // environment arrays, indices and root pose are all replaced.
        TelretorData.Scene scene = ProtoLoader.loadObjectFromPath<TelretorData.Scene>("Scenes/scene_" + activeBotControl.ModelID + ".bin");
        if (scene == null)
        {
            return null;
        }
        
        BotControl BC = activeBotControl;
        GameObject gridCube = GameObject.FindGameObjectWithTag(Tags.GRID_CUBE);
        
        // destroy old props
        PropControl[] oldScenery = gridCube.GetComponentsInChildren<PropControl>();
        PlacementControl PC = GameObject.FindGameObjectWithTag(Tags.PLACEMENTCONTROL).GetComponent<PlacementControl>();
        // Holds the ID of the focused old prop, so the rebuilt prop with that ID gets focus back
        // with the earlier controls-active state.
        int focusObjectID = 0;
        bool wasActive = PlacementControl.GetControlsActive();
        
        for (int i = 0; i < oldScenery.Length; i++)
        {
            if (PC.GetFocus() == oldScenery[i].transform.parent.gameObject)
                focusObjectID = oldScenery[i].GetID();

            BC.props.Remove(oldScenery[i]);
            // Each prop's parent is destroyed, mirroring the parent transform that SaveActiveScene
            // records.
            Destroy(oldScenery[i].transform.parent.gameObject);
        }

        // load new props

        for (int i = 0; i < scene.Props.Count; i++)
        {
            Prop p = scene.Props[i];
            Vector3 pos = Vector3.zero;
            // A missing position falls back to zero; the rotation is read without such a check.
            if (p.Position != null)
            {
                pos = new Vector3(p.Position.X, p.Position.Y, p.Position.Z);
            }
            Quaternion rot = new Quaternion(p.Rotation.X, p.Rotation.Y, p.Rotation.Z, p.Rotation.W);
            GameObject newObj = Instantiate(Resources.Load(p.ResourceLocation)) as GameObject;
            PropControl PropCtrl = newObj.GetComponentInChildren<PropControl>();
            PropCtrl.SetID(p.Id);

            // Parenting without keeping world position makes the saved local pose relative to the
            // grid cube.
            newObj.transform.SetParent(gridCube.transform, false);
            newObj.transform.localPosition = pos;
            newObj.transform.localRotation = rot;
            PropCtrl.m_resourcePath = p.ResourceLocation;
            BC.props.Add(PropCtrl);
            
            if (focusObjectID == p.Id)
            {
                PC.SetFocus(newObj);
                PlacementControl.SetControlsActive(wasActive);
            }
        }

        Vector3[] newTransitionPositions = new Vector3[scene.EnvironmentPositions.Count];
        
        for (int i = 0; i < scene.EnvironmentPositions.Count; i++)
        {
            Position p = scene.EnvironmentPositions[i];
            newTransitionPositions[i] = new Vector3(p.X, p.Y, p.Z);
        }
        // The arrays take the saved lengths, which replace the 32-entry defaults or any earlier
        // length.
        BC.activeBackgroundPositions = newTransitionPositions;
        
        Quaternion[] newTransitionRotations = new Quaternion[scene.EnvironmentRotations.Count];
        
        for (int i = 0; i < scene.EnvironmentRotations.Count; i++)
        {
            Rotation r = scene.EnvironmentRotations[i];
            newTransitionRotations[i] = new Quaternion(r.X, r.Y, r.Z, r.W);
        }
        BC.activeBackgroundRotations = newTransitionRotations;
        
        BC.ActiveSky = scene.SkyIndex;
        BC.ActiveBackground = scene.BackgroundIndex;
        BC.ActiveForeground = scene.ForegroundIndex;
           
        // NOTE - this is crucical for the scene's visuals to work.
        if (gridCube != null)
        {
            GridCube GC = gridCube.GetComponent<GridCube>();
            if (GC != null)
            {
                Vector3 rootPosition = new Vector3(scene.rootPosition.X, scene.rootPosition.Y, scene.rootPosition.Z);
                Quaternion rootRotation = new Quaternion(scene.rootRotation.X, scene.rootRotation.Y, scene.rootRotation.Z, scene.rootRotation.W);
                GameObject root = GC.transform.Find("RootReference").gameObject;
                root.transform.localPosition = rootPosition;
                root.transform.localRotation = rootRotation;
                
                EnvironmentTransition et = GC.GetComponent<EnvironmentTransition>();
                
     
                et.backgroundSwapper.SetField(BC.ActiveBackground, false, false);
                
                et.SwitchEnvironments("foregrounds", BC.ActiveForeground);
                et.SwitchEnvironments("skies", BC.ActiveSky);
                
                // Rotations are indexed by the positions' length, so both saved arrays need the
                // same count.
                for (int i = 0; i < BC.ActiveBackgroundPositions.Length; i++)
                {
                    et.backgroundSwapper.SetObjectPositionAndRotation(i, BC.ActiveBackgroundPositions[i], BC.ActiveBackgroundRotations[i]);
                }

                GameObject envDrawer = GameObject.FindGameObjectWithTag(Tags.ENV_DRAWER);
                // The drawer is refreshed only if one is tagged in the scene.
                if (envDrawer)
                {
                    EnvironDrawerRoot edr = envDrawer.GetComponent<EnvironDrawerRoot>();
                    if (edr)
                    {
                        edr.RefreshButtonState();
                    }
                }

                // Keep create tool tiles linked to the Grid Cube.
                if(!GC.Init())
                {
                    // When GC.Init returns false, the model root copies RootReference's world
                    // pose.
                    GameObject modelRoot = GameObject.FindGameObjectWithTag(Tags.ROOT);
                    modelRoot.transform.rotation = root.transform.rotation;
                    modelRoot.transform.position = root.transform.position;
                }
            }
        }

        return scene;
    }

    public void SaveActiveStructure(bool clearHistory = false)
    {
        // Skipped while parts are grabbed or in the frame right after a load.
        if (activeBotControl.GrabbedParts.Count > 0 || !readyToSave)
        {
            return;
        }

        // Since this is just a move back to initial position and then to back where it should
        // the movement attribute is unchanged.
        Transform reference = gridCube.transform;
        Quaternion inverseReference = Quaternion.Inverse(reference.rotation);

        // The control's rotation is zeroed with the parts parented so they turn with it, then they
        // are unparented before saving.
        activeBotControl.ParentPartsToControl();
        var oldRotation = activeBotControl.GetTransform().rotation;
        activeBotControl.GetTransform().rotation = Quaternion.identity;

        activeBotControl.UnParentParts();

        // Floating parts are turned by the inverse grid rotation, so a grid turned 90° about Y is
        // saved as unrotated and restored by +90° afterwards.
        activeBotControl.RotateFloatingAround(activeBotControl.GetTransform().position, inverseReference);

        StructureLoader.SaveStructure(activeBotControl);

        // bring floating parts to original position
        activeBotControl.RotateFloatingAround(activeBotControl.GetTransform().position, reference.rotation);

        // set possition of parts with respect to control
        activeBotControl.ParentPartsToControl();
        // set rotation of control
        activeBotControl.GetTransform().rotation = oldRotation;

        // Parts end back at their original pose, so the save moves nothing the user sees.
        activeBotControl.UnParentParts();

        if (clearHistory)
        {
            // Clearing is optional, so a plain save leaves the undo history intact.
            StructureLoader.ClearHistory(activeBotControl.ModelID);
        }
    }
}
