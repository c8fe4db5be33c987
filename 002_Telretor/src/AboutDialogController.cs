/*
 * Shows an about panel with two tabs, About and EULA, plus an analytics opt-in toggle. Start
 * copies the saved opt-out flag into the toggle, writes the page indicator and opens the About
 * tab. Each tab or page handler updates button states and then calls UpdateTextFieldWithContent,
 * which records CurrentContent and starts LoadContent. LoadContent clears the scroll container,
 * adds one Text per asset returned by GetContentForStore, waits a frame and scrolls to the top.
 * EULA paging keeps CurrentEULAPage between 0 and the page count minus one, and the toggle handler
 * saves the opt-out flag through UserSettings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class AboutDialogController : MonoBehaviour
{
    [SerializeField] private Toggle DataCollectionToggle;
    [SerializeField] private Button EULAButton;
    [SerializeField] private Button TrademarkButton;
    [SerializeField] private ScrollRect ScrollView;
    [SerializeField] private GameObject ScrollViewContainer;
    [SerializeField] private List<TextAsset> AppCredits;
    [SerializeField] private List<TextAsset> AppleTrademarks;
    [SerializeField] private List<TextAsset> GoogleTrademarks;
    [SerializeField] private List<TextAsset> AppleEULA;
    [SerializeField] private List<TextAsset> GoogleEULA;
    [SerializeField] private GameObject PageContainer;
    [SerializeField] private Button NextEULAButton;
    [SerializeField] private Button PreviousEULAButton;
    [SerializeField] private Text PageIndicator;
    [SerializeField] private Text LegalPageFieldPrefab;

    /// <summary>
    /// Zero-based index into GoogleEULA; the indicator shows it plus one.
    /// </summary>
    private int CurrentEULAPage = 0;
    /// <summary>
    /// Starts as None so the TrademarkButtonHandler call from Start passes its guard and loads
    /// About.
    /// </summary>
    private ContentType CurrentContent = ContentType.None;

    public enum ContentType
    {
        None,
        About,
        EULA,
    }

    // Use this for initialization
    void Start()
    {
        this.DataCollectionToggle.isOn = !UserSettings.Instance.OptOutOfTracking;
        // With three EULA assets and page 0 this reads "1/3".
        this.PageIndicator.text = (CurrentEULAPage+1).ToString() + "/" + GetNumberOfEULAPages().ToString();
        this.TrademarkButtonHandler();
    }

    void UpdateTextFieldWithContent(ContentType contentType)
    {
        CurrentContent = contentType;
        // Each call starts a separate coroutine, so pressing buttons quickly can leave more than
        // one load running.
        StartCoroutine(LoadContent(contentType));
    }

    IEnumerator LoadContent(ContentType contentType)
    {
        // Destroy is deferred to the end of the frame, so old fields stay in the hierarchy
        // alongside the new ones for the rest of this frame.
        this.CleanTextField();

        List<TextAsset> pages = this.GetContentForStore(contentType);
        if (pages != null)
        {
            foreach (TextAsset page in pages)
            {
                if (LegalPageFieldPrefab != null)
                {
                    Text textField = Instantiate(this.LegalPageFieldPrefab);
                    // Passing false keeps the prefab's local layout values instead of its world
                    // position.
                    textField.transform.SetParent(ScrollViewContainer.transform, false);
                    textField.text =  page.text;
                }
            }
        }

        // Waits one frame after adding the fields; a value of 1 is the top of a vertical
        // ScrollRect.
        yield return null;

        ScrollView.verticalNormalizedPosition = 1f;
    }

    List<TextAsset> GetContentForStore(ContentType contentType)
    {
        List<TextAsset> pages = new List<TextAsset>();
        if (contentType == ContentType.About) {
            pages.AddRange(this.GoogleTrademarks);
            pages.AddRange(this.AppCredits);
        } else {
            // Any type other than About, including None, yields one page: with three pages and
            // CurrentEULAPage 2 it returns only GoogleEULA[2].
            List<TextAsset> tmp = new List<TextAsset>();
            tmp.Add(GoogleEULA[0+CurrentEULAPage]);
            pages = tmp;
        }

        return pages;
    }

    int GetNumberOfEULAPages()
    {
        return GoogleEULA.Count;
    }

    public void SupportButtonHandler()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
            Application.OpenURL(Const.FaqUri.ToString());
        else
            NativeUtil.ShowSimpleAlert("ThingMaker Design", "Internet connection is not available.", "OK");
    }

    public void EULAButtonHandler()
    {
        // The guard makes a repeated click on the active tab a no-op.
        if (CurrentContent != ContentType.EULA)
        {
            TrademarkButton.interactable = true;
            EULAButton.interactable = false;
            PageContainer.SetActive(true);
            UpdateTextFieldWithContent(ContentType.EULA);
        }
    }

    public void TrademarkButtonHandler()
    {
        if (CurrentContent != ContentType.About)
        {
            EULAButton.interactable = true;
            TrademarkButton.interactable = false;
            PageContainer.SetActive(false);
            UpdateTextFieldWithContent(ContentType.About);   
        }
    }

    public void PreviousEULAPageButtonHandler()
    {
        // Example: with three pages, page 1 becomes 0, the indicator shows "1/3" and Previous is
        // disabled.
        if (CurrentEULAPage > 0)
        {
            CurrentEULAPage--;
            PageIndicator.text = (CurrentEULAPage+1).ToString() + "/" + GetNumberOfEULAPages().ToString();
            UpdateTextFieldWithContent(ContentType.EULA);
            NextEULAButton.interactable = true;
            PreviousEULAButton.interactable = CurrentEULAPage <= 0 ? false : true;
        }
    }

    public void NextEULAPageButtonHandler()
    {
        // Example: with three pages, page 1 becomes 2, the indicator shows "3/3" and Next is
        // disabled because 2 >= 2.
        if (CurrentEULAPage < GetNumberOfEULAPages()-1)
        {
            CurrentEULAPage++;
            PageIndicator.text = (CurrentEULAPage+1).ToString() + "/" + GetNumberOfEULAPages().ToString();
            UpdateTextFieldWithContent(ContentType.EULA);
            PreviousEULAButton.interactable = true;
            NextEULAButton.interactable = CurrentEULAPage >= GetNumberOfEULAPages()-1 ? false : true;
        }
    }

    public void DataCollectionToggleHandler(bool state)
    {
        // state is the toggle's isOn value, so on means tracking is allowed. In both branches the
        // log call runs while OptOutOfTracking is false: turning on clears the flag first, and
        // turning off logs before setting it.
        if (state)
        {
            UserSettings.Instance.OptOutOfTracking = false;
            Tracking.LogAnalyticsCollectionSwitched("on");
        } else 
        {
            Tracking.LogAnalyticsCollectionSwitched("off");
            UserSettings.Instance.OptOutOfTracking = true;
        }

        UserSettings.Instance.Syncronize();
    }

    void CleanTextField()
    {
        // Destroying children while iterating is fine because Destroy only takes effect at the end
        // of the frame.
        if (ScrollViewContainer != null)
        {
            foreach(Transform child in ScrollViewContainer.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }

}
