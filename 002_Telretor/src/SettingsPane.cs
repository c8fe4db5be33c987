using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MiniJSON;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

#if UNITY_EDITOR
  using UnityEditor;
#endif

public class SettingsPane : SlidePane {
  public const int OUTPUT_LOCALWEB = 0;   // Local web server
  public const int OUTPUT_DROPBOX = 1;    // Upload to Dropbox
  public const int OUTPUT_GOOGLEDRIVE = 2;  // Upload to Google Drive
  private const int DEFAULT_PORT = 2016;  // Default port for Local Web Server output
  private const int MAX_RESPONSE = 65536; // Maximum response size
  private const int LOG_MAGICPORT = -1;   // Port number that enables log uploading

  public static int birthDay;             //Parent Goverment Input birthday
  public static int birthMonth;
  public static int birthYear;
  private static bool saveOnNextUpdate = false;

  public static string[] OUTPUT_KEYS = {
    "localweb", "dropbox", "googledrive"
  };

  public static int[] OUTPUT_TYPES = {
    OUTPUT_LOCALWEB, OUTPUT_DROPBOX, OUTPUT_GOOGLEDRIVE
  };

  public static string[] OUTPUT_DESCS;
  public static object OTHER_PRINTER;                 // Localized name of the "Other" printer maker

  private static float[] MIN_SIZE = { 4f, 0f };       // Minimum custom printer size, per unit (cm, inch)
  private static float[] MAX_SIZE = { 35f, 0f };      // Maximum custom printer size, per unit (cm, inch)
  private static string SETTINGS_FILENAME = "settings";

  public GUITexture CloseButton;              // Outlet for pane's close button
  public GUIStyle paneStyle;                  // List element style
  public GUIStyle listStyle;                  // List element style
  public GUIStyle msgStyle;                   // Message style
  public GUIStyle buttonStyle;                // Button style
  public URLInvoker urlInvoker;               // Object that dispatches URLs delivered by plugin
  public Controller realizerPane;               // Realizer pane
  private RealizerPane realizer;
  private MusicPlayer musicPlayer;           // Music player
  public bool appHasStarted = false;
  public bool showedPrintHelp = false;
  public bool showedRemoteHelp = false;

  private SettingsPane _instance;             // Singleton class required to access exposed properties   

  // Persistent UI element state
  public Vector3 fieldSize = new Vector3(0f, 0f, 0f);  // Size of typical item of printer
  public DropState fieldMaker = new DropState();         // Printer maker drop-down list state
  public DropState fieldPrinter = new DropState();       // Printer model drop-down list state
  public DropState fieldOutput = new DropState();        // Printer output drop-down list state
  public int fieldPort = DEFAULT_PORT;                // Local web server, port number
  public int units = 1;                               // Units: 0 => cm; 1 => inch

  public string[] makerNames;                         // Names of printer makers (incl. "Other")
  public Dictionary<string, Dictionary<string, object>[]> makerPrinters; // Printers for each maker

  // Text fields are handled specially because we have to do additional validation and processing, and because
  // (unlike drop-downs) they are being manipulated as the user types into them.
  private Dictionary<string, GUITexture> fields = new Dictionary<string, GUITexture>();
  private Dictionary<string, GUIText> texts = new Dictionary<string, GUIText>();
  private string[] fieldSizeStr = { "0.0", "0.0", "0.0" };
  private float[] fieldSizeFloats = new float[3];
  private string fieldPortStr = string.Empty;

  private string message = string.Empty;              // Message to display in message area
  private string[] printerNames;                      // Names of printers based on the printer maker
  private Vector3[] printerSizes;                     // Sizes of printers based on the printer maker
  private float[] printerTimeFactors;				  // Time adjustment factors of printers based on the printer maker
  private GUIStyle disabledStyle;                     // Style for disabled text
  private GUIStyle errorStyle;                        // Error label style
  private GUIStyle errorMsgStyle;                     // Error msg label style
  private GUIStyle messageStyle;                      // Message style

  private SimplePool netThread = new SimplePool(1);   // Thread for performing networking requests
  private Http AuthHttp = null;                       // Queued auth request object
  private bool AuthReqDone = false;                   // Queued auth request completed?

  private bool webViewVisible = false;
  private Rect webViewRect = new Rect(0f,0f,0f,0f);   // Rectangle covered by web view, 0,0 if not visible
  private bool pleaseHideWebView = false;             // To avoid networking thread touching webViews

  private float timeLastNetCheck = 0f;
  private bool haveNetwork = false;

  private string dropboxToken = null;                 // OAuth access token for using Dropbox
  private string dropboxUsername;                     // Cached name of authenticated user
  private string googleRefreshToken = null;           // OAuth refresh token for using Google Drive
  private string googleToken = null;                  // OAuth access token for using Google Drive
  private string googleUsername;                      // Cached name of authenticated user
  private OAuthServer oauthServer = null;             // OAuth callback server

  private string autodesk123DSession = null;          // Session token for using Autodesk 123D service
  private string autodesk123DUsername = null;         // Cached name of authenticated user

  private string localFilePath = null;                // Path for target folder

  private RemoteLogger remoteLogger = null;           // Remote logger object

  // show settings pane
  public void Show(int outputMethod, string msg) {
    gameObject.SetActive(true);
    Open();
    fieldOutput.selected = outputMethod;
    OutputTypeChanged();
    messageStyle = errorMsgStyle;
    if (msg == null) {
      SetConnectText();
    } else {
      message = msg;
    }
  }

  // Properties for use by other scripts
  public int OutputType {
    get { return fieldOutput.selected; }
  }

  public string OutputTypeDesc {
    get { if (OUTPUT_DESCS == null) DefineLocalizationForServices(); return OUTPUT_DESCS[fieldOutput.selected]; }
  }

  public Vector3 PrinterSize {
    get { return fieldSize; }
  }

  public float PrinterTimeFactor {
	get { return (fieldPrinter.selected < printerTimeFactors.Length ? printerTimeFactors[fieldPrinter.selected] : 1); }
  }

  public string LocalFilePath {
    get { return localFilePath; }
  }

  public string CurrentMessage {
    get { return message; }
  }

  public string CurrentAuthToken {
    get {
      string token = null;
      switch (fieldOutput.selected) {
      case OUTPUT_DROPBOX: token = dropboxToken; break;
      case OUTPUT_GOOGLEDRIVE: token = googleRefreshToken; break;
      default: Debug.Log("CurrentAuthToken: no match, selection is " + fieldOutput.selected); token = null; break;
      }
      return token;
    }
  }

