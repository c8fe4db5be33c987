/*
 * Drives the Spark panels for the gallery and for model upload, reacting to four EventMessenger
 * events registered in Awake. Uploads go through UploadModelWithGuid. When the user isn't
 * authenticated, the guid is parked in queuedModelGuid and the login popup is shown. The next
 * SparkAuthenticatedEvent then uploads that guid instead of fetching gallery items. Entering and
 * leaving the gallery toggle the status, popup, delete and copy objects, swap the New and Copy
 * button textures, and set up the login or logout button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using BestHTTP;
public class SparkUI : MonoBehaviour {

    [SerializeField]
    GameObject statusPanel;
    [SerializeField]
    GameObject popupPanel;
    [SerializeField]
    Button logoutButton;
    Text logoutButtonText;
    Spark.Auth auth;
    Spark.Drive drive;

    [SerializeField]
    GameObject NewButton, DeleteButton, CopyButton;

    GUITexture newTexture;
    GUITexture copyTexture;

    /// <summary>
    /// Holds at most one pending guid. A second upload request made before login replaces the
    /// first.
    /// </summary>
    string queuedModelGuid;

	/// <summary>
	/// Auth and Drive must sit on the same GameObject, and NewButton and CopyButton need a
	/// GUITexture. Otherwise the later calls meet null references.
	/// </summary>
	public void Awake () {
        auth = GetComponent<Spark.Auth>();
        drive = GetComponent<Spark.Drive> ();
        EventMessenger.AddListener<GallerySelectorEnteredEvent> (GallerySelectorEnteredEventListener);
        EventMessenger.AddListener<GallerySelectorExitedEvent> (GallerySelectorExitedEventListener);
        EventMessenger.AddListener<SparkAuthenticatedEvent> (SparkAuthenticatedEventListener);
        EventMessenger.AddListener<TableSelectorModelSelectedEvent> (TableSelectorModelSelectedEventListener);

        newTexture = NewButton.GetComponent<GUITexture> ();
        copyTexture = CopyButton.GetComponent<GUITexture> ();
	}

    void TableSelectorModelSelectedEventListener(TableSelectorModelSelectedEvent tableSelectorModelSelectedEvent)
    {
        UploadModelWithGuid (tableSelectorModelSelectedEvent.Guid);
    }

    void SparkAuthenticatedEventListener(SparkAuthenticatedEvent sparkAuthenticatedEvent)
    {
        // A REMOVE_USER event leaves the panels and the queue untouched.
        if (sparkAuthenticatedEvent.Type == SparkAuthType.REMOVE_USER)
            return;

        // A queued upload takes the place of the gallery fetch. The queue is cleared afterwards,
        // so the upload runs once.
        if (queuedModelGuid != null)
        {
            UploadModelWithGuid (queuedModelGuid);
            queuedModelGuid = null;
        }
        else
        {
            drive.FetchGalleryItems ();
        }

        statusPanel.gameObject.SetActive(true);
        popupPanel.gameObject.SetActive(false);
    }

    void GallerySelectorExitedEventListener(GallerySelectorExitedEvent gallerySelectorExitedEvent)
    {
        statusPanel.gameObject.SetActive(false);
        popupPanel.gameObject.SetActive(false);
        DeleteButton.gameObject.SetActive (true);
        CopyButton.gameObject.SetActive (true);

        // Swap Publish to Share
        Texture temp = newTexture.texture;
        // Exchanging the two textures is its own inverse, so they only end up right if entered and
        // exited events alternate.
        newTexture.texture = copyTexture.texture;
        copyTexture.texture = temp;
    }

    public void UploadModelWithGuid(string guid)
    {
        // This checks IsAuthenticated, not the IsGuestAuthenticated flag that gallery entry uses.
        if (!auth.IsAuthenticated) {
            // Need to get auth'd before we can do anything
            statusPanel.gameObject.SetActive(false);
            popupPanel.gameObject.SetActive(true);
            queuedModelGuid = guid;
        } else {
            drive.UploadModel (guid, false);
        }
    }


    void GallerySelectorEnteredEventListener(GallerySelectorEnteredEvent gallerySelectorEnteredEvent)
    {   
        if (auth.IsGuestAuthenticated)
        {
            statusPanel.gameObject.SetActive(true);
            popupPanel.gameObject.SetActive(false);
            drive.FetchGalleryItems();
        }
        else
        {
            statusPanel.gameObject.SetActive(false);
            popupPanel.gameObject.SetActive(true);
        }
        DeleteButton.gameObject.SetActive (false);
        CopyButton.gameObject.SetActive (false);

        // Swap Publish to Share
        Texture temp = newTexture.texture;
        newTexture.texture = copyTexture.texture;
        copyTexture.texture = temp;

        // The label and handler are rebuilt on each entry. Clearing the listeners first keeps
        // Login and LogOut from stacking up on repeated visits.
        logoutButtonText = logoutButton.GetComponentInChildren<Text> ();
        if (!auth.IsAuthenticated) {
            logoutButtonText.text = "Log in";
            logoutButton.onClick.RemoveAllListeners ();
            logoutButton.onClick.AddListener (auth.Login);
        } else {
            logoutButtonText.text = "Log out";
            logoutButton.onClick.RemoveAllListeners ();
            logoutButton.onClick.AddListener (auth.LogOut);
        }
    }

}
