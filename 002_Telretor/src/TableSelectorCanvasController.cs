/*
 * Drives the table selector's menu canvas. It switches which tab, category and new-model
 * containers are visible for the active gallery filter, and turns button taps into events that
 * other code subscribes to. PrepareCanvasForFilterType lays out the canvas, stores the filter and
 * blocks input until EnableCanvas is called. The stored filter lets BackgroundHandler return from
 * the new-model selector to the same layout. Tab and category buttons mark the active choice by
 * making that choice's own button non-interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TableSelectorCanvasController : MonoBehaviour
{
    /// <summary>
    /// Shared red, green and blue value for the grayed-out Add New button tint.
    /// </summary>
    private const float DisabledColorValue = 0.74509805f;
    private const float DisabledColorAlpha = 255f;

    [Header("Tabs")] [SerializeField] private RectTransform TabsContainer;
    [SerializeField] private Button         UserGalleryTabButton;
    [SerializeField] private Button         BlueprintGalleryTabButton;
    [SerializeField] private Button         AddNewTabButton;
    
    [Header("Categories")]
    [SerializeField] private RectTransform  CategoryContainer;
    [SerializeField] private Button         FigureGalleryCategoryButton;
    [SerializeField] private Button         JewelleryGalleryCategoryButton;

    [Header("New Model Selector")]
    [SerializeField] private RectTransform  NewCategoryContainer;
    
    [Header("About")] [SerializeField] private GameObject About;

    [SerializeField] private GameObject m_utilPanel;

    [Header("Background")]
    [SerializeField] private Button         Background;

    public delegate void    TableSelectorCanvasDelegate();
    public event            TableSelectorCanvasDelegate UserGalleryEventHandler;
    public event            TableSelectorCanvasDelegate BlueprintGalleryEventHandler;
    public event            TableSelectorCanvasDelegate FigureGalleryEventHandler;
    public event            TableSelectorCanvasDelegate JewelleryGalleryEventHandler;
    public event            TableSelectorCanvasDelegate NewCharacterEventHandler;
    public event            TableSelectorCanvasDelegate NewJewelryEventHandler;

    /// <summary>
    /// Set once the maximum-creations alert has been shown; nothing resets it, so the alert appears
    /// at most once per controller instance.
    /// </summary>
    private bool            DidShowMaxCreationMessage;

    /// <summary>
    /// Defaults to UserGallery, the enum's first value, until PrepareCanvasForFilterType runs.
    /// </summary>
    private SelectorFilter.FilterType currentFilterType;

    #region Setup
    /// <summary>
    /// Input stays blocked after this returns; the caller must call EnableCanvas once the picker
    /// transition ends, or the canvas keeps ignoring taps.
    /// </summary>
    public void PrepareCanvasForFilterType(SelectorFilter.FilterType filterType)
    {
		SetupCanvasForFilter(filterType);

        //Disable the canvas to allow the picker to transition
        DisableCanvas();

        currentFilterType = filterType;
    }

    /// <summary>
    /// Values outside the three filter kinds leave the canvas as it is.
    /// </summary>
    private void SetupCanvasForFilter(SelectorFilter.FilterType filterType)
    {
        switch (filterType)
        {
            case SelectorFilter.FilterType.UserGallery:
                PrepareCanvasForUserGallery();
                break;

            case SelectorFilter.FilterType.FiguresGalley:
                PrepareCanvasForFigureGallery();
                break;

            case SelectorFilter.FilterType.JewelleryGalley:
                PrepareCanvasForJewelleryGallery();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Needs a CanvasGroup on the same GameObject; only raycast blocking changes, not visibility or
    /// alpha.
    /// </summary>
    public void EnableCanvas()
    {
        GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    public void DisableCanvas()
    {
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    private void PrepareCanvasForUserGallery()
    {
		ShowContainer(TabsContainer);
		HideContainer(CategoryContainer);
		HideContainer(NewCategoryContainer);

        //Enable User Gallery Tabs
        ToggleUserGallery(true);

        //Disable Background
        Background.gameObject.SetActive(false);
    }

    public void	DisableAddNewButton()
    {
        // The enabled check makes the tint, alert and tracking call run only on the change from
        // enabled to disabled, not on repeated calls while already disabled.
        if(AddNewTabButton != null && AddNewTabButton.enabled == true)
        {
            AddNewTabButton.enabled = false;
            AddNewTabButton.GetComponent<Image>().color = new Color(DisabledColorValue, DisabledColorValue, DisabledColorValue, DisabledColorAlpha);
            ShowMaxCreationMessage();

            Tracking.LogMaximumModelCountReached();
        }
    }

    public void	EnableAddNewButton()
    {
        // Restores the default white tint. The alert flag stays set, so a later
        // DisableAddNewButton logs tracking but shows no alert.
        if (AddNewTabButton != null && AddNewTabButton.enabled == false)
        {
            AddNewTabButton.enabled = true;
            AddNewTabButton.GetComponent<Image>().color = Color.white;
        }
    }

    private void ShowMaxCreationMessage()
    {
        if(DidShowMaxCreationMessage == false)
        {
            NativeUtil.ShowSimpleAlert("Wow!", "You reached the maximum number of creations available. Delete one creation to make room for another one.", "OK");
            DidShowMaxCreationMessage = true;
        }
    }

    private void PrepareCanvasForFigureGallery()
    {
		// Both gallery layouts show the tabs with the blueprint tab marked active; they differ
		// only in which category button is marked active.
		ShowContainer(CategoryContainer);
		ShowContainer(TabsContainer);

        //Disable User Gallery Tab
        ToggleUserGallery(false);

        //Enable Figure Category
        ToggleFigureCategory(true);

		HideContainer(NewCategoryContainer);

        //Disable Background
        Background.gameObject.SetActive(false);
    }

    private void PrepareCanvasForJewelleryGallery()
    {
		ShowContainer(CategoryContainer);
		ShowContainer(TabsContainer);

        //Disable User Gallery Tab
		ToggleUserGallery(false);

        //Disable Figure Category
		ToggleFigureCategory(false);

		HideContainer(NewCategoryContainer);

        //Disable Background
        Background.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the tabs and categories and turns on the background button, which BackgroundHandler
    /// then uses to leave this view.
    /// </summary>
    public void PrepareCanvasForNewModelSelector()
    {
		ShowContainer(NewCategoryContainer);
		HideContainer(CategoryContainer);
		HideContainer(TabsContainer);

        //Enable Background
        Background.gameObject.SetActive(true);
    }

	/// <summary>
	/// The util panel's visibility follows TabsContainer, so showing the tabs shows it too; a null
	/// container is skipped.
	/// </summary>
	private void ShowContainer(RectTransform container)
	{
		if (container != null)
		{
			container.gameObject.SetActive(true);
			if (container == TabsContainer)
			{
				m_utilPanel.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Mirrors ShowContainer: hiding the tabs also hides the util panel.
	/// </summary>
	private void HideContainer(RectTransform container)
	{
		if (container != null)
		{
			container.gameObject.SetActive(false);
			if (container == TabsContainer)
			{
				m_utilPanel.SetActive(false);
			}
		}
    }
    #endregion

    public bool AboutBoxOpen()
    {
        return About.activeSelf;
    }

    public void CloseAboutBox()
    {
        About.SetActive(false);
        Background.gameObject.SetActive(false);
    }

    /// <summary>
    /// The About box takes priority. Otherwise, when the new-model selector is open, re-running the
    /// stored filter's setup hides it and the background. For example, in the user gallery, Add New
    /// hides the tabs and shows the selector; a background tap then shows the tabs again and hides
    /// the selector.
    /// </summary>
    public void BackgroundHandler()
    {
        if(AboutBoxOpen() == true)
        {
            CloseAboutBox();
        }
        else if(NewCategoryContainer.gameObject.activeSelf)
        {
            SetupCanvasForFilter(currentFilterType);
        }
    }

    public void AddNewTabHandler()
    {
        PrepareCanvasForNewModelSelector();

        Tracking.LogSelectorTabClick("create new");
    }

    public void AddNewCharacterHandler()
    {
        EventCaller(NewCharacterEventHandler);
    }

    public void	AddNewJewleryHandler()
    {
        EventCaller(NewJewelryEventHandler);
    }

	#region Tab Events

    public void UserGalleryTabHandler()
    {
        ToggleUserGallery(true);
        EventCaller(UserGalleryEventHandler);
    }

    public void BlueprintGalleryTabHandler()
    {
        ToggleUserGallery(false);
        EventCaller(BlueprintGalleryEventHandler);
    }
	#endregion

	#region Category Events

	public void	FigureGalleryCategoryHandler()
	{
		ToggleFigureCategory(true);
        EventCaller(FigureGalleryEventHandler);
	}

	public void	JewelleryGalleryCategoryHandler()
	{
		ToggleFigureCategory(false);
        EventCaller(JewelleryGalleryEventHandler);
	}
	#endregion

	/// <summary>
	/// true marks the user gallery tab active by making it non-interactable and the blueprint tab
	/// clickable; false does the reverse, so exactly one of the two can be clicked.
	/// </summary>
	private void ToggleUserGallery(bool willTurnOn)
	{
		UserGalleryTabButton.interactable = !willTurnOn;
		BlueprintGalleryTabButton.interactable = willTurnOn;
	}

	/// <summary>
	/// Same scheme for categories: true leaves only the jewellery button clickable, and false
	/// leaves only the figure button clickable.
	/// </summary>
	private void ToggleFigureCategory(bool willTurnOn)
	{
		FigureGalleryCategoryButton.interactable = !willTurnOn;
		JewelleryGalleryCategoryButton.interactable = willTurnOn;
	}

	/// <summary>
	/// An event with no subscribers is null, so the check skips the call instead of invoking a null
	/// delegate.
	/// </summary>
	private void EventCaller(TableSelectorCanvasDelegate eventHandler)
    {
        if (eventHandler != null)
        {
            eventHandler();
        }
    }
}