  public string PrinterMaker {
    get { return makerNames[fieldMaker.selected]; }
  }

  public string PrinterType {
    get { return (printerNames.Length == 0 ? string.Empty : printerNames[fieldPrinter.selected]); }
  }

  public void Open() {
    open = true;
    overlay.SetOverlay(1, transform.position.z - 1, gameObject.layer);
    Tracking.LogOpenPrintSettings();
  }

  public void Close() {
    open = false;
    overlay.HideOverlay();
    Tracking.LogClosePrintSettings();
  }

  public bool IsWebViewVisible() {
    return webViewVisible;
  }

  public void SaveSettings() {
    TryParseSize(); // Make sure that fieldSize is valid
    Dictionary<string, object> settings = new Dictionary<string, object>();
    settings["appHasStarted"] = appHasStarted;
    settings["showedPrintHelp"] = showedPrintHelp;
    settings["showedRemoteHelp"] = showedRemoteHelp;
    Dictionary<string, object> printer = new Dictionary<string, object>();
    printer["maker"] = makerNames[fieldMaker.selected];
    printer["type"] = (printerNames.Length == 0 ? string.Empty : printerNames[fieldPrinter.selected]);
    printer["size"] = new float[] { fieldSize.x, fieldSize.y, fieldSize.z };
    printer["displayUnits"] = (units == 0 ? TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS") : TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES"));
    settings["printer"] = printer;
    Dictionary<string, object> outputs = new Dictionary<string, object>();
    outputs["selected"] = OUTPUT_KEYS[fieldOutput.selected];
    Dictionary<string, int> webserver = new Dictionary<string, int>();
    webserver["port"] = fieldPort;
    outputs["localweb"] = webserver;
    outputs["localFilePath"] = (localFilePath != null ? localFilePath : string.Empty);
    Dictionary<string, string> dropboxtoken = new Dictionary<string, string>();
    dropboxtoken["username"] = (dropboxUsername != null ? dropboxUsername : string.Empty);
    dropboxtoken["token"] = (dropboxToken != null ? dropboxToken : string.Empty);
    outputs["dropbox"] = dropboxtoken;
    Dictionary<string, string> googletoken = new Dictionary<string, string>();
    googletoken["refreshToken"] = (googleRefreshToken != null ? googleRefreshToken : string.Empty);
    googletoken["username"] = (googleUsername != null ? googleUsername : string.Empty);
    outputs["googledrive"] = googletoken;
    Dictionary<string, string> autodesk123Dsession = new Dictionary<string, string>();
    autodesk123Dsession["session"] = (autodesk123DSession != null ? autodesk123DSession : string.Empty);
    autodesk123Dsession["username"] = (autodesk123DUsername != null ? autodesk123DUsername : string.Empty);
    outputs["autodesk123d"] = autodesk123Dsession;
    settings["outputs"] = outputs;
    Dictionary<string, object> ui = new Dictionary<string, object>();
    ui["musicOn"] = musicPlayer.musicOn;
    settings["ui"] = ui;

