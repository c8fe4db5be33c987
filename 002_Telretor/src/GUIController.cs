/*
 * Drives the drawer panes, realizer pane, snapshot pane and back button to match the application
 * mode. OnApplicationStateChanged first tears down the UI of the mode being left, then shrinks,
 * grows or activates drawers for the mode being entered. Update runs every frame: it shows or
 * hides the back button, refreshes blueprint part highlights, and handles the Escape key. Touch
 * consumes touches during transitions and while the snapshot pane is open, and otherwise passes
 * back-button hits to GoBack. appState comes from Start; currentBotControl and currentBot come
 * from ActiveStructureChangedEvent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelretorData;

public class GUIController : Controller {
  Finger constructionGUIFinger;

  // Prefabs
  public RealizerPane realizerGUI;
  public SettingsPane settingsGUI;
  public ButtonPane backButton;
  public DrawerRoot partDrawer;
  public DrawerRoot modifyDrawer;
  public DrawerRoot environDrawer;
  public DrawerRoot poseDrawer;
  public DrawerRoot propDrawer;
  public SnapshotPane snapshotPane;

  /// <summary>
  /// Kept in step with currentBot by OnActiveStructureChanged. GoBack, EnterConstruction and the
  /// highlight methods read these fields without checking for null.
  /// </summary>
  private BotControl currentBotControl;
  private GameObject currentBot;
  private StateControl appState;

  // Use this for initialization
  public void Start () {
    // Four drawers are collapsed at once, with no animation, and then all five are deactivated.
    // They stay inactive until EnterModelEditor, EnterSceneEditor or EnterConstruction turns them
    // back on.
    modifyDrawer.ShrinkImmediately();
    environDrawer.ShrinkImmediately();
    partDrawer.ShrinkImmediately();
    poseDrawer.ShrinkImmediately();
    
    modifyDrawer.gameObject.SetActive(false);
    environDrawer.gameObject.SetActive(false);
    partDrawer.gameObject.SetActive(false);
    poseDrawer.gameObject.SetActive(false);
    propDrawer.gameObject.SetActive(false);

    // Update and Touch read appState every frame, so an object tagged MANAGERS with a StateControl
    // must exist when Start runs.
    GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
    appState = managers.GetComponent<StateControl>();
  }

  public void Awake() {
    EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationStateChanged);
    EventMessenger.AddListener<PartJustPulledFromDrawerEvent>(OnPartJustRemovedFromDrawer);
    EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);
  }
  
  public void OnActiveStructureChanged (ActiveStructureChangedEvent eventInfo) {
    // A null newBotControl clears both references, so currentBot never points at a stale bot's
    // GameObject.
    currentBotControl = eventInfo.newBotControl;
    if (currentBotControl != null) {
      currentBot = currentBotControl.gameObject;
    } else {
      currentBot = null;
    }
  }

  public void OnPartJustRemovedFromDrawer(PartJustPulledFromDrawerEvent eventInfo) {        
    partDrawer.MaxOpen();
  }
  
  public void OnApplicationStateChanged(ApplicationStateChangeEvent eventInfo) {
    // The first switch removes UI that only the departing mode uses. The second switch builds the
    // UI for the new mode. For example, going from BLUEPRINT_EXECUTION to SELECTOR runs
    // ExitConstruction, which clears the overlay, reactivates the modify drawer and removes
    // highlights. EnterSelector then collapses the modify and pose drawers immediately.
    switch (eventInfo.fromMode) {
      case Modes.ASSEMBLED_MODEL:
        ExitRealizerMode();
        break;
      case Modes.BLUEPRINT_EXECUTION:
        ExitConstruction();
        break;
    }
    switch (eventInfo.toMode) {
      case Modes.MODEL_EDITOR:
        // fromSelector decides whether the part drawer opens its category levels after growing in,
        // or straight away if it is already showing.
        EnterModelEditor(eventInfo.structure.Category, eventInfo.fromMode == Modes.SELECTOR);
        break;
      case Modes.SCENE_EDITOR:
        EnterSceneEditor();
        break;
      case Modes.SELECTOR:
        EnterSelector(eventInfo.fromMode);
        break;
      case Modes.PART_DETAIL:
        EnterDetail();
        break;
      case Modes.BLUEPRINT_EXECUTION:
        EnterConstruction();
        break;
      case Modes.ASSEMBLED_MODEL:
        EnterRealizerMode();
        break;
    }
  }
  
  public void Update () {
    // The back button hides while the realizer's upload or download pane is open, and shows again
    // when both close.
    if (appState.mode == Modes.ASSEMBLED_MODEL) {
      if(realizerGUI.open &&
         (realizerGUI.uploadPane.open || realizerGUI.downloadPane.open))
      {
        backButton.open = false;
      }
      else
      {
        backButton.open = true;
      }
    }

    if (appState.mode == Modes.BLUEPRINT_EXECUTION) {
      UpdateDrawerBlueprintHighlights();
    }
    
    // don't want the back button to respond if the 
    // current view is eclipsed by a snapshot or settings pane
    backButton.touchable = (!snapshotPane.open && !realizerGUI.settings.open);

    // Escape is handled in priority order: web view, then the selector (close the about box, or
    // quit the application), then the snapshot pane, then settings, and finally GoBack.
    if (Input.GetKeyDown(KeyCode.Escape)) {
      if (settingsGUI.IsWebViewVisible())
      {
        settingsGUI.DoHideWebView();
      }
      else if (appState.mode == Modes.SELECTOR) {
        GameObject tableSelector = GameObject.FindGameObjectWithTag(Tags.SELECTOR_CANVAS);
        TableSelectorCanvasController tableController
                     = tableSelector.GetComponent<TableSelectorCanvasController>();                     
        // If the selector canvas has no TableSelectorCanvasController, Escape quits the
        // application.
        if (tableController != null && tableController.AboutBoxOpen())
        {
          tableController.CloseAboutBox();
        }
        else
        {
          Application.Quit();
        }
      }
      else if (snapshotPane.open) {
        snapshotPane.Close();
      } else if (settingsGUI.open) {
        settingsGUI.Close();
      } else {
        GoBack();
      }
    }
  }

  public override bool Touch (Finger finger, int catchOrder) {
    // Every touch is consumed during a transition, so nothing reacts while modes are changing.
    if (appState.transition) { // Block all except
      return true;
    }         

    // An open snapshot pane takes every touch. A touch the pane does not catch closes it.
    if (snapshotPane.open) {
      if (!snapshotPane.Touch(finger, catchOrder)) {
        snapshotPane.Close();
      } else {
        snapshotPane.Hit(finger.position);
      }
      return true;
    }
    // The touch counts as consumed only if GoBack had a target for the current mode. In SELECTOR
    // mode it returns false, so the touch is not claimed here.
    if (backButton.Hit(finger.position) && GoBack()) {
      return true;
    } 

    return false;
  }

  public bool GoBack () {
    // Stays true for every mode with a back target. The default branch sets it to false.
    bool result = true;
    switch (appState.mode) {

      case Modes.ASSEMBLED_MODEL:
        appState.ExitRealizerMode();       
        break;
      case Modes.PART_DETAIL:
        appState.ExitDetailMode();
        break;
      case Modes.MODEL_EDITOR:
        // A bot with no parts, floating parts or grabbed parts enters the selector with the flag
        // set to true.
        if (currentBotControl.Parts.Count == 0 && 
                currentBotControl.FloatingParts.Count == 0 && 
                currentBotControl.GrabbedParts.Count == 0) {
          appState.EnterSelector(true);        
        } else {
          appState.EnterSelector();
        }
        break;
      case Modes.SCENE_EDITOR:
        appState.EnterModelEditor();
        break;
      case Modes.BLUEPRINT_EXECUTION:
        // Highlights are cleared before leaving blueprint mode. Whether the blueprint was started
        // picks the EnterSelector flag.
        RemoveDrawerBlueprintHighlights();
        if (currentBotControl.BlueprintWasStarted()) {
          appState.EnterSelector();
        } else {
          appState.EnterSelector(true);
        }                               
        break;
      default:
        result = false;
        break;
    }
    return result;
  }

  /// <summary>
  /// Every drag or hold is consumed.
  /// </summary>
  public override bool Move (Finger finger, int catchOrder) {
    return true;
  }

  public override bool Stationary (Finger finger, int catchOrder) {
    return Move(finger, catchOrder);
  }

  public override bool End (Finger finger, int catchOrder) {   
    // Ending the tracked construction finger releases it so a later touch can take its place.
    if (finger == constructionGUIFinger) constructionGUIFinger = null;
    return true;
  }
  
  public void ReOpenPartDrawer() {
    // ReOpen only runs on a drawer that is already open.
    if (partDrawer.open) {
      partDrawer.ReOpen();
    }
  }
  
  public void ReOpenModifyDrawer() {
    if (modifyDrawer.open) {
      modifyDrawer.ReOpen();
    }
  }
  
  public bool PartDrawerIsOpen() {
    return partDrawer.open;
  }

  public void EnterSelector (Modes fromMode) {

    // Drawers are collapsed only when leaving an editor or blueprint execution. Coming from
    // blueprint execution, EnterConstruction had deactivated the modify and pose drawers, so those
    // two are collapsed with no animation.
    if (fromMode == Modes.MODEL_EDITOR || fromMode == Modes.SCENE_EDITOR ||
            fromMode == Modes.BLUEPRINT_EXECUTION) {
      partDrawer.ShrinkOut();
      if (fromMode == Modes.BLUEPRINT_EXECUTION) {        
        modifyDrawer.ShrinkImmediately();
        poseDrawer.ShrinkImmediately();
      } else {
        modifyDrawer.ShrinkOut();
      }
      environDrawer.ShrinkOut();
      poseDrawer.ShrinkOut();        
    }
    backButton.open = false;
  }
    
  private void CancelCallbacksOnDrawers() {
    environDrawer.CancelCallbacks();
    modifyDrawer.CancelCallbacks();
    poseDrawer.CancelCallbacks();
    partDrawer.CancelCallbacks();
  }
    
  /// <summary>
  /// The open-levels callback is passed only when arriving from the selector. Otherwise the part
  /// drawer just grows in.
  /// </summary>
  private void PartDrawerGrowIn(System.Action callback, bool fromSelector) {                
    if (fromSelector) {
      partDrawer.GrowIn(callback);
    } else {
      partDrawer.GrowIn();
    }
  }

  public void EnterModelEditor (Structure.StructureCategory category, bool fromSelector) {
    ActivateDrawersAndElements();
    propDrawer.gameObject.SetActive(false);
    
    // Pending callbacks from an earlier transition are cancelled so they cannot fire after this
    // mode is set up.
    CancelCallbacksOnDrawers();
    
    // EMBODIMENT opens part levels {1,1}; every other category opens {0,1}. The second argument is
    // true when not coming from the selector.
    System.Action partDrawerCallback = () => {
      int[] selections;
      if (category == Structure.StructureCategory.EMBODIMENT) {
        selections = new int[] {1, 1};
      } else {
        selections = new int[] {0, 1};
      }
      partDrawer.OpenIndicies(selections, !fromSelector);
      partDrawer.OpenAll();
      partDrawer.MaxOpen();
    };
    
    System.Action modifyDrawerAction = () => {
      modifyDrawer.GrowIn();
      poseDrawer.GrowIn();
    };
    
    // A collapsed part drawer grows in. A visible one opens its levels directly when coming from
    // the selector. One that is mid-animation grows in again once its animation finishes. In any
    // other case it is left as it is.
    if (partDrawer.IsShrunk()) {
      PartDrawerGrowIn(partDrawerCallback, fromSelector);
    } else if (fromSelector) {
      partDrawerCallback();
    } else if (partDrawer.IsShrinkingOrGrowing()) {
      partDrawer.SetShrinkingAndGrowingCallback(() => {
        partDrawer.GrowIn();
      });
    }

    // If the environ drawer is showing, it shrinks first, and the modify drawer grows in
    // afterwards. The pose drawer also grows then if it was collapsed. If both drawers were
    // collapsed, the modify and pose drawers grow at once.
    if (modifyDrawer.IsShrunk()) {
      if (environDrawer.IsShrunk()) {
        modifyDrawer.GrowIn();
        poseDrawer.GrowIn();
      } else {
        if (!poseDrawer.IsShrunk()) {
          environDrawer.ShrinkOut(() => {
            modifyDrawer.GrowIn();
          });
        } else {
          environDrawer.ShrinkOut(modifyDrawerAction);
        }
      }
    } else {  
      if (poseDrawer.IsShrunk()) {
        poseDrawer.GrowIn();
      }
      // A modify drawer that is not collapsed runs modifyDrawerAction after its current animation.
      modifyDrawer.SetShrinkingAndGrowingCallback(modifyDrawerAction);
    }
    
    // Pose defaults are reset only when coming from the selector: {1,1} by default, or {0,1} for
    // EMBODIMENT.
    if (fromSelector) {
      poseDrawer.ClearSelectedItems();
      poseDrawer.defaultSelections = new int[] {1, 1};
      if (category == Structure.StructureCategory.EMBODIMENT) {
        poseDrawer.defaultSelections = new int[] {0, 1};
      }
    }
    
    backButton.open = true;
  }
  
  private void ActivateDrawersAndElements() {
    modifyDrawer.gameObject.SetActive(true);
    partDrawer.gameObject.SetActive(true);
    environDrawer.gameObject.SetActive(true);
    poseDrawer.gameObject.SetActive(true);
  }
  
  public void EnterSceneEditor () {
    ActivateDrawersAndElements();
    propDrawer.gameObject.SetActive(true);

    CancelCallbacksOnDrawers();
    
    // Runs after the environ drawer grows in, opening it to full size.
    System.Action environDrawerCallback = () => {
        environDrawer.OpenDrawer();
        environDrawer.MaxOpen();
    };
       
    partDrawer.ShrinkOut();
    if(!poseDrawer.IsShrunk())      
      poseDrawer.ShrinkOut();

    // When both the environ and modify drawers are collapsed, the environ drawer grows without the
    // callback, so it is not opened. Otherwise it opens once the modify drawer has shrunk, or once
    // its own animation completes.
    if (environDrawer.IsShrunk()) {
      if (modifyDrawer.IsShrunk()) {
        environDrawer.GrowIn();
      } else {
        modifyDrawer.ShrinkOut(() => {
          environDrawer.GrowIn(environDrawerCallback);
        });
      }
    } else {
      environDrawer.SetShrinkingAndGrowingCallback(() => {
          environDrawer.GrowIn(environDrawerCallback);
      });
    }
    
    backButton.open = true;
  }

  public void EnterRealizerMode () {
    // The realizer pane opens and all four drawers collapse. The prop drawer is not touched.
    realizerGUI.open = true;
    
    partDrawer.ShrinkOut();
    poseDrawer.ShrinkOut();
    modifyDrawer.ShrinkOut();
    environDrawer.ShrinkOut();
  }

  public void ExitRealizerMode() {
    realizerGUI.open = false;
  }

  public void EnterDetail () {
    // The part drawer is reset before it collapses, so it does not reappear with stale open
    // levels.
    if (partDrawer.IsOpen()) {
      partDrawer.ResetDrawer();
    }
    partDrawer.ShrinkOut();
    environDrawer.ShrinkOut();
    poseDrawer.ShrinkOut();
    
    // The modify drawer is opened to levels {1,1} only if it is not already open.
    if (!modifyDrawer.IsOpen()) {
      modifyDrawer.OpenIndicies(new int[] {1, 1}, true);
    }
  }

  public void EnterConstruction () {    
    // Only the part drawer is active during construction. ExitConstruction reactivates the modify
    // drawer.
    partDrawer.gameObject.SetActive(true);
    modifyDrawer.gameObject.SetActive(false);
    poseDrawer.gameObject.SetActive(false);
    environDrawer.gameObject.SetActive(false);
    
    // Open drawer to category corresponding to blueprint
    System.Action partDrawerCallback = null;
    // Blueprint IDs map to drawer levels. ID 12 maps to {3,1} and ID 16 to {3,4}. Other IDs fall
    // under level 2: ID 5 maps to {2,5}, and ID 14 maps to {2,11} because IDs above 13 are shifted
    // down by 3.
    int id = currentBotControl.BlueprintID;
    if (id >= 11 && id <= 13) {
      partDrawerCallback = () => {
        partDrawer.OpenIndicies(new int[]{3, id - 11}, false);
        partDrawer.MaxOpen();
      };
    }
    else if (id >= 15 && id <= 17) {
      partDrawerCallback = () => {
        partDrawer.OpenIndicies(new int[]{3, id - 12}, false);
        partDrawer.MaxOpen();
      };
    }
    else {
      partDrawerCallback = () => {
        int index = id > 13 ? id - 3 : id;
        partDrawer.OpenIndicies(new int[]{2, index}, false);
        partDrawer.MaxOpen();
      };
    }
    
    // The callback waits for the part drawer's current shrink or grow to finish.
    partDrawer.SetShrinkingAndGrowingCallback(partDrawerCallback);
    partDrawer.MaxOpen();

    // The poster texture is loaded by appending BlueprintID to the resource path. If that resource
    // does not exist, the overlay receives null.
    SetReference(Resources.Load("Reference/blueprintPoster" + currentBotControl.BlueprintID) as Texture2D);
  }
  
  public void ExitConstruction () {    
    partDrawer.ClearOverlay();
    modifyDrawer.gameObject.SetActive(true);
    RemoveDrawerBlueprintHighlights();
  }

  public void SetReference (Texture2D image) {
    // The overlay is placed with its origin at (0.5, 0.5).
    Vector3 origin = new Vector3(0.5f, 0.5f, 0.0f);
    partDrawer.SetOverlay(image, origin);
  }

  // Iterates over all part items in the part drawer and highlights
  // all which should be highlighted by calling SetHighlight()
  // Should be called once per frame in blueprint execution mode
  public void UpdateDrawerBlueprintHighlights() {
    // Find the current bot in the scene
    BotControl bot = currentBot.GetComponent<BotControl>();

    if (bot == null) {
      // If the bot is null then there is nothing to highlight.
      Debug.Log("Unexpected, no active bot in UpdateDrawerBlueprintHighlights()");
      return;
    }

    // The parts level sits at index 2, so there must be more than two open levels before it is
    // read.
    List<DrawerItem[]> openDrawers = partDrawer.OpenLevels;

    // this will be true if drawer current has Braces and Parts levels open
    if (openDrawers.Count > 2) {
      // list of parts which are instances of blueprint parts
      List<PartControl> blueprintParts = bot.parts;

      // Ids for parts for which blueprintPart is true and order == currentStep
      List<string> highlightIDs = new List<string>();

      // A part is highlighted when it is active, belongs to the blueprint and has order equal to
      // currentStep. For example, with currentStep 3, an active blueprint part with order 3 is
      // highlighted.
      for (int i = 0; i < blueprintParts.Count; i++) {
        PartControl part = blueprintParts[i];

        if (part.gameObject.activeInHierarchy
            && part.order == bot.currentStep
            && part.blueprint) {
          highlightIDs.Add(part.PartID);
        }
      }

      // Every item is set each frame, either highlighted or cleared, so highlights from the
      // previous step disappear as soon as the step advances.
      DrawerItem[] partDrawerItems = openDrawers[2];
      for (int j = 0; j < partDrawerItems.Length; j++) {
        DrawerItem item = partDrawerItems[j];
        PartItem partItem = item as PartItem;
        if (partItem == null) {
          Debug.LogError("This item is not a PartItem: " + item, partDrawer);
        }
        else {
          // SetHighlight using "CircularGradient" to highlight or
          // null to clear highlight
          partItem.SetHighlight(highlightIDs.Contains(partItem.PartID) ?
              "CircularGradient" : null);
        }
      }
    }
  }
  
  // Removes drawer highlights by iterating through the part drawer items and
  // calling SetHighlight(null) on each one.
  public void RemoveDrawerBlueprintHighlights() {
    List<DrawerItem[]> openDrawers = partDrawer.OpenLevels;
    
    // this will be true if drawer current has Braces and Parts levels open
    if (openDrawers.Count > 2) {
      // Reads the same parts level as UpdateDrawerBlueprintHighlights, clearing the highlight on
      // each item.
      DrawerItem[] partDrawerItems = openDrawers[2];
      foreach (DrawerItem item in partDrawerItems) {
        PartItem partItem = item as PartItem;
        partItem.SetHighlight(null);
      }
    }
  }
  
  public void SaveSettings() {
    // Delegates saving to the settings pane.
    settingsGUI.SaveSettings();
  }
}
