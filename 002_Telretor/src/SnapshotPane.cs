/*
 * Takes and saves screenshots of the editor view from a sliding pane. Open flashes, plays a camera
 * sound and renders a 1024x768 snapshot, which it writes as a PNG and keeps as the pane's preview
 * and as the email attachment. Hit routes taps to the mail and save buttons. A save tap only sets
 * flags; the next Update starts TakeSnapShot, which renders a screen-sized image and hands it to a
 * permission callback that moves it to external storage. MailDone and SavingDone undo the button
 * swaps and state flags, and they also run when the app regains focus.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class SnapshotPane : SlidePane
{
    public GUITexture snapshot;

    public GUITexture fbButton;

    public Texture2D fbAltTex;

    public GUITexture twitterButton;

    public Texture2D twitterAltTex;

    public GUITexture mailButton;

    public Texture2D mailAltTex;

    public GUITexture saveButton;

    public Texture2D saveAltTex;

    /// <summary>
    /// Set by Open once a capture is done, and cleared by Update on every frame the pane is not
    /// fully open.
    /// </summary>
    public bool tookShot;

    public GameObject screenshotOverlay;

    public GUITexture shareButton;

    public GUITexture shareWindowsButton;

    public Texture2D shareAltTex;

    public GUITexture saveImage;

    public Animation saveAnim;

    public GameObject skyboxCamera;

    public FlashComponent flash;

    /// <summary>
    /// True while the Open coroutine is between its flash and the end of its capture.
    /// </summary>
    public bool opening;

    private GUIAudio guiAudio;

    private Camera editorCamera;

    private StateControl appState;

    private string latestCodeUploaded;

    /// <summary>
    /// Original button textures cached in Start, so MailDone and SavingDone can swap the pressed
    /// textures back.
    /// </summary>
    private Texture2D mailTex;

    private Texture2D saveTex;

    private bool emailing;

    private bool saving;

    /// <summary>
    /// Set by Hit when save is tapped. Update consumes it by starting TakeSnapShot and clearing it,
    /// so the capture runs from Update and not from inside the hit test.
    /// </summary>
    private bool saveImg;

    private bool sharing;

    /// <summary>
    /// Path of the PNG most recently written by Open, attached by SendMail.
    /// </summary>
    private string postFile;

    private Texture2D shareTex;

    public SnapshotPane()
    {
    }

    /// <summary>
    /// Reset the views images to what they should be.
    /// </summary>
    private void ResetImages()
    {
        // Each call does nothing unless its own flag is still set, so this is harmless when no
        // mail or save is pending.
        this.MailDone();
        this.SavingDone();
    }

    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            this.ResetImages();
        }
    }

    public override void Start()
    {
        // These casts must run before any button swaps its texture, because the cached values are
        // the textures that are later restored.
        this.mailTex = (Texture2D) this.mailButton.texture;
        this.saveTex = (Texture2D) this.saveButton.texture;
        this.shareTex = (Texture2D) this.shareButton.texture;
        this.twitterButton.gameObject.SetActive(false);
        this.fbButton.gameObject.SetActive(false);
        // The lookups assume objects with these tags exist. appState must be set before Hit or
        // SavingDone use it.
        GameObject guiAudioObject = GameObject.FindWithTag(Tags.AUDIO);
        this.guiAudio = guiAudioObject.GetComponent<GUIAudio>();
        GameObject mainCamera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
        this.editorCamera = mainCamera.GetComponent<Camera>();
        GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
        this.appState = managers.GetComponent<StateControl>();
        base.Start();
    }

    public override void Update()
    {
        base.Update();
        if (this.latestCodeUploaded != null)
        {
            this.latestCodeUploaded = null;
        }
        // The transition flag is cleared only once the slide animation has reached its end
        // position (1) while the pane is open.
        if (this.open && this.paneRect != null && this.paneRect.Position(Time.time) >= 1f)
        {
            this.appState.transition = false;
        }
        else
        {
            this.tookShot = false;
        }
        if (this.saveImg)
        {
            base.StartCoroutine(this.TakeSnapShot());
            this.saveImg = false;
        }
    }

    public void ShowAlertOnImageSaved(bool result)
    {
        if (result)
        {
            NativeUtil.ShowSimpleAlert(TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVED_TITLE"), TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVED_MESSAGE"), TKPLocalizationManager.Instance.GetTranslationForKey("DIALOG_BUTTON_OK"));
        } else
        {
            NativeUtil.ShowSimpleAlert(TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVE_FAILED_TITLE"), TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVE_FAILED_MESSAGE"), TKPLocalizationManager.Instance.GetTranslationForKey("DIALOG_BUTTON_OK"));
        }
    }

    /// <summary>
    /// Builds the save image in the same way as Open, but at the current screen size. Its file
    /// handling is then left to the permission callback.
    /// </summary>
    public IEnumerator TakeSnapShot()
    {
        GameObject mainCamera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
        // Waiting for the end of the frame lets the current frame finish rendering before the
        // offscreen capture starts.
        yield return new WaitForEndOfFrame();
        ModelModeBorder mmb = null;
		Material skyboxMaterial = null;
		if (this.skyboxCamera.activeSelf)
			skyboxMaterial = this.skyboxCamera.GetComponent<Skybox>().material;

        if (mainCamera != null)
        {
            // The model-mode border mesh is hidden during the capture and re-enabled right after,
            // so it does not appear in the image.
            mmb = mainCamera.GetComponentInChildren<ModelModeBorder>();
            if (mmb != null)
            {
                mmb.GetComponent<MeshRenderer>().enabled = false;
            }
        }
        if (this.screenshotOverlay != null)
        {
            this.screenshotOverlay.SetActive(true);
        }
        // The culling mask ORs one bit for each of the four named layers, so only objects on Grid,
        // Default, Extends or Shadow are rendered.
        Texture2D snap = SnapshotCamera.TakeSnapshot(this.editorCamera.transform.position, this.editorCamera.transform.rotation, 1f, Screen.width, Screen.height, 1 << LayerMask.NameToLayer("Grid") | 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Extends") | 1 << LayerMask.NameToLayer("Shadow"), skyboxMaterial);
        if (this.screenshotOverlay != null)
        {
            this.screenshotOverlay.SetActive(false);
        }
        if (mmb != null)
        {
            mmb.GetComponent<MeshRenderer>().enabled = true;
        }
        // File names are a 6-character generated code plus .png, written under
        // persistentDataPath/Snapshots. The folder is created on first use.
        string code = CodeGenerator.GetCode(6);
        string snapPath = Path.Combine(Application.persistentDataPath, "Snapshots");
        string textureFileName = Path.Combine(snapPath, code+ ".png");
        byte[] imageBytes = snap.EncodeToPNG();
        if (!Directory.Exists(snapPath))
        {
            Directory.CreateDirectory(snapPath);
        }
        Debug.Log("Saving image to " + textureFileName);
        File.WriteAllBytes(textureFileName, imageBytes);
        // The texture is destroyed once its PNG bytes are encoded, because this capture is never
        // shown in the pane.
        UnityEngine.Object.Destroy(snap);

        // If permission is granted, the file is moved to a folder under external storage and
        // registered with the media store. If it is refused, the PNG stays in the private
        // Snapshots folder. In both cases the main-thread callback logs the event and calls
        // SavingDone.
        NativeUtil.RequestPermissions(allowed =>
        {
           if (allowed) {
               string licensePath = NativeUtil.GetExternalStorageDirectory() + "/ThingMakerDesign";
               if (!Directory.Exists(licensePath))
               {
                   Directory.CreateDirectory(licensePath);
               }
               string licenseFilePath = licensePath + "/" + Path.GetFileName(textureFileName);
               File.Move(textureFileName, licensePath + "/" + Path.GetFileName(textureFileName));
               NativeUtil.AddImagePathToMediaStore(licenseFilePath);
               NativeUtil.Toast(TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVED_MESSAGE"));
           }
           else
               NativeUtil.Toast("ThingMaker Design requires your permission to save images to your device.");
           
           // SavingDone touches textures and Unity state, so it is queued onto the main thread
           // rather than run inside the permission callback.
           Dispatcher.EnqueueOnMainThread((() =>
           {
               Tracking.LogScreenshotSaved();
               this.SavingDone();
           }));
        });
        
        
    }

    /// <summary>
    /// The component lookups are repeated here so the pane works even if Open runs before Start.
    /// </summary>
    public IEnumerator Open()
    {
        GameObject audioObject = GameObject.FindWithTag(Tags.AUDIO);
        this.guiAudio = audioObject.GetComponent<GUIAudio>();
        GameObject mainCamera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
        ModelModeBorder mmb = null;
        this.editorCamera = mainCamera.GetComponent<Camera>();
        GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
        this.appState = managers.GetComponent<StateControl>();
        this.opening = true;
        this.flash.Flash();
        this.guiAudio.Play("camera");
        // The capture waits 0.35 seconds after the flash and sound, then waits for the end of the
        // frame.
        yield return new WaitForSeconds(0.35f);
        yield return new WaitForEndOfFrame();
		Material skyboxMaterial = null;
		if (this.skyboxCamera.activeSelf)
			skyboxMaterial = this.skyboxCamera.GetComponent<Skybox>().material;

        if (mainCamera != null)
        {
            mmb = mainCamera.GetComponentInChildren<ModelModeBorder>();
            if (mmb != null)
            {
                mmb.GetComponent<MeshRenderer>().enabled = false;
            }
        }
        if (this.screenshotOverlay != null)
        {
            this.screenshotOverlay.SetActive(true);
        }
        Texture2D snap = SnapshotCamera.TakeSnapshot(this.editorCamera.transform.position, this.editorCamera.transform.rotation, 1f, 1024f, 768f, 1 << LayerMask.NameToLayer("Grid") | 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Extends") | 1 << LayerMask.NameToLayer("Shadow"), skyboxMaterial);
        if (this.screenshotOverlay != null)
        {
            this.screenshotOverlay.SetActive(false);
        }
        if (mmb != null)
        {
            mmb.GetComponent<MeshRenderer>().enabled = true;
        }
        string code = CodeGenerator.GetCode(6);
        string snapPath = Path.Combine(Application.persistentDataPath, "Snapshots");
        string textureFileName = Path.Combine(snapPath, code + ".png");
        // Remembered so SendMail can attach this exact file.
        this.postFile = textureFileName;
        byte[] imageBytes = snap.EncodeToPNG();
        if (!Directory.Exists(snapPath))
        {
            Directory.CreateDirectory(snapPath);
        }
        File.WriteAllBytes(textureFileName, imageBytes);
        if (this.snapshot.texture != null)
        {
            // The previous preview texture is destroyed before the new one replaces it, so
            // repeated snapshots do not pile up textures.
            UnityEngine.Object.DestroyImmediate(this.snapshot.texture, true);
        }
        this.snapshot.texture = snap;
        this.tookShot = true;
        Tracking.LogScreenshotTaken();
        // The pane object is activated if needed, and only then marked open so the slide-in can
        // run.
        if (!base.gameObject.activeInHierarchy)
        {
            base.gameObject.SetActive(true);
        }
        this.open = true;
        this.opening = false;
    }

    public void Close()
    {
        this.open = false;
        // Ending all touches stops gestures that started on the pane from carrying over after it
        // closes.
        TouchControl.EndAll();
    }

    /// <summary>
    /// Both buttons are tested on every tap. The method returns false on every path.
    /// </summary>
    public bool Hit(Vector2 position)
    {
        if (!this.emailing && this.mailButton.HitTest(position))
        {
            // With no network, only an alert is shown; the button texture and the emailing flag
            // are left unchanged.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                NativeUtil.ShowSimpleAlert("ThingMaker Design", "Internet connection is not available.", "OK");
            }
            else
            {
                Tracking.LogScreenshotShareAttempt("email");
                this.mailButton.texture = this.mailAltTex;
                base.StartCoroutine(this.SendMail());
            }
        }
        if (!this.saving && this.saveButton.HitTest(position))
        {
            // A save tap marks the app as in transition and swaps in the pressed texture.
            // SavingDone reverses both when the save finishes.
            this.appState.transition = true;
            this.saving = true;
            this.saveImg = true;
            this.saveButton.texture = this.saveAltTex;
        }
        return false;
    }

    private IEnumerator SendMail()
    {
        // Yielding one frame means the pressed mail texture is drawn at least once before the
        // native email client is opened.
        yield return null;
        NativeUtil.OpenEMailClient(string.Empty, string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_EMAIL_TITLE"), "ThingMaker Design"), string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_EMAIL_MESSAGE"), "ThingMaker Design", "http://product.example/design"), this.postFile);
        this.emailing = true;
        // MailDone runs right after the flag is set, so the mail button returns to its normal
        // texture as soon as the client call returns.
        this.MailDone();
        yield return null;
    }

    public void SaveImageSucceededEvent()
    {
    }

    public void SaveImageFailedEventIPhone(string reason)
    {
    }

    private void MailDone()
    {
        if (this.emailing)
        {
            this.emailing = false;
            this.mailButton.texture = this.mailTex;
        }
    }

    private void SavingDone()
    {
        if (this.saving)
        {
            this.saving = false;
            this.saveButton.texture = this.saveTex;
            this.appState.transition = false;
            // Unloading unused assets after a save frees memory left from the capture and its PNG
            // encoding.
            Resources.UnloadUnusedAssets();
            Debug.Log("Done saving");
        }
    }
}
