/*
 * Represents one item in a selector: a Structure whose 3D model is built lazily. Init methods only
 * place an empty placeholder and a selection indicator. DidEnterOffset starts or resumes
 * StructureLoader.LoadCreationAsync, which ModelLoadingWrapper steps by hand so the load can be
 * paused or cancelled through the shared flags. DidExitOffset tears down a started load and leaves
 * a hidden placeholder, so the model reloads on the next entry. DisposeModelLoader resets the
 * loader flags, and Dealloc releases everything and destroys the GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelretorData;

public class SelectorEntry : MonoBehaviour
{
    [HideInInspector] public GameObject Model;                
    [HideInInspector] public GameObject LoadingIndicator;
    [HideInInspector] public float Floor;
    [HideInInspector] public SelectionIndicator SelectionIndicator;
    [HideInInspector] public Structure Structure;
    [HideInInspector] public Vector3 ModelBoxSize;
    [HideInInspector] public float ModelMaxScale;
    /// <summary>
    /// Compared with currentPosition in SetIndicatorOpacity to fade this entry's indicator by
    /// distance.
    /// </summary>
    public int Index;

    // Model Loader
    [Header("Model Loader")]  
    [SerializeField] private GameObject LoadingModelIndicatorPrefab;
    /// <summary>
    /// Holds the enumerator from LoadCreationAsync; it is advanced one step at a time by
    /// ModelLoadingWrapper rather than started as its own coroutine.
    /// </summary>
    private System.Collections.IEnumerator ModelLoader;
    private bool IsModelLoaderRunning = false;
    private bool IsModelLoaderPaused = false;
    /// <summary>
    /// DidStartLoadingModel stops DidEnterOffset from starting a second load. DidStopLoadingModel
    /// marks a cancel, so setup is skipped. DidFinishLoadingModel lets later entries simply re-show
    /// the model.
    /// </summary>
    private bool DidStartLoadingModel = false;
    private bool DidStopLoadingModel = false;
    private bool DidFinishLoadingModel = false;

    // Selection Indicator
    [Header("Selection Indicator Prefabs")]  
    [SerializeField] private SelectionIndicator UserSelectionIndicatorPrefab;
    [SerializeField] private SelectionIndicator BlueprintSelectionIndicatorPrefab;

    public void InitEmptyWithGUID(string guid){
        SetupEmptyEntryWithGUID(guid);
    }

    /// <summary>
    /// Only shows the loading indicator, an empty placeholder and the indicator prefab for the
    /// filter; the model itself loads on DidEnterOffset.
    /// </summary>
    public void InitWithStructure(TelretorData.Structure structure, Vector3 modelBoxSize, float modelMaxScale, SelectorFilter.FilterType filterType)
    {
        this.ModelBoxSize = modelBoxSize;
        this.ModelMaxScale = modelMaxScale;
        this.Structure = structure;
        this.ShowModelLoadingIndicator();
        this.ShowEmptyModel();
        this.ShowSelectionIndicatorForFilter(filterType);
    }

    private void ShowEmptyModel()
    {
        RemoveModel();

        this.Model = new GameObject("Model");
       	this.Model.transform.SetParent(transform, false);
    }

    private void RemoveModel()
    {
        if (this.Model != null)
        {
            GameObject.Destroy(this.Model);
            this.Model = null;
        }
    }

    private void StartLoadingModel()
    {
        RemoveModel();
        DidStartLoadingModel = true;

        // The instantiated "Root" resource is the container that LoadCreationAsync fills.
        Model = Instantiate(Resources.Load<GameObject>("Root"));
        Model.transform.SetParent(transform, false);
        ModelLoader = StructureLoader.LoadCreationAsync(Model, Structure, 1, true);
        StartCoroutine(ModelLoadingWrapper());
    }

    private System.Collections.IEnumerator ModelLoadingWrapper() 
    {
        IsModelLoaderRunning = true;

        // While paused, it yields to the end of the frame without stepping the loader. Otherwise
        // it advances one step and yields that step's value, so Unity honours any yield
        // instruction inside the loader. The loop ends when the loader is exhausted or null, or
        // when CancelModelLoader clears IsModelLoaderRunning.
        while (IsModelLoaderRunning) 
        {
            if ( IsModelLoaderPaused ) 
            {
                yield return new WaitForEndOfFrame();
            }
            else if( ModelLoader != null && ModelLoader.MoveNext()) 
            {
                yield return ModelLoader.Current;
            } 
            else 
            {
                IsModelLoaderRunning = false;
            }
        }

        // Reached both on normal completion and after a cancel.
        DidFinishLoading();
    }

    private void DidFinishLoading()
    {
        // After a cancel, setup is skipped, but disposal still runs and clears DidStopLoadingModel
        // for the next load.
        if (!DidStopLoadingModel && !DidFinishLoadingModel)
        {
            DidFinishLoadingModel = true;
            RemoveLoadingIdicator();
            SetupModelTransform();
        }

        DisposeModelLoader();
    }

    private void ShowModelLoadingIndicator()
    {
        RemoveLoadingIdicator();
        LoadingIndicator = Instantiate(LoadingModelIndicatorPrefab);
        LoadingIndicator.transform.SetParent(transform, false);
    }

    private void RemoveLoadingIdicator(){
        if ( LoadingIndicator != null ){
            GameObject.Destroy(LoadingIndicator);
            LoadingIndicator = null;
        }
    }

    private void SetupEmptyEntryWithGUID(string guid){
		
        if (!string.IsNullOrEmpty(guid))
        {
            Model = new GameObject("New Model");
            Model.transform.SetParent(transform, false);
            Structure = FileControl.GetStructureFromGuid(guid);
        }
	}

    private void SetupModelTransform()
    {
    	if (Model != null)
    	{
            Model.SetActive(true);

            Transform t = Model.transform;

            // Set Attributes
            t.localRotation = Quaternion.identity;
			t.localPosition = Vector3.zero;
			// The scale is the fill scale capped at ModelMaxScale: a fill of 3.0 with a maximum of
			// 1.5 gives 1.5.
			t.localScale = Vector3.one * Mathf.Min(Util.GetGameObjectFillScale(Model, ModelBoxSize, true), ModelMaxScale);
			Floor = Util.GetGameObjectFloor(Model);
            // Applied after scaling, so Floor is measured on the scaled model; the model is moved
            // by minus Floor along local up.
            t.localPosition -= Vector3.up * Floor;
        }
    }

    public SelectorEntry Duplicate(ModelPersistence modelPersistence, SelectorEntry prefab)
    {
        // Returns null, and only logs, when the copied GUID yields no structure.
        string guidFromCreation = modelPersistence.CopyCreation(this.Structure.Guid);
        Structure structure = FileControl.GetStructureFromGuid(guidFromCreation);
        SelectorEntry entry = null;

        if (structure != null)
        {
            entry = Instantiate(prefab);
            entry.InitWithStructure(structure, this.ModelBoxSize, this.ModelMaxScale, SelectorFilter.FilterType.UserGallery);

            // Local position and rotation are set before SetParent with false, so these values
            // become local to the new parent.
            entry.transform.localPosition = this.transform.localPosition;
            entry.transform.localRotation = this.transform.localRotation;
            entry.transform.SetParent(this.transform.parent, false);
        } else {
            Debug.Log("SelectorEntry: Failed to duplicate entry. New strucutre is null (" + this.Structure.Guid + ")");
        }

        return entry;
    }

    public void SetIndicatorOpacity(float currentPosition)
    {
        if (this.SelectionIndicator != null)
        {
            float adjacency = 0.2f;
            // Example: Index 3 at currentPosition 2.6 gives 1 - 0.4/0.8 = 0.5. Any alpha under
            // 0.2, meaning a distance above 0.64, becomes 0.
            float alpha = 1.0f - (Math.Abs(Index - currentPosition)) / (1.0f - adjacency);
            if (alpha > 1.0f)
            {
                alpha = 1.0f;
            } else if (alpha < adjacency)
            {
                alpha = 0.0f;
            }
            this.SelectionIndicator.SetOpacity(alpha);
        }
    }

    public void AnimateIndicatorOpacity(float startAlpha, float endAlpha, float time)
    {
        if (this.SelectionIndicator != null)
        {
            this.SelectionIndicator.AnimateOpacity(startAlpha, endAlpha, time);
        }
    }

    public void AnimateIndicatorOpacity(float endAlpha, float time)
    {
        if (this.SelectionIndicator != null)
        {
            this.SelectionIndicator.AnimateOpacity(endAlpha, time);
        }
    }

    public void ShowSelectionIndicatorForFilter(SelectorFilter.FilterType filterType)
    {
        SelectionIndicator selectionIndicator = this.GetSelectionIndicatorForFilter(filterType);

        if(selectionIndicator != null)
        {
            SelectionIndicator newSelectionIndicator = GameObject.Instantiate(selectionIndicator);
            this.SelectionIndicator = newSelectionIndicator;
            this.SelectionIndicator.transform.SetParent(this.transform, false);
            this.SelectionIndicator.transform.localPosition = Vector3.zero;
        }
    }

    public void DisableClonning() {
        if (this.SelectionIndicator != null && this.Structure != null) {
            // An empty Guid disables the edit button; otherwise the duplicate button is disabled.
            if (string.IsNullOrEmpty(this.Structure.Guid)) {
                this.SelectionIndicator.DisableEditButton();
            } else {
                this.SelectionIndicator.DisableDuplicateButton();
            }
        }
    }

    public void EnableClonning() {
        if (this.SelectionIndicator != null && this.Structure != null) {
            if (string.IsNullOrEmpty(this.Structure.Guid)) {
                this.SelectionIndicator.EnableEditButton();
            } else {
                this.SelectionIndicator.EnableDuplicateButton();
            }
        }
    }

    public void DidEnterOffset()
    {
    	// On entering, a finished entry just re-shows its model. Otherwise the indicator is shown
    	// and a running load is unpaused, or the load is started if it never began.
    	if (DidFinishLoadingModel)
    	{
    		if (Model != null)
    		{
    			Model.SetActive(true);
    		}
    	}
    	else 
    	{
    		if (LoadingIndicator != null)
	    	{
	    		LoadingIndicator.SetActive(true);
	    	}

	    	if (DidStartLoadingModel)
	    	{
	    		if (IsModelLoaderRunning)
	    		{
	        		IsModelLoaderPaused = false;
	        	}
	    	}
	    	else 
	    	{
	    		StartLoadingModel();
	    	}
    	}
    }

    public void DidExitOffset()
    {
    	if (DidStartLoadingModel)
    	{
    		// Cancel comes first so the wrapper stops stepping. The flags are then reset so the
    		// next DidEnterOffset starts a fresh load.
    		CancelModelLoader();
    		RemoveLoadingIdicator();
    		RemoveModel();
    		DidFinishLoadingModel = false; 
    		DidStartLoadingModel = false;
    		ShowEmptyModel();
			ShowModelLoadingIndicator();
			// The new placeholder and indicator stay hidden until the entry is entered again.
			LoadingIndicator.SetActive(false);
			Model.SetActive(false);
    	}
    	else if (LoadingIndicator != null)
    	{
    		LoadingIndicator.SetActive(false);
    	}
    }

    private SelectionIndicator GetSelectionIndicatorForFilter(SelectorFilter.FilterType filterType)
    {
    	switch (filterType)
    	{
    		case SelectorFilter.FilterType.UserGallery:
    			return this.UserSelectionIndicatorPrefab;
    		case SelectorFilter.FilterType.FiguresGalley:
    			return this.BlueprintSelectionIndicatorPrefab;
    		// FiguresGalley and every other filter type use the blueprint indicator.
    		default:
    			return this.BlueprintSelectionIndicatorPrefab;
    	}
    }

    public void CancelModelLoader()
    {
    	// A running load is only flagged here; the wrapper ends at its next iteration and disposes
    	// the loader in DidFinishLoading. An idle loader is disposed at once.
    	if (IsModelLoaderRunning)
    	{
    		IsModelLoaderRunning = false;
    		DidStopLoadingModel = true;
    	}
    	else 
    	{
	    	DisposeModelLoader();
	    }
    }

    private void DisposeModelLoader()
    {
        IsModelLoaderRunning = false;
        IsModelLoaderPaused = false;
        // Clearing the stop flag here lets a later load complete its setup.
        DidStopLoadingModel = false;
        if (ModelLoader != null)
        {
            StopCoroutine(ModelLoader);
            ModelLoader = null;
        }
    }

    public void Dealloc()
    {
        CancelModelLoader();
        RemoveLoadingIdicator();
        RemoveModel();

        if (this.SelectionIndicator != null)
        {
            this.SelectionIndicator.Dealloc();
            this.SelectionIndicator = null;
        }

        if (this.Structure != null)
        {
            this.Structure = null;
        }

        // Once cleared, this entry can no longer create new indicators.
        if (this.UserSelectionIndicatorPrefab != null)
        {
            UserSelectionIndicatorPrefab = null;
        }

        if (this.BlueprintSelectionIndicatorPrefab != null)
        {
            BlueprintSelectionIndicatorPrefab = null;
        }

        if (this.LoadingModelIndicatorPrefab != null)
        {
            LoadingModelIndicatorPrefab = null;
        }

        // Destroy takes effect at the end of the frame.
        GameObject.Destroy(this.gameObject);
    }
}