    string filepath = Path.Combine(Application.persistentDataPath, SETTINGS_FILENAME);
    string content = Json.Serialize(settings);
    try {
      StreamWriter writer = File.CreateText(filepath);
      writer.Write(content);
      writer.Close();
    }catch (Exception e){
      Debug.Log("**** Error persisting settings: " + e);
    }
    CheckLogMagicPort();
  }
  
  public void Disconnect() {
    switch (fieldOutput.selected) {
      case OUTPUT_DROPBOX:
        dropboxToken = null;
        dropboxUsername = string.Empty;
        break;
      case OUTPUT_GOOGLEDRIVE:
        googleRefreshToken = googleToken = null;
        googleUsername = string.Empty;
        break;
    }
    SaveSettings();
    SetConnectText();
  }

  public SettingsPane Instance() {
    return _instance;
  }

  public void Awake() {
    GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
    musicPlayer = managers.GetComponent<MusicPlayer>();
    this.realizer = (RealizerPane)this.realizerPane;
    _instance = this;
    DefineLocalizationForServices();
    this.fieldPort = DEFAULT_PORT;
    LoadPrinters();
    LoadSettings();

    MAX_SIZE[1] = MAX_SIZE[0] / 2.54f;
    MIN_SIZE[1] = MIN_SIZE[0] / 2.54f;

    if (urlInvoker == null) {
      Debug.Log("No url invoker set, cannot perform oauth2 authentication");
    }else{
      urlInvoker.dispatch["thingmakerdesigndropbox://oauth2#"] = DropboxOAuthHandler;
      urlInvoker.SetAuthBrokerCallback(DeliverOAuthCallback);
    }

  }

  // Additional initialization after Unity is done loading
  public override void Start() {
    this.registerForTouch = false;	// Don't handle touch down
    base.Start();
    TouchControl.AddAfter("GUIController", this);

    // Look up our UI element state from the objects in the scene
    foreach (GUIElement elem in elemSize.Keys) {
      if (elem.GetComponent<GUITexture>() != null) {
        if (elem.name.StartsWith("Fld")) {
          // Started as foreground for layout, flip to background for actual drawing
          elem.GetComponent<GUITexture>().gameObject.SetActive(false);
        }
        fields[elem.name] = elem.GetComponent<GUITexture>();
      }
      else if (elem.GetComponent<GUIText>() != null) {
        texts[elem.name] = elem.GetComponent<GUIText>();
      }
    }

    // Look up the styles and adjust the font size factor
    this.paneStyle.fontSize = (int)(this.paneStyle.fontSize * FontSizeFactor);
    this.listStyle.fontSize = (int)(this.listStyle.fontSize * FontSizeFactor);
    this.msgStyle.fontSize = (int)(this.msgStyle.fontSize * FontSizeFactor);
    this.buttonStyle.fontSize = (int)(this.buttonStyle.fontSize * FontSizeFactor);

    // Construct additional styles
    this.errorStyle = new GUIStyle(this.paneStyle);
    this.errorStyle.normal.textColor = new Color(0.8f, 0.2f, 0.2f);
    this.errorMsgStyle = new GUIStyle(this.msgStyle);
    this.errorMsgStyle.normal.textColor = this.errorStyle.normal.textColor;
    this.disabledStyle = new GUIStyle(this.paneStyle);
    this.disabledStyle.normal.textColor = new Color(0.8f, 0.8f, 0.8f);

    this.messageStyle = this.msgStyle;

    // Load the settings from any saved file
    LoadSettings();

    SaveSettings(); // Some settings will have been generated, e.g. file path.
  }

  private void DefineLocalizationForServices() {
    if (OUTPUT_DESCS == null) {
      OUTPUT_DESCS = new string[] {
        TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_WEB"),
        TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"),
        TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE")
      };  
    }

    OTHER_PRINTER = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER");
  }

  public override void Update() {
    if (SettingsPane.saveOnNextUpdate) {
      if (!appHasStarted) appHasStarted = true;
      SaveSettings();
      SettingsPane.saveOnNextUpdate = false;
    }
    if (lastOpen && !open) {
      SaveSettings();
      fieldMaker.open = false;
      fieldPrinter.open = false;

      EnableRealizerInput(true);

      message = string.Empty;
    } else if (!lastOpen && open) {
      messageStyle = msgStyle;
      SetConnectText();

      EnableRealizerInput(false);
    }
    if (pleaseHideWebView) {
      DoHideWebView();
      pleaseHideWebView = false;  // Handled it
    }
    if (open) {
      CheckNetwork();
    }
    base.Update();
  }

  private void oauthTask(string token) {
    string resultStr = token.Substring("SUCCESS:".Length);

    int outputMethod = fieldOutput.selected;

    switch (outputMethod) {
      case OUTPUT_GOOGLEDRIVE:
        GoogleOAuthCallback(resultStr);
        break;
      case OUTPUT_DROPBOX:
        int index = resultStr.IndexOf("#");
        if (index != -1 && index + 1 < resultStr.Length) {
          resultStr = resultStr.Substring(index+1);
        }  
        DropboxOAuthHandler(resultStr);
        break;
      default:
        Debug.Log("Got token but current output is: " + fieldOutput.selected);
        break;
    }
  }

  // Deliver a callback from URLInvoker
  public void DeliverOAuthCallback(string token) {
    if (token.StartsWith("SUCCESS:")) {
      // Dispatch token handling to server thread
      netThread.Start(null);
      netThread.EnqueueTask(token, (t) => {
        oauthTask((string) t);
      });
    } else {
      if (AuthHttp != null) {
        AuthHttp.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, token.Substring(6));
        AuthHttp.statusCode = -1;
        AuthReqDone = true;
      }
    }
  }

  // Handle GUI drawing and logic
  public void OnGUI() {
    if (!open) return;

    GUI.color = MeshUtils.AlphaColor(GUI.color, elemAlpha.V()*2);   // * 2 = loses twice as fast

    GUI.skin.settings.cursorColor = Color.gray;

    bool frozen = fieldPrinter.open || fieldMaker.open;  // Is a drop-down list open?
    bool selecting = (printerNames.Length == 0);  // Are we selecting custom size?

    // If a printer is selected we can copy cached size and resolution directly from fields
    if (!selecting) {
      fieldSize = printerSizes[fieldPrinter.selected];
      float factor = (units == 0 ? 1.0f : 0.39370078f);
      fieldSizeFloats[0] = fieldSize.x * factor;
      fieldSizeFloats[1] = fieldSize.y * factor;
      fieldSizeFloats[2] = fieldSize.z * factor;
      fieldSizeStr[0] = fieldSizeFloats[0].ToString("F1");
      fieldSizeStr[1] = fieldSizeFloats[1].ToString("F1");
      fieldSizeStr[2] = fieldSizeFloats[2].ToString("F1");
    } else {

      // Process the units control first
      int prevUnits = units;
      if (Button("FldUnits0", (units == 0 ? "  <i>" + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS") + "</i>" : "  " + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS")), !frozen && units == 1, buttonStyle))
        units = 0;
      if (Button("FldUnits1", (units == 1 ? " <i>" + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES") + "</i>" : " " + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES")), !frozen && units == 0, buttonStyle))
        units = 1;
      if (prevUnits != units) {
        UnitsChanged();
      }

      for (int i = 0; i < 3; i++) {
        fieldSizeStr[i] = SizeField(i, fieldSizeStr[i], !frozen, (!frozen ? paneStyle : disabledStyle));
      }

      // There may have been errors from the size fields, but the printer metrics are sticky, just hide the error
      TryParseSize();
    }

    texts["TextUnits0"].gameObject.SetActive(selecting);
    texts["TextUnits1"].gameObject.SetActive(selecting);
    texts["TextUnits2"].gameObject.SetActive(selecting);
    texts["TextHeight"].gameObject.SetActive(selecting);
    texts["TextDepth"].gameObject.SetActive(selecting);

    // Substitution values for button/label text
    string uploadStr = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_BUTTON");
    string disconnectStr = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_DISCONNECT");

    // Process the output method
    switch (fieldOutput.selected) {
      case OUTPUT_LOCALWEB:
        OnGUILocalWeb();
        break;
      case OUTPUT_DROPBOX:
        OnGUIFileService("Dropbox", ServiceAddress.Url("www.dropbox.com") + "/1/oauth2/authorize?response_type=token&disable_signup=true&client_id=DROPBOX_APP_KEY_PLACEHOLDER&redirect_uri=thingmakerdesigndropbox://oauth2#", string.Format(uploadStr, "Dropbox"), string.Format(disconnectStr, "Dropbox"));
        break;
      case OUTPUT_GOOGLEDRIVE:
        OnGUIFileService("Google Drive", ServiceAddress.Url("accounts.google.com") + "/o/oauth2/auth?response_type=code" +
            "&client_id=GOOGLE_CLIENT_ID_PLACEHOLDER" +
            "&redirect_uri=http://localhost:$$$PORT$$$" +
            "&scope=https://www.googleapis.com/auth/drive.file", string.Format(uploadStr, "Google Drive"), string.Format(disconnectStr, "Google Drive"));
        break;
    }

    // Output method drop-down control
    int prevMethod = fieldOutput.selected;
    if (Button("FldOutput", OUTPUT_DESCS[fieldOutput.selected], !fieldPrinter.open, paneStyle)) fieldOutput.open = !fieldOutput.open;
    if (DropDown("FldOutput", OUTPUT_DESCS, null, fieldOutput)) fieldOutput.open = false;
    if (prevMethod != fieldOutput.selected) {
      Tracking.LogOutputTypeSelected(OUTPUT_DESCS[fieldOutput.selected]);
      OutputTypeChanged();
    }

    // Printer maker drop-down control
    prevMethod = fieldMaker.selected;
    if (DropDown("FldPrintMaker", makerNames, null, fieldMaker)) fieldMaker.open = false;
    if (Button("FldPrintMaker", makerNames[fieldMaker.selected], true, paneStyle)) {
        fieldMaker.open = !fieldMaker.open;
        fieldPrinter.open = false;
    }
    if (prevMethod != fieldMaker.selected) {
      Tracking.LogPrinterMenuClicks(makerNames[fieldMaker.selected]);
      PrinterMakerChanged();
    }



    // Printer drop-down control
    if (!selecting) {
      if (DropDown("FldPrintName", printerNames, null, fieldPrinter)) {
        fieldPrinter.open = false;
        Tracking.LogPrinterTypeSelected(PrinterMaker, PrinterType);
      }
      if (!fieldMaker.open && printerNames.Length > 0) {
        if (Button("FldPrintName", printerNames[fieldPrinter.selected], true, paneStyle))
          fieldPrinter.open = !fieldPrinter.open;
      }
    }
  }

  private static readonly string[] _fldIndexToString = new string[] { "FldWidth", "FldDepth", "FldHeight" };

  public void OnGUILocalWeb() {
    bool frozen = fieldOutput.open || fieldPrinter.open;

    GUIStyle fldStyle = AuthHttp == null ? paneStyle : disabledStyle;
    fieldPortStr = TextField("FldPort", fieldPortStr, !frozen && !(fldStyle == disabledStyle), fldStyle);

    // Validate port number
    fieldPortStr = Regex.Replace(fieldPortStr, @"[^0-9]", string.Empty);
    if (fieldPortStr.Length > 5) { fieldPortStr = fieldPortStr.Substring(0, 5); }
    if (!int.TryParse(fieldPortStr, out this.fieldPort) || fieldPort < 1 || fieldPort > 65535) {
      this.fieldPort = DEFAULT_PORT;  // Default port
    }

    Message("WebMessageArea", message, errorMsgStyle);
  }

  public void SelectedFolderCallback(string path, bool success) {
  }
 
  public void OnGUILocalFile() {
    message = localFilePath;
    bool enabled = !fieldOutput.open && !fieldPrinter.open;
    string folderPath = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_FOLDER_PATH");
    if (Button("ConnectButton", folderPath, enabled, paneStyle)) {
    }

    Message("OauthMessageArea", message, messageStyle);
  }

  public void OnGUIFileService(string serviceName, string oauthURL, string connectStr, string disconnectStr) {
    if (AuthHttp != null) {
      if (webViewVisible) {
        HideWebView();
      }
      if (AuthReqDone) {
        if (!String.IsNullOrEmpty(CurrentAuthToken)){
          SetConnectText();
          SaveSettings();
          Tracking.LogAuthenticationSuccessful(serviceName);
        } else {
          this.message = (AuthHttp.exception != null ? String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_ERROR"), AuthHttp.exception.Message) : AuthHttp.userMsg);
          this.messageStyle = errorMsgStyle;
        }
        AuthHttp.Reset();
        AuthHttp = null;
      }
      else {
        messageStyle = msgStyle;
        message = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_COMPLETING"), serviceName);
      }
    }

    string url = oauthURL;
    bool enabled = haveNetwork && !fieldOutput.open && !fieldPrinter.open && AuthHttp == null;
    bool authenticated = !String.IsNullOrEmpty(CurrentAuthToken);
    string label = (authenticated ? disconnectStr : connectStr);
    if (!haveNetwork) {
      label = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_NOCONNECTION");
    }
    if (Button("ConnectButton", label, enabled, (AuthHttp != null ? disabledStyle : paneStyle))) {
      Disconnect();
      if (!authenticated) {
        if (fieldOutput.selected == OUTPUT_GOOGLEDRIVE) {
          int listenPort = StartOAuthServer(GoogleOAuthCallback);
          if (listenPort <= 0) {
            this.message = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_OAUTH2");
            return;
          }
          url = url.Replace("$$$PORT$$$", ""+listenPort);
        }

        // We need to detect Google's reply and also pump the webview if we're going to run Javascript for it.
        Debug.Log("Launching authentication URL: " + url);

        ShowWebView(url);
      }
    }

    Message("OauthMessageArea", message, messageStyle);
  }

  // Return the rect associated with this control that can be passed to GUI drawing functions
  public Rect FldPos(string fld) {
    Rect elem = fields[fld].pixelInset;
    elem.y = Util.screen.height - elem.y - elem.height;
    return elem;
  }

  // Output a text field at the given location
  public string TextField(string fld, string value, bool enabled, GUIStyle style) {
    if (enabled) {
      return GUI.TextField(FldPos(fld), value, style);
    } else {
      GUI.Label(FldPos(fld), value, style);
      return value;
    }
  }

  public void Message(string fld, string value, GUIStyle style) {
    GUI.Label(FldPos(fld), value, style);
  }

  // Output a size field at the given location
  public string SizeField(int fldIndex, string value, bool enabled, GUIStyle style) {
    float f = 0.0f;
    if (!float.TryParse(value, out f) || f < MIN_SIZE[units] || f > MAX_SIZE[units]) {
      style = errorStyle;
    }

    string fld = _fldIndexToString[fldIndex];

    if (enabled) {
      string oldStr = value;
      value = GUI.TextField(FldPos(fld), value, style);
      if (value != oldStr) {
        if (!float.TryParse(value, out f) || f < MIN_SIZE[units] || f > MAX_SIZE[units]) {
          fieldSizeFloats[fldIndex] = float.NaN;
        } else {
          fieldSizeFloats[fldIndex] = f;
        }
      }
    } else {
      GUI.Label(FldPos(fld), value, disabledStyle);
    }
    return value;
  }

  // Output a button at the given location
  public bool Button(string fld, string value, bool enabled, GUIStyle style) {
    if (enabled) {
      return GUI.Button(FldPos(fld), value, style);
    } else {
      GUI.Label(FldPos(fld), value, style);
      return false;
    }
  }

  // Output a drop-down list
  public bool DropDown(string fld, string[] choices, int[] codes, DropState ds) {
    bool newChoice = false;
    if (ds.open) {
      Rect rect = FldPos(fld);
      float height = rect.height;
      float choiceHeight = 1.0f * height;
      ds.rect = new Rect(rect.x, rect.y + height - 0.1f*height, rect.width, choiceHeight * choices.Length + height*0.5f);
      GUI.Box(ds.rect, (Texture) null, paneStyle);
      for (int i = 0; i < choices.Length; i++) {
        Rect choiceRect = new Rect(rect.x, rect.y + height*0.25f + (i+1)*choiceHeight, rect.width, height);
        if (GUI.Button(choiceRect, "  "+choices[i], listStyle)) {
          ds.selected = (codes != null ? codes[i] : i);
          newChoice = true;
        }
      }
    }
    return newChoice;
  }

  /// <summary>
  /// Events
  /// </summary>
  private void UnitsChanged() {
    float f = (units == 0 ? 2.54f : 0.39370078f);
    for (int i = 0; i < 3; i++) {
      if (texts.ContainsKey("TextUnits" + i)) {
        texts["TextUnits"+i].text = (units == 0 ? TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS") : TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES"));
        if (!float.IsNaN(fieldSizeFloats[i])) {
          fieldSizeFloats[i] *= f;
          fieldSizeStr[i] = fieldSizeFloats[i].ToString("F1");
        } else {
          float parsed;
          if (float.TryParse(fieldSizeStr[i], out parsed)) fieldSizeStr[i] = (parsed*f).ToString("F1");
        }
      }
    }
  }

  private void OutputTypeChanged() {
    if (fields.ContainsKey("FldPort")) {
      fields["FldPort"].transform.parent.gameObject.SetActive(fieldOutput.selected == OUTPUT_LOCALWEB);
      message = string.Empty;
      if (fieldOutput.selected == OUTPUT_LOCALWEB) {
        fieldPortStr = string.Empty + fieldPort;
      }
    }
    if (fields.ContainsKey("ConnectButton")) {
      SetConnectText();
    }
  }

  /// <summary>
  /// Utilities
  /// </summary>

  // Check for network connection every second or so
  private void CheckNetwork() {
    if (Time.time - timeLastNetCheck > 1.0f) {
      haveNetwork = (TPNetUtils.LocalIPAddress() != null);
      timeLastNetCheck = Time.time;
    }
  }

  private void SetConnectText() {
    messageStyle = msgStyle;
    string uploadAvailableMessage = String.Empty;
    uploadAvailableMessage = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_INSTRUCTIONS");
    if (fieldOutput.selected == OUTPUT_DROPBOX) {
      if (!String.IsNullOrEmpty(dropboxToken)) {
        message = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_CONNECTED"), "ThingMaker Design", TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
      } else {
        message = String.Format(uploadAvailableMessage, "ThingMaker Design", TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
      }
    } else if (fieldOutput.selected == OUTPUT_GOOGLEDRIVE) {
      if (!String.IsNullOrEmpty(googleRefreshToken)) {
        message = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_CONNECTED"), "ThingMaker Design", TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
      } else {
        message = String.Format(uploadAvailableMessage, "ThingMaker Design", TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
      }
    }
  }

  // Attempt to parse the printer size; return false on error.
  private bool TryParseSize() {
    for (int i = 0; i < 3; i++) {
      if (float.IsNaN(fieldSizeFloats[i])) return false;
    }
    float invFactor = (this.units == 0 ? 1.0f : 2.54f);
    Vector3 sz = this.fieldSize;
    sz.x = this.fieldSizeFloats[0] * invFactor;
    sz.y = this.fieldSizeFloats[1] * invFactor;
    sz.z = this.fieldSizeFloats[2] * invFactor;
    this.fieldSize = sz;
    return true;
  }

  // Load the JSON settings file from disk
  public void LoadSettings() {
    string filepath = null;
    string content = null;
    try {
      filepath = Path.Combine(Application.persistentDataPath, SETTINGS_FILENAME);
      StreamReader reader = File.OpenText(filepath);
      content = reader.ReadToEnd();
      reader.Close();
    } catch (Exception) {
      Debug.Log("Failed to read settings file  (" + filepath + "), using default settings");
      content = "{ }";
    }

    Dictionary<string, object> dict = Json.Deserialize(content) as Dictionary<string, object>;
    if (dict == null) {
      dict = new Dictionary<string, object>();
      Debug.Log("Failed to parse settings file, using default settings");
    }

    // Parse printer settings
    string selectPrinter = string.Empty;
    string selectMaker = string.Empty;
    int i = 0;
    fieldSize = Vector3.zero;
    try {
      if (dict.ContainsKey("printer")) {
        Dictionary<string, object> printer = dict["printer"] as Dictionary<string, object>;
        selectPrinter = string.Empty + GetDef<string>(printer, "type", string.Empty);
        selectMaker = string.Empty + GetDef<string>(printer, "maker", "Makerbot");
        string displayUnits = GetDef<string>(printer, "displayUnits", TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES"));
        units = (displayUnits == TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS") ? 0 : 1);
        UnitsChanged();
        if (printer.ContainsKey("size")) {
          List<object> sizes = printer["size"] as List<object>;
          if (sizes.Count == 3) {
            float invFactor = (units == 0 ? 1.0f : 0.39370078f);
            for (i = 0; i < 3; i++) {
              float f = Convert.ToSingle(sizes[i]);
              fieldSizeFloats[i] = f * invFactor;
              fieldSizeStr[i] = fieldSizeFloats[i].ToString("F1");
            }
            Vector3 sz = fieldSize;
             sz.x = fieldSizeFloats[0] / invFactor;
             sz.y = fieldSizeFloats[1] / invFactor;
             sz.z = fieldSizeFloats[2] / invFactor;
            fieldSize = sz;
          }
        }
      }
    } catch (Exception e) {
      Debug.Log("Exception parsing 'printer' settings: " + e + ", using defaults");
    }

    // Look up printer maker; use index 0 if not found
    for (i = 0; i < makerNames.Length; i++) {
      if (makerNames[i] == selectMaker) break;
    }
    fieldMaker.selected = (i < makerNames.Length ? i : 0); // index of makerNames
    PrinterMakerChanged();  // populate printer info

    // Look up printer model; use index 0 if not found
    fieldPrinter.selected = (i < printerNames.Length ? i : 0); // set default to index of 0
    for (i = 0; i < printerNames.Length; i++) {
      if (printerNames[i] == selectPrinter) break;
    }
    fieldPrinter.selected = (i < printerNames.Length ? i : 0);  // if a printer is found, set index to the printer

    // Parse output-methods settings
    System.Object outputMethod = null;
    try {
      if (dict.ContainsKey("outputs")) {
        Dictionary<string, object> outputs = dict["outputs"] as Dictionary<string, object>;
        outputMethod = GetDef(outputs, "selected", "localweb");
        if (outputs.ContainsKey("localweb")) {
          Dictionary<string, object> localweb = outputs["localweb"] as Dictionary<string, object>;
          fieldPort = GetDef<int>(localweb, "port", DEFAULT_PORT);
        }
        if (outputs.ContainsKey("localFilePath")) {
          localFilePath = outputs["localFilePath"] as string;
        }
        if (outputs.ContainsKey("dropbox")) {
          Dictionary<string, object> dropboxtoken = outputs["dropbox"] as Dictionary<string, object>;
          dropboxUsername = string.Empty + GetDefBlank(dropboxtoken, "username", null);
          dropboxToken = string.Empty + GetDefBlank(dropboxtoken, "token", null);
        }
        if (outputs.ContainsKey("googledrive")) {
          Dictionary<string, object> googletoken = outputs["googledrive"] as Dictionary<string, object>;
          googleRefreshToken = string.Empty + GetDefBlank(googletoken, "refreshToken", null);
          googleUsername = string.Empty + GetDefBlank(googletoken, "username", null);
        }
        if (outputs.ContainsKey("autodesk123d")) {
          Dictionary<string, object> autodesk123Dsession = outputs["autodesk123d"] as Dictionary<string, object>;
          autodesk123DSession = string.Empty + GetDefBlank(autodesk123Dsession, "session", null);
          autodesk123DUsername = string.Empty + GetDefBlank(autodesk123Dsession, "username", null);
        }
      }
    } catch (Exception e) {
      Debug.Log("Exception parsing 'outputs' settings: " + e + ", using defaults");
    }

    // Parse UI settings
    try {
      if (dict.ContainsKey("ui")) {
        Dictionary<string, object> ui = dict["ui"] as Dictionary<string, object>;
        musicPlayer.musicOn = GetDef<bool>(ui, "musicOn", true);
      } else {
        musicPlayer.musicOn = true; // Default
      }
    } catch (Exception e) {
      Debug.Log("Exception parsing 'ui' settings: " + e + ", using defaults");
    }
    try {
      appHasStarted = GetDef<bool>(dict, "appHasStarted", false);
    } catch (Exception e) {
      Debug.Log("Exception parsing 'appHasStarted' settings: " + e);
    }
    try {
      showedPrintHelp = GetDef<bool>(dict, "showedPrintHelp", false);
    } catch (Exception e) {
      Debug.Log("Exception parsing 'showedPrintHelp' settings: " + e);
    }
    try {
      showedRemoteHelp = GetDef<bool>(dict, "showedRemoteHelp", false);
    } catch (Exception e) {
      Debug.Log("Exception parsing 'showedRemoteHelp' settings: " + e);
    }

    for (i = 0; i < OUTPUT_KEYS.Length; i++) {
      if (OUTPUT_KEYS[i] == (string) outputMethod) break;
    }
    fieldOutput.selected = (i < OUTPUT_KEYS.Length ? i : 0);

    CheckLogMagicPort();

    OutputTypeChanged();
  }

  // Enable or disable remote log uploading
  private void CheckLogMagicPort() {
    if (fieldPort == LOG_MAGICPORT) {
      if (remoteLogger == null) {
        remoteLogger = new RemoteLogger();
        remoteLogger.Start();
        Debug.Log("Log upload enabled");
      }
    } else if (remoteLogger != null) {
      remoteLogger.Stop();
      remoteLogger = null;
      Debug.Log("Disabled remote logger");
    }
  }

  // Load the printers from the instructions file
  public void LoadPrinters() {
    try {
      TextAsset printerFile = Resources.Load<TextAsset>("Info/PrinterTypes.json");
      if (printerFile == null) throw new Exception("Failed to read PrinterTypes.json");

      StreamReader reader = new StreamReader(new MemoryStream(printerFile.bytes));
      string printerText = reader.ReadToEnd();
      reader.Close();

      List<Json.EntryInfo> metadataList = new List<Json.EntryInfo>();
      Dictionary<string, object> rootDict = Json.Deserialize(printerText, metadataList) as Dictionary<string, object>;

      List<string> names = new List<string>();
      makerPrinters = new Dictionary<string, Dictionary<string, object>[]>();
      for (int mdi = 0; mdi < metadataList.Count; mdi++) {
        if (metadataList[mdi].parent == rootDict) {
          string maker = metadataList[mdi].key;
          names.Add(maker);
          Dictionary<string, object> printerDict = metadataList[mdi].value as Dictionary<string, object>;
          List<Dictionary<string, object>> printers = new List<Dictionary<string, object>>();
          for (int j = 0; j < metadataList.Count; j++) {
            if (metadataList[j].parent == printerDict) {
              string printer = metadataList[j].key;
              Dictionary<string, object> entry = (Dictionary<string, object>) printerDict[printer];
              entry["name"] = printer;
              printers.Add(entry);
            }
          }
          makerPrinters[maker] = printers.ToArray();
        }
      }
      names.Add(string.Empty + OTHER_PRINTER);
      makerNames = names.ToArray();
    } catch (Exception e) {
      Debug.Log("Failed to read or parse PrinterTypes.json  (" + e + "), no printers will be available");
      makerNames = new string[] { string.Empty + OTHER_PRINTER };
      makerPrinters = new Dictionary<string, Dictionary<string, object>[]>();
    }
  }

  // Update printer metadata after printer drop-down menu has been changed and closed
  private void PrinterMakerChanged() {
    string selectMaker = makerNames[fieldMaker.selected];
    int count = 0;
    if (selectMaker != (string) OTHER_PRINTER) {
      count = makerPrinters[selectMaker].Length;
    }
    printerNames = new string[count];
    printerSizes = new Vector3[count];
    printerTimeFactors = new float[count];

    for (int i = 0; i < count; i++) {
      Dictionary<string, object> p = makerPrinters[selectMaker][i];
      printerNames[i] = string.Empty + p["name"];
      List<System.Object> sz = (List<System.Object>) p["size"];
      printerSizes[i] = new Vector3(Convert.ToSingle(sz[0]), Convert.ToSingle(sz[1]), Convert.ToSingle(sz[2]));
      printerTimeFactors[i] = Convert.ToSingle(p["timeFactor"]);
    }
    fieldPrinter.selected = 0;
  }

  // Use a def from a JSON structure, coercing it to its supposedly intended type. Use specified default value if not found.
  private static T GetDef<T> (Dictionary<string, object> dict, string name, object def) where T : IConvertible {
    return (T) Convert.ChangeType((dict.ContainsKey(name) ? dict[name] : def), typeof(T));
  }

  // Use the default value if the item may be blank
  private static object GetDef(Dictionary<string, object> dict, string name, object def) {
    return (dict.ContainsKey(name) ? dict[name] : def);
  }
  private static object GetDefBlank (Dictionary<string, object> dict, string name, object def) {
    if (!dict.ContainsKey(name)) return def;
    object val = dict[name];
    if (val.GetType() == typeof(string) && (string)val == string.Empty) return def;
    return val;
  }

  /// <summary>
  /// Coherence handlers
  /// </summary>

  public override bool Touch(Finger finger, int catchOrder) {
    if (catchOrder > 0) return false;   // We don't want deep touches
    if (webViewVisible) {
      if (webViewRect.Contains(finger.position)) {
        return true; // Ignore touch, web view is handling it
      } else {
        HideWebView();
        return true; // Synthesize something so towers will be dropped
      }
    } else {
      return open;    // If we're closed, return false to allow touch to be seen by other controllers
    }
  }

  // We ignore any motion we see.
  public override bool Move(Finger finger, int catchOrder) {
    return true;
  }

  // Fingers that are stationary are still moves
  public override bool Stationary(Finger finger, int catchOrder) {
    return true;
  }

  // Finger is no longer down
  public override bool End(Finger finger, int catchOrder){
    if (enabled && open && lastOpen) {
      if (!GetComponent<GUITexture>().HitTest(finger.position) || CloseButton.HitTest(finger.position)) {
        if (!fieldPrinter.HitTest(finger.position) && !fieldOutput.HitTest(finger.position)){
          // Finger has lifted, turn off settings pane
          Close();
          return true;
        }        
      }
    }
    return true;
  } 

  // When realizer turned off, disable hugely time-consuming inputs too like shadows, mesh inputs, post-processing.
  private void EnableRealizerInput(bool enable) {
    if (realizer != null) realizer.EnableInput = enable;
  }

  /// <summary>
  /// Oauth authorization callbacks
  /// </summary>

  private void DropboxOAuthHandler(string paramString) {
    HideWebView();  // May have been shown to prompt for authorization

    AuthHttp = new Http();
    AuthReqDone = false;

    Dictionary<string, string> args = TPNetUtils.ParseURLParameters(paramString);

    if (!args.ContainsKey("access_token")) {
      if (args.ContainsKey("error")) {
        if (args["error"] == "access_denied") {
          AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CHOOSE_CONNECT"), "ThingMaker Design", TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
        } else if (args.ContainsKey("error_description")) { 
          AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"), WWW.UnEscapeURL(args["error_description"]));
        } else {
          AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
        }
      } else {
        AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"), TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_NO_TOKEN"));
      }
      AuthHttp.statusCode = -1;
      AuthReqDone = true;
      return;
    }

    dropboxToken = TPNetUtils.Muddle(args["access_token"], true);
    dropboxUsername = "(Unknown)";

    try {
      Debug.Log("Making DB account info request");
      Dictionary<string, object> dict = TPNetUtils.JSONRequest(ServiceAddress.Connect(this.AuthHttp, "www.dropbox.com", 20000),
          "GET /1/account/info HTTP/1.1\r\n" +
          "User-Agent: ThingMaker Design App\r\n" +
          "Host: www.dropbox.com\r\n" +
          "Connection: close\r\n" +
          "Authorization: Bearer " + TPNetUtils.Muddle(dropboxToken, false) + "\r\n\r\n", MAX_RESPONSE);
      Debug.Log("Got DB info reply? " + (dict != null) + AuthHttp.Status(" (", ").", "."));
      if (dict != null && this.AuthHttp.statusCode == 200) {
        Debug.Log("Got success reply, extracting name");
        if (dict.ContainsKey("display_name")) {
          dropboxUsername = string.Empty + dict["display_name"];
          Debug.Log("Got DB name: " + dropboxUsername);
        } else {
          Debug.Log("Unexpected: no user name in account info reply");
        }
      }
    } catch (Exception argh) {
      Debug.Log("Exception during Dropbox oauth: " + argh);
    }
    AuthReqDone = true;
  }

  private void GoogleOAuthCallback(string url) {
    HideWebView();  // May have been shown to prompt for authorization

    AuthHttp = new Http(); // Start by doing what dropbox does
    AuthReqDone = false;

    // Parse out the URL parameters. Should have either error or code parameter.
    int i = url.IndexOf("/?");
    if (i == -1) {
      AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_MALFORMED"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"), url);
      AuthHttp.statusCode = -1;
      AuthReqDone = true;
      return;
    }
    string paramStr = url.Substring(i+2);
    Debug.Log("Got Google callback parameters");
    Dictionary<string, string> args = TPNetUtils.ParseURLParameters(paramStr);
    if (args.ContainsKey("error")) {
      if (args["error"] == "access_denied") {
        Debug.Log("Access denied");
        AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CHOOSE_CONNECT"), "ThingMaker Design", TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
      } else {
        AuthHttp.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, args["error"]);
      }
      AuthHttp.statusCode = -1;
      AuthReqDone = true;
      return;
    } else if (!args.ContainsKey("code")) {
      AuthHttp.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"), TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_NO_CODE"));
      AuthHttp.statusCode = -1;
      AuthReqDone = true;
      return;
    }
    string redirect_uri = "http://localhost:" + oauthServer.ListeningPort();

    // We have a code; we can exchange it for an access token and then retrieve the user's name.
    // First off, exchange code for tokens.
    try {
      string postData = "code=" + args["code"] +
        "&client_id=GOOGLE_CLIENT_ID_PLACEHOLDER" +
        "&client_secret=" + TPNetUtils.Muddle("GOOGLE_CLIENT_SECRET_PLACEHOLDER", false) +
        "&redirect_uri=" + redirect_uri +
        "&grant_type=authorization_code";

      Dictionary<string, object> dict = TPNetUtils.RESTRequest(ServiceAddress.Connect(this.AuthHttp, "accounts.google.com", 20000),
        "POST /o/oauth2/token HTTP/1.1\r\n" +
        "User-Agent: ThingMaker Design App\r\n" +
        "Host: accounts.google.com\r\n" +
        "Content-Type: application/x-www-form-urlencoded\r\n\r\n",
        postData, MAX_RESPONSE);
      Debug.Log("Got GD token reply? " + (dict != null) + ", status: " + AuthHttp.statusCode);

      string accessToken = null;
      string refreshToken = null;
      if (dict != null && this.AuthHttp.statusCode == 200) {
        if (!dict.ContainsKey("access_token") || !dict.ContainsKey("refresh_token")) {
          throw new Exception("Authentication reply is missing 'access_token' or 'refresh_token' parameter");
        }
        accessToken = TPNetUtils.Muddle(string.Empty + dict["access_token"], true);
        refreshToken = TPNetUtils.Muddle(string.Empty + dict["refresh_token"], true);
      } else {
        Debug.Log("Google code for token exchange failed" + AuthHttp.Status(" (", ").", "."));
        AuthHttp.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, AuthHttp.Status(" (", ").", "."));
        AuthReqDone = true;
        return;
      }
      googleToken = accessToken;  // Transient, just used during this session
      googleRefreshToken = refreshToken;
      googleUsername = "(Anonymous User)";

      // Got access token, look up the account info; reconnect if the first connection was closed.
      if (this.AuthHttp.connection == null) ServiceAddress.Connect(this.AuthHttp, "www.googleapis.com", 20000);

      dict = TPNetUtils.RESTRequest(this.AuthHttp,
          "GET /drive/v2/about HTTP/1.1\r\n" +
          "User-Agent: ThingMaker Design App\r\n" +
          "Host: www.googleapis.com\r\n" +
          "Authorization: Bearer " + TPNetUtils.Muddle(googleToken, false) + "\r\n\r\n", MAX_RESPONSE);

      Debug.Log("Got GD about reply? " + (dict != null) + ", status: " + AuthHttp.statusCode);

      if (dict != null && AuthHttp.statusCode == 200 && dict.ContainsKey("user")) {
        Dictionary<string, object> userDict = dict["user"] as Dictionary<string, object>;
        if (userDict.ContainsKey("displayName")) {
          googleUsername = string.Empty + userDict["displayName"];
        }
      }
    } catch (Exception e) {
      this.AuthHttp.exception = e;
      this.AuthHttp.statusCode = -1;
      this.AuthHttp.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_CONNECT"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
      Debug.Log("Exception during Google Drive connection: " + e);
    }
    AuthReqDone = true;
  }

  // Establish an OAuth server with provided callback. Returns port number,
  // or -1 if the oauth server is unavailable
  private int StartOAuthServer(Action<string> callback) {
    if (oauthServer == null) {
      oauthServer = this.GetComponent<OAuthServer>();
      if (oauthServer == null) {
        Debug.Log("No OAuthServer Component on SettingsPane, cannot perform authentication");
        return -1;
      }
    }
    oauthServer.StopServer(true);
    if (!oauthServer.StartServer(callback, 1)) {
      oauthServer = null;
      return -1;
    }
    return oauthServer.ListeningPort();
  }

  private void ShowWebView(string url) {
    // Calculate dialog position
    float f = 0.17f;
    int xOffsetForScreenSize = 0;
    int yOffsetForScreenSize = 0;
    if (Screen.width == 960 && Screen.height == 640) {       // 960x640     iPhone 4s   16:10.7519029 4
      xOffsetForScreenSize = -280;
      yOffsetForScreenSize = -520;
    } else if (Screen.width == 1136 && Screen.height == 640) { // 1136x640    iPhone 5    16:9.0634146 5 
      xOffsetForScreenSize = -310;
      yOffsetForScreenSize = -520;
    }else if (Screen.width == 1334 && Screen.height == 750) { // 1334x750    iPhone 6    16:9.03
      xOffsetForScreenSize = -350;
      yOffsetForScreenSize = -650;
    } else if (Screen.width == 1920 && Screen.height == 1080) { // 1920x1080   iPhone 6 plus   16:9.01
      f = 0.37f;
      xOffsetForScreenSize = 350;
      yOffsetForScreenSize = -750;
    } else if (Screen.width == 1024 && Screen.height == 768) { // 1024x768   iPad   4:3.09244
      f = 0.25f;
      xOffsetForScreenSize = 0;
      yOffsetForScreenSize = -300;
    } else if (Screen.width == 2048 && Screen.height == 1536) { // 2048x1536   iPad  4:3.09244
      f = 0.2f;
      xOffsetForScreenSize = -20;
      yOffsetForScreenSize = -550;
    }
    Rect ds = this.paneOpenRect;
    webViewRect = new Rect(ds.x*(1.0f-f) * (Screen.width + xOffsetForScreenSize), ds.y*(1.0f-f) * (Screen.height + yOffsetForScreenSize), ds.width*(1.0f + f) * Screen.width, ds.height*(1.0f + f) * Screen.height);

    // Google Drive is shown in the in-app web view, other services in the system browser.
    if (fieldOutput.selected == OUTPUT_GOOGLEDRIVE) {
      webViewVisible = true;
      LoadFromText(url);
    } else {
      Application.OpenURL(url);
    }
  }

  public void OnApplicationPause() {
    SaveSettings();
  }

  public void LoadFromText(String htmlText) {
    if (m_webView == null) {
      CreateWebView();
    }
      
    m_webView.toolBarShow = true;
    m_webView.url = htmlText;
    m_webView.Load();
    m_webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
  }

  private bool WebViewClosing(UniWebView webView) {
    HideWebView();
    return true;
  }

  private void CreateWebView() {
    GameObject wvgo = GameObject.Find("WebView");
    if (wvgo == null) {
      wvgo = new GameObject("WebView");
    }
    m_webView = wvgo.AddComponent<UniWebView>();
    m_webView.OnWebViewShouldClose += WebViewClosing;
  }

  public void DoHideWebView() {
    if (m_webView != null) {
      m_webView.HideToolBar(true);
      m_webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
    }
    webViewVisible = false;
  }
  
  public void OnApplicationQuit() {
    SaveSettings();
  }

  public void HideWebView() {
    // It turned out that calling the web view's Hide method from the object's TouchReceiver was
    // unstable. So it is deferred until the next Update.
    pleaseHideWebView = true;
  }

  [System.Serializable]
  public class DropState {
    public int selected = 0;  // Selected output method
    public bool open = false;  // Is the list open or closed?
    public Rect rect = new Rect(0,0,0,0); // GUI rectangle currently covered by this drop-down

    public bool HitTest(Vector2 pt) {
      return open && rect.Contains(pt);
    }
  }

  private UniWebView m_webView;

  // Properties

  public string[] MakerNames {
    get { return makerNames; }
  }

  public Dictionary<string, Dictionary<string, object>[]> MakerPrinters {
    get { return makerPrinters; }
  }


}
