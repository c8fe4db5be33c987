using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Inventory = Inv.Inventory;
using Part = TelretorData.Part;
using UnityEngine;

//
// RealizerPane lays out the active bot's parts on build plates for 3D printing
// and hands the plates to the selected output (download, Dropbox, Google Drive).

public class RealizerPane : Controller
{
    //
    // Public data
    //

    // settings
    public bool            open = false;            // If true, the realizer pane is open, otherwise it should be closed.
    public bool            splitByColor = false;    // If true, split the plates per material type, if false, it includes all parts
    public Vector2         plateDimensions = new Vector2(100f, 100f); // printable plate dimensions, default: 100mm x 100mm
    public int             partSize = 1;            // Index into Const.PART_SIZES
    public float           partScale = 1f;          // vertical spacing scale in Ferris wheel

    public float           plateHeightMargin = 10f; // Distance between stacked plates in Ferris wheel (mm, adjusted for the wheel's actual size)
    public float           plateHeightFactor = 0.5f; // Distance between stacked plates in Ferris wheel (part height is multiplied by this)

    public FerrisWheel     ferrisWheel = null;      // Floating parts go here before being transmitted to the printer
    public Vector3         ferrisMakePos;           // How far the ferris wheel moves down when Make! mode is entered

    public Color           failPlateColor = Color.red; // Color of plates holding parts that don't fit
    public float           plateAnimLen = 0.5f;     // How long plates take to fly into the wheel

    public float           flyDistance = 2.0f;      // How far from the ferris wheel parts drop out of the bot/elevator

    private readonly Vector3 botPosLocal = new Vector3(2.0f, 3.0f, 0.0f); // Position of the bot when parts are in the Ferris wheel

    public Material        partMaterial = null;     // the translucent material to use for inactive parts
    public Material        plateMaterial = null;    // the material to use for the print plates on which parts will be printed
    public float           fadeTime = 0.4f;         // the amount of time (seconds) it takes for parts to fade in/out
    public float           botAlpha = 0.3f;         // Alpha (transparency) of the bot in settings mode

    public SettingsPane    settings = null;         // settings pane - for connecting to printers
    public GameObject      skyboxCamera = null;     // used when taking a screenshot of the realizer
    public Texture         makeButtonGrayed = null; // used when no plate exists to print

    public bool            enableInput = true;      // Can make put/pull parts via touch, can be used to disable it, such as in tutorial

    public PrintColorSet   colorSet = null;         // tells the Settings pane and anyone else what color set should be used for online printing


    // private/internal data
    private int            lastServerPort = -1;

    private float          plateSize = 1f;          // x and z dim for the plate in world space

    public ModDrawerRoot   modDrawerRoot;  // reference to the Mod Drawer

    private float          plateScaleAvg = 1f;      // average of plate x and y scales

    private bool           HasEqualColourParts;
    [SerializeField] private GameObject printModeHelp = null;
    private bool          showedPrintHelp = false;

    private int           numPieces;

    private BotControl    currentBotControl;     // the last bot active when Realizer is opened, cached for efficiency
    private GameObject    currentBot;

    private GUIAudio       guiAudio;

    private Transform      bot;                      // The "bot"
    private Curve          botPosCurve = null;       // control whether the realizer moves the bot (in and out of the workspace)
    private SphericalInterpol botRotCurve = null;    //  if neither of these is on, the bot remains in the editing position, role (pitch, yaw) is faded to 0
    private Vector3        botOrgPos;                // where the bot was when entering printing mode
    private Quaternion     botOrgRot;                // how the bot was rotated when entering printing mode

    private Camera         editorCamera;   // SE camera - bot lives here (for now)
    private StateControl   appState;       // the app state object

    private HttpRequestHandler httpRequestHandler = null; // The delegate we will use to process HTTP requests
    private SimplePool uploadThreads = new SimplePool(1);

    private Telretor.SprueManager sprueMgr = null;
    public GameObject sprueUIPrefab;
    private GameObject sprueUI = null;

    private Hasher        stateHash;             // detects changes in the settings that require a new layout
    private bool          openState;             // whether the pane is actually open (open is the requested state)

    // most important field, used to generate all parts of the UI
    private Transform[]   parts = null;          // float form of the bot's parts
    private PiecePlace[]  placements = null;     // part placement information - corresponds 1-1 with the bot and float part collections
    private PartAnim[]    anims = null;          // helper data structure for part movement animation

    private Transform[]   botParts = null;       // the part in the bot itself
    private string[]      materials = null;      // the material color names (strings in parenthesis) for each part
    private GeomFileEntry[] geoms = null;        // Geometry generation tasks
    private float[]       printWeight = null;    // Printed weight
    private float[]       printTime = null;      // Printing time in seconds
    private float[]       dispComplexity = null; // Multiplier for time and weight estimate based on % displacement between Min and Max
    private float[]       baseAreas = null;      // precomputed surface areas for the parts at 100% scaling
    private float[]       baseVolumes = null;    // precomputed volumes for the parts at 100% scaling

	private List<PiecePlace[]> layout = null;    // layout information (piece placement on plates)
    private bool          layoutChanged = false; // our cached layout was updated; used when we're in Dropbox/GDrive mode to know to re-upload

    private float         totalTime = 0f;                 // Total printing time
    private float         totalWeight = 0f;               // Total printing weight
    private float         totalArea = 0f;                 // Total model area (after scaling)
    private float         totalVolume = 0f;               // Total model volume (after scaling)
    private float         totalMaterial = 0f;             // Total material estimate for cost calc (after scaling)

    // Make! mode state
    private bool          makeMode;                // true while plates are being downloaded/uploaded
    private int           makeOutputType;          // 0 = download, 1 = Dropbox, 2 = Google Drive
    private bool          closedInMake;            // the pane was closed while in Make! mode
    private int           raycastIgnore;           // layer mask for picking parts
    private float         timeLastClosed;          // when the pane was last closed
    private float         timeCancelBegan;         // when a pending upload cancellation started

    // Panel data
    private int           numFailPlates = 0;       // # of plates that fail in terms of not having enough space
    private Color         goodPlateColor;          // valid plate color
    private Vector3       lastPrinterSize;

    // Cached UI object data
    private GameObject    protoPlate = null;       // the original plate from which the wheel's plates are instantiated
    private Curve         ferrisPosCurve = null;
    private Vector3        ferrisTweakPos;
    private float         ferrisOrgHeight = 0f;
    private float         ferrisOrgDepth;
    private Vector3       ferrisOrgPos;

    private SlidePane     layoutPane;
    public  SlidePane     downloadPane;
    public  SlidePane     uploadPane;
    private GUITexture    makeButton;
    private GUITexture    SplitByColourButton;
    private GUITexture    cancelDownloadButton;
    private GUITexture    cancelUploadButton;
    private Rect          makeButtonRect;
    private Texture       makeButtonImage;
    private Texture       doneUploadTexture;
    private Texture       cancelUploadTexture;
    private GUIText       timeField;
    private GUIText       weightField;
    private Rect          cancelButtonRect;
    private bool          buttonRectsValid;
    private RectInterpol  moveButtonCurve;

    // Upload mode
    private BaseUploader  uploader = null;       // the object that does uploads (files)
    private Http          http = null;

    /// for the outside world, the number placed
    public int NumPlaced
    {
        get
        {
            int placed = 0;
            for (int i = 0; i < placements.Length; i++)
            {
                if (!placements[i].omit)
                {
                    placed++;
                }
            }

            return placed;
        }
    }

    public float TotalVolume
    {
        get { return totalVolume; }
    }

    public bool EnableInput
    {
        get { return enableInput; }
        set
        {
            enableInput = value;
            if (ferrisWheel != null)
            {
                ferrisWheel.enableInput = value;
            }
        }
    }

    bool uploadDone = false;
    bool savingDone = false;
    bool savingLocally = false;
    string savingToPath = string.Empty;

    //
    // Storage for Google OAuth tokens
    //
    string googleToken;
    string googleRootFolderID;
    
    //
    // Storage for Autodesk OAuth tokens
    //
    private string autodeskSparkToken;
    
    // The last token used to connect with the PK service
    private string latestToken = String.Empty;

    //
    // Methods
    //
    
    private void InitPartCollections(List<PartControl> botPartsList, bool makeClones)
    {
        for (var i = 0; i < numPieces; ++i)
        {
            var botPart = botPartsList[i];
            var botPartXform = botPart.transform;
            botParts[i] = botPartXform;

            if (botPartXform.parent != bot)
            {
                Debug.Log("Realizer Open() failed: bot part " + botPart.name + " not a child of top-level bot");
                continue;
            }

            // find the part's mesh
            GameObject botMeshPart = botPart.gameObject.GetMeshFilterChild();
            if (botMeshPart == null)
            {
                Debug.Log("Realizer Open() failed: neither bot part " + botPart.name + " nor its descendants have a MeshFilter");
                continue;
            }

            var isBatchedAndSingular = (botPart.GetComponent<Telretor.CompoundPart>() == null);
            
            // make a clone of the bot part to put into the group
            GameObject clone = null;
            if (makeClones)
            {
                if (isBatchedAndSingular)
                {
                    clone = CopyPart(botPart.gameObject);
                }
                else
                {
                    // We need to create a single clone with an instantiated material.
                    // If we're printing this part with the wrong colour, people will have a bad time.
                    var botPartMat = botPart.Material;
                    var animMaterialClone = UnityEngine.Object.Instantiate(botPartMat);

                    var geomClone = Inventory.global.GetPartObject(placements[i].partID);
                    clone = CopyPart(geomClone.gameObject);

                    var animRenderers = clone.GetComponentsInChildren<MeshRenderer>(true);
                    foreach (MeshRenderer r in animRenderers)
                    {
                        var mats = r.materials;
                        for (int j=0; j<mats.Length; ++j ) 
                        {
                            mats[j] = animMaterialClone;
                        }

                        r.materials = mats;
                    }
                }

                parts[i] = clone.transform;
                botPart.buildPlateClone = clone.transform.gameObject;
            }
            else
            {
                parts[i] = null;
                botPart.buildPlateClone = null;
            }

            // the part's displacement mesh
            Displacer displacer = botMeshPart.GetComponent<Displacer>();
            if (displacer != null)
            {
                printWeight[i] = displacer.weight;
                var hours = Mathf.Floor(displacer.time);
                var newMins = (displacer.time - hours) * 100;
                printTime[i] = hours * 60 * 60 + newMins * 60;
            }
            dispComplexity[i] = DisplacementComplexity(displacer);

            // animation bits

            // start, end location
            Vector3 botPos = bot.InverseTransformPoint(botMeshPart.transform.position);
            Quaternion botRot = (Quaternion.Inverse(bot.rotation) * botMeshPart.transform.rotation);

            // build this up with data
            PartAnim a = new PartAnim();
            a.flyCurve = new FlyBetweenCurve(bot, botPos, bot, botPos, botMeshPart.transform.position, botRot, botRot, 0f, 0f);
            a.flyCurve.timeWarp = Interpol.SineSlowStartEnd;
            a.partScaler = new LinearInterpol(Const.PART_SIZES[partSize]);
            a.partFader = new AlphaFader(clone, partMaterial, new LinearInterpol(0.0f), null);    // Ferris wheel part initially invisible
            a.botFader = new AlphaFader(botPart.gameObject, partMaterial, new LinearInterpol(1.0f), null); // bot part initially visible
            a.botScaler = new Pulser(1.0f, 1.2f, 0.2f);
            a.toCoords = a.fromCoords = bot;        
            anims[i] = a;
		}
	}

    // move the bot to its position (a private position in 3D space,
    //                                off to one side of the camera viewpoint in the editor SE)
    private void MoveBot()
    {
        Vector3 p = botPosLocal;
        float  ar = Mathf.Max(1.0f, ((1.0f) * Util.screen.width / Util.screen.height) / 1.33333333333333333333f);
               p.z -= (ar - 1.0f) * 3.0f;   // if we're a wider screen push the bot back to keep it near a fixed area

        botPosCurve = new LinearInterpol(bot.position, p, plateAnimLen * 1.2f);
        botRotCurve = new SphericalInterpol(bot.rotation, Quaternion.identity, plateAnimLen * 1.2f);

        botPosCurve.timeWarp = Interpol.SineSlowStartEnd;
        botRotCurve.timeWarp = Interpol.SineSlowStartEnd;
    }

    //
    // One-time initial work when Realizer (printing) mode is entered via the Realizer button.
    //
    // Assumptions
    //   *ferrisWheel* holds the PlateWheel
    //   *protoPlate* holds the PlateCar object on which every plate is based
    //   *bot* has been set to the active bot, and its part colliders are visible and up-to-date

    public void Open()
    {
        if (openState)
            return;

        Tracking.LogEnterPrintView();

        // unhighlight any/all highlighted object in the realizer mode (to avoid orange hightlights in print/thumbnails)
        this.currentBotControl.UnHighlightAll(true);

        // if we are on a high DPI device and zoomed in, hide the exact integer counts of reasons so as not to "scare" people.
        TPNetUtils.STATUSCODES_ONLY = this.layoutPane.GetPhysicalScaling() >= 1.5f;

        if (makeMode)
        {
            for (int i = 0; i < anims.Length; ++i)
            {
                anims[i].botFader.alphaCurve.Set(0.0f, fadeTime);
                anims[i].partFader.alphaCurve.Set(placements[i].omit ? 0.0f : 1.0f, fadeTime);
            }

            ferrisWheel.gameObject.SetActive(true);         // enable wheel mesh (and rotation)
            layoutPane.open = true;
            if (makeOutputType == SettingsPane.OUTPUT_LOCALWEB)
            {
                downloadPane.open = true;
            }
            else
            {
                uploadPane.open = true;
            }
            this.openState = open = true;           // set this flag after fiddling with UI objects otherwise we reentrantly call Open()
        }
        else
        {
            ResetParts();

            if(currentBot == null)
            {
                Debug.Log("No active bot, not opening");
                return;
            }

            BotControl bc = currentBot.GetComponent<BotControl>();
            if(bc.parts.Count == 0)
            {
                this.open = false;
                return;
            }

            //
            // print mode entry: animate plates when we enter print mode
            //

            ferrisPosCurve.Set(ferrisTweakPos, fadeTime);

            //
            // Here is where we grab the bot and its parts when we enter Print mode.
            // We need to copy each part, since the ferris car objects also become part parents
            // to the copys.
            //

            // first gather the character canonical data, and the bot parts themselves
            List<PartControl> botPartsList = bc.parts; // what we're printing are the cached parts, which aren't parented to the bot at this point
            List<Part>        struct0      = FileControl.GetStructureFromGuid(bc.ModelID).Parts;
            List<Part>        struct1      = FilterOutFloating(struct0);
            if(botPartsList.Count != struct1.Count)
            {
                Debug.Log("Bot and structs have different lengths (" + botPartsList.Count + " vs " + struct1.Count);
                return;
            }

	        bot = bc.transform;
            botOrgPos = botPosCurve == null ? bot.position : botPosCurve.VVector3(float.PositiveInfinity);
            botOrgRot = botRotCurve == null ? bot.rotation : botRotCurve.VQuaternion(float.PositiveInfinity);

            this.MoveBot();

            ReadStructureData(struct1);

            numPieces = botPartsList.Count;

            // allocate space
            botParts = new Transform[numPieces];
            parts    = new Transform[numPieces];
            anims    = new PartAnim[numPieces];
            printWeight = new float[numPieces];
            printTime = new float[numPieces];
            dispComplexity = new float[numPieces];

            InitPartCollections(botPartsList, true);

            // now that the parts are instantiated, compute base areas and volumes
            // these are un-scaled quantities
            ComputeBaseAreasAndVolumes();

            UpdateTotalVolume();

            //
            // UI calcs
            //

            // make sure button sizing is valid so it can be hidden/shown during
            // download and print operations
            if (!buttonRectsValid)
            {
                makeButtonRect = makeButton.pixelInset;
                cancelButtonRect = cancelDownloadButton.pixelInset;
                buttonRectsValid = true;
            }

            HasEqualColourParts = materials.Skip(1).All(s => string.Equals(materials[0], s, StringComparison.InvariantCultureIgnoreCase));
            SetSplitByColor(!HasEqualColourParts);

            openState = open = true;            // set this flag after fiddling with UI objects otherwise we reentrantly call Open()

            layoutPane.open = true;
            layoutPane.gameObject.SetActive(true);

            UpdatePlateDimensions();

            timeField = layoutPane.GetComponentByName<GUIText>("TimeText");
            weightField = layoutPane.GetComponentByName<GUIText>("WeightText");

            makeButton.gameObject.SetActive(true);

            // Changing these globals will affect the Ferris Wheel
            stateHash.Bump();

            SetPartSize(partSize);
            PropagateNewSize();

            Inventory.global.Timeout(5);

            if (!showedPrintHelp)
            {
                printModeHelp.SetActive(true);
                this.showedPrintHelp = true;
                this.settings.showedPrintHelp = true;
                Tracking.LogLocalPrintHelpShown();
            }
        }
    }

    public void HideSprueUI()
    {
        if (sprueMgr != null)
        {
            ferrisWheel.gameObject.SetActive(true);
            for (int i = 0; i < currentBot.transform.childCount; ++i)
            {
                currentBot.transform.GetChild(i).gameObject.SetActive(true);
            }
            foreach (var part in parts)
            {
                part.gameObject.SetActive(true);
            }

            sprueUI.GetComponent<SprueUI>().printSprueButton.gameObject.SetActive(false);

            var smartPartsUI = sprueUI.GetComponent<Telretor.SmartPartUIManager>();
            if(smartPartsUI != null)
            {
                smartPartsUI.HideAllControls();
            }

            GameObject.Destroy(sprueMgr.gameObject);
            sprueMgr = null;
        }
    }

    private bool isGeneratingSprues
    {
        get { return sprueMgr != null; }
    }

    public void ShowSprueUI()
    {
        if (sprueMgr == null)
        {
            GameObject sprueMgrGO = new GameObject("Sprue Manager");
            sprueMgr = sprueMgrGO.AddComponent<Telretor.SprueManager>();
            sprueMgr.Configure(this.currentBot.GetComponent<BotControl>());
            ferrisWheel.gameObject.SetActive(false);
            for (int i = 0; i < currentBot.transform.childCount; ++i)
            {
                currentBot.transform.GetChild(i).gameObject.SetActive(false);
            }
            foreach(var part in parts)
            {
                part.gameObject.SetActive(false);
            }

            sprueUI.GetComponent<SprueUI>().printSprueButton.gameObject.SetActive(true);

            sprueMgr.ConnectToBot();

            var sup = sprueUI.GetComponent<Telretor.SmartPartUIManager>();

            sprueMgr.uiManager = sup;
            sprueMgr.ShowUI();
        }
    }

    public void PrintSprues()
    {
#if !UNITY_WEBPLAYER
        if (sprueMgr != null)
        {
            var plateArchives = sprueMgr.Archive();
            this.HideSprueUI();

            this.EnterSaveLocalFileMode(plateArchives, null);
        }
#endif
    }

    public void Close()
    {
        if (!openState)
            return;

        timeLastClosed = Time.time;

        if (makeMode)
        {
            for (int i = 0; i < anims.Length; ++i) {
                anims[i].botFader.alphaCurve.Set(1.0f, fadeTime);
                anims[i].partFader.alphaCurve.Set(0.0f, fadeTime);
            }

            closedInMake = true;
            ferrisWheel.gameObject.SetActive(false);    // disable wheel mesh (and rotation)
        }
        else
        {
            //
            // non-Make! mode: the parts fly back into the bot and are destroyed once faded out
            //
            SetupPieceFlight(null);
            SetupFerrisPlates(null);    // just one plate

            for (int i = 0; i < anims.Length; ++i) {
                Transform xform = parts[i];

                // closure to bind this delegate to the particular part that's exiting
                anims[i].partFader.OnFadeFinished += (object sender) => {
                    DestroyPart(xform);
                };
            }

            if (uploader != null)
            {
                uploader.Close();
                uploader = null;
                http = null;
            }
        }

        if (bot != null)
        {
            // note these curves assume that the botOrgPos was captured before it possibly
            // had a previous move-out-of-the-way curve being used
            botPosCurve = new LinearInterpol(bot.position, botOrgPos, plateAnimLen);
            botRotCurve = new SphericalInterpol(bot.rotation, botOrgRot, plateAnimLen);

            botPosCurve.timeWarp = Interpol.SineSlowStartEnd;
            botRotCurve.timeWarp = Interpol.SineSlowStartEnd;

            appState.transition = true;
        }

        this.openState = this.open = false;


        layoutPane.open = false;
        downloadPane.open = false;
        uploadPane.open = false;

        layoutPane.open = downloadPane.open = uploadPane.open = open = false;
    }

    public bool ClosedInMake()
    {
        return closedInMake;
    }

    private void UpdateTotalVolume()
    {
        // Need to ensure changes in volume (affects cost) and area (affects displacement) are reflected.
        if (null == this.parts)
        {
            return;
        }

        float scaleFactor = Const.PART_SIZES[this.partSize];

        totalArea = 0f;
        totalVolume = 0f;
        totalMaterial = 0f;

        float fancyScale = 0;
        if (partSize < 2 ) { 
            fancyScale = Mathf.Pow(scaleFactor, Const.MATERIAL_EXPONENT_SMALL);
        }
        else {
            fancyScale = Mathf.Pow(scaleFactor, Const.MATERIAL_EXPONENT);
        }

        for (int i = 0; i < this.parts.Length; ++i)
        {

            if (!placements[i].omit)
            {
                totalArea += this.baseAreas[i] * scaleFactor * scaleFactor ;
                totalVolume += this.baseVolumes[i] * scaleFactor * scaleFactor * scaleFactor;
                totalMaterial += this.baseVolumes[i] * fancyScale;
            }
        }
    }

    // For each GeomFileEntry in the global geoms, update the size so it will be right when we request the Mesh for that GFE
    private void PropagateNewSize()
    {
        for (int i = 0; i < this.geoms.Length; ++i)
        {
            this.geoms[i].size = Const.PART_SIZES[this.partSize];
        }
    }

    //
    // Layout the build plates, set up ferris wheel parts
    //
    private void Layout()
    {
        if (ferrisWheel == null || protoPlate == null)
        {
            Debug.Log("Setup incomplete (need Ferris Wheel and Proto Plate");
            return;
        }

        layout = GetBuildPlateLayout();

        // Put together an array of plates for Ferris wheel to hold parts
        SetupFerrisPlates(layout);

        // Initialize animation data for movement, rotation of parts into build plates
        SetupPieceFlight(layout);

        UpdateTotalVolume();
        ComputeTimeWeightEstimates();

        layoutChanged = true;

        // Setting the size needs to happen last so that the correct things have been calculated prior to
        // taking the maxima.
        for (int i = 0; i < this.geoms.Length; ++i)
        {
            geoms[i].size = Const.PART_SIZES[partSize];
        }

    }

    //
    // SlidePanes tell us through PaneHit when they've been hit by a touch
    // and call PaneUpdate after each update.
    //

    private  SlidePane GetPane(string name)
    {
        var pane = this.GetComponentByName<SlidePane>(name);
        pane.hitHandler = PaneHit;
        pane.postUpdateFunc = PaneUpdate;

        pane.gameObject.SetActive(true);
        return pane;
    }

    public void Start()
    {
        stateHash = new Hasher();

		raycastIgnore = ~(1 << LayerMask.NameToLayer("Grid"));

        TouchControl.AddAfter(typeof(GUIController).ToString() + string.Empty, this);
        if (ferrisWheel == null) {
            Debug.Log("No  Ferris wheel set!");
            return;
        }
        ferrisOrgPos = ferrisWheel.transform.position;
        ferrisOrgHeight = ferrisWheel.height;
        ferrisOrgDepth = ferrisWheel.depth;

        ferrisPosCurve = new LinearInterpol(ferrisOrgPos);
        // setup things (find prototype, cache things)
        foreach (Transform tx in ferrisWheel.GetComponentsInChildren<Transform>(true))
        {
            if (tx.gameObject != ferrisWheel.gameObject)
            {
                protoPlate = tx.gameObject;
                break;
            }
        }

        if (protoPlate == null) {
            Debug.Log("Ferris wheel has no child to serve as car/plate prototype");
            return;
        }

        this.layoutPane = GetPane("LayoutPane");
        this.downloadPane = GetPane("DownloadPane");
        this.uploadPane = GetPane("UploadPane");

        // Can't do anything without a settings pane
        if (settings == null) {
            Debug.Log("No Settings Pane set!");
            return;
        }
        settings.gameObject.SetActive(true);

        //
        // If we've got a settings pane, that means we've got UI, we can get component references for the
        // various UI things from the LayoutPane, DownloadPane, UploadPane
        //
        makeButton = layoutPane.GetComponentByName<GUITexture>("MakeButton");
        makeButtonImage = this.makeButton.texture;
        SplitByColourButton = layoutPane.GetComponentByName<GUITexture>("SplitByColor");

        cancelDownloadButton = downloadPane.GetComponentByName<GUITexture>("CancelButton");
        cancelUploadButton = uploadPane.GetComponentByName<GUITexture>("CancelButton");

        timeField = layoutPane.GetComponentByName<GUIText>("TimeText");
        weightField = layoutPane.GetComponentByName<GUIText>("WeightText");

        this.cancelUploadTexture = cancelUploadButton.texture;
        this.doneUploadTexture = cancelDownloadButton.texture;

        cancelUploadButton.texture = cancelUploadTexture;

        this.goodPlateColor = (plateMaterial != null) ? plateMaterial.color : Color.cyan;

        if (open) {
            Open();
        }

        SetPartSize(partSize);

        UpdateTotalVolume();

        SetSplitByColor(splitByColor);

        showedPrintHelp = settings.showedPrintHelp;

        if (sprueUIPrefab != null)
        {
            sprueUI = UnityEngine.Object.Instantiate(sprueUIPrefab);
            sprueUI.GetComponent<SprueUI>().realizer = this;
        }

        EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);

        GameObject audio = GameObject.FindWithTag(Tags.AUDIO);
        this.guiAudio = audio.GetComponent<GUIAudio>();

        GameObject findCam = GameObject.FindWithTag(Tags.MAIN_CAMERA); 
        this.editorCamera = findCam.GetComponent<Camera>();

        GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
        this.appState = managers.GetComponent<StateControl>();
    }

    public void OnActiveStructureChanged(ActiveStructureChangedEvent eventInfo)
    {
        this.currentBotControl = eventInfo.newBotControl;
        this.currentBot = currentBotControl.gameObject;
    }

    void TogglePanesMode()
    {
        layoutPane.gameObject.SetActive(true);
        SetPartSize(partSize);
    }

    public void Update()
    {

        if (open && !openState)
        {
            this.Open();
        }
        else if (!open && openState)
        {
            this.Close();
        }

        HandleGeomFileEntries();

        float time = Time.time;

        // If we're closed and not in Make mode, possibly nothing to do.
        if (!open && !makeMode)
        {
            //
            // Idle until closed, then wait a second if we were't just a transitional close (Make!)
            // Then destroy everything.
            //
            if (timeLastClosed == 0.0f)
            {
                // not closed yet, or we already closed and fell through the cracks
                return;
            }
            else if (time - timeLastClosed > 1.0f)
            {
                // we've been closed for a second now and it's time to clear out the parts we instantiated
                ResetParts();
                timeLastClosed = 0.0f;
                return;
            }

            // down/close transition in progress, we get to update
        }

        UpdatePlateDimensions();

        int phashcode = stateHash.hashCode;
        int hash = stateHash.Reset().Hash(partSize).Hash(this.splitByColor).Hash(plateHeightMargin).Hash(plateHeightFactor).Hash(plateDimensions).hashCode;
        if(hash != phashcode && openState)
        {
            // re-layout parts
            Layout();
        }

        TweakFerrisWheel();

        // update animation
        ferrisWheel.transform.position = ferrisPosCurve.VVector3(time);
        ferrisWheel.Update();

        // move the rotating bot around
        bool botAnimationComplete = false;
        if (botPosCurve != null)
        {
            bot.position = botPosCurve.VVector3();
            if(botPosCurve.Position(time) >= 1.0f)
            {
                botPosCurve = null;
                if (botRotCurve == null) {
                    botAnimationComplete = true;
                }
            }
        }
        if(botRotCurve != null)
        {
            bot.rotation = botRotCurve.VQuaternion();
            if(botRotCurve.Position(time) >= 1.0f)
            {
                botRotCurve = null;
                if (botPosCurve== null) {
                    botAnimationComplete = true;
                }

            }
        }
        if (botAnimationComplete) {
            this.appState.transition = false;
        }

        // all parts participate in flight animation
        if (null != parts) {

            float[] carHeights = null;
            GameObject[] cars = ferrisWheel.GetCars();
            carHeights = new float[cars.Length];
            for ( int carIx = 0; carIx < cars.Length; ++carIx ) {
                carHeights[carIx] = (ferrisWheel.GetCarPosition( cars[carIx], time ).y - ferrisWheel.Bottom ) / ferrisWheel.height;
            }

            for ( int partIx = 0; partIx < parts.Length; ++partIx )
            {
                // animate elements (in and out of Ferris wheel),
                //         alpha (to show active status)
                Transform xform = parts[partIx];    // (some are destroyed, resulting in null xforms)

                if (xform != null) {
                    // parts that have landed back in the bot go back to the default layer
                    if ( anims[partIx].toCoords.GetInstanceID() == bot.GetInstanceID() && anims[partIx].flyCurve.Position(time) >= 1.0f ) {
                        Util.SetLayerRecursively(parts[partIx].gameObject, 0 );
                    }


                    Curve fwp = anims[partIx].flyCurve;
                    xform.position = fwp.VVector3(time);
                    xform.rotation = anims[partIx].flyCurve.VQuaternion(time);

                    if (xform.localScale != anims[partIx].partScaler.VVector3(time)) {
                        xform.localScale = anims[partIx].partScaler.VVector3(time);
                    }

                    // and fade it in/out depending on what color (pass) it is in
                    AlphaFader pf = anims[partIx].partFader;
                    pf.UpdateValues();

                    // fade parts out near the bottom and top of the wheel
                    PiecePlace placement = placements[partIx];
                    if (this.openState && !placement.omit && placement.plateIndex >= 0)
                    {
                        float pt = carHeights[this.layout.Count - placement.plateIndex - 1];

                        float alphaCoefficient = 1f;
                        if (pt < 0.2f)
                        {
                            alphaCoefficient = Mathf.Max(0f, (pt - 0.175f) / (0.2f - 0.175f));
                        }
                        else if (pt > 0.9f)
                        {
                            alphaCoefficient = Mathf.Max(0f, 1f - (pt - 0.9f) / (1f - 0.9f));
                        }
                        pf.alpha *= alphaCoefficient;


                        pf.color = (1f - alphaCoefficient) * pf.color + alphaCoefficient * goodPlateColor;
                    }

                    pf.UpdateMaterials();
                }

                // the same animated fade for the bot part
                Transform botxform = botParts[partIx];

                if (botxform != null)
                {
                    if (botxform.localScale != anims[partIx].botScaler.VVector3(time)) {
                        botxform.localScale = anims[partIx].botScaler.VVector3(time);
                    }

                    anims[partIx].botFader.Update();
                }
            }
        }
    }

    /// Handler for Unity's OnApplicationPause event.
    public void OnApplicationPause(bool pausing)
    {
    }

    // bells and whistles
    //    ferris wheel vertical position is a function of plate height
    //    and number of plates
    private void TweakFerrisWheel() {

        // tweak 1: reorient the plate itself
        // scalewise smaller plate: make plate elements a little smaller
        float scaleTweak = (-1.0f + this.plateScaleAvg) * 10.0f;
        ferrisWheel.depth = Mathf.Max(2.0f, ferrisOrgDepth - scaleTweak );

        // tweak height a little to keep all the plates in view
        float tweak = (this.plateScaleAvg - 1.0f) * 4.0f;
        ferrisWheel.height = Mathf.Min(  11.0f , ferrisOrgHeight + tweak );

        // also move it a little lower
        float tweakPosY = (this.plateScaleAvg - 1.0f) * 1.5f;
        float posY = Mathf.Max(-2.5f, ferrisOrgPos.y - tweakPosY);

        // also push it a little futher back
        float tweakPosZ = (this.plateScaleAvg - 1.0f) * 5.5f;
        float posZ = Mathf.Max(4f, ferrisOrgPos.z - tweakPosZ);

        Vector3 old = ferrisTweakPos;
        ferrisTweakPos = new Vector3(ferrisOrgPos.x, posY, posZ);
        if (ferrisTweakPos != old)
        {
            if (makeMode)
            {
                ferrisPosCurve.Set(ferrisTweakPos + ferrisMakePos);
            }
            else
            {
                ferrisPosCurve.Set(ferrisTweakPos);
            }
        }
    }
    
    private void PaneUpdate(SlidePane pane)
    {
        if (moveButtonCurve != null)
        {
            Rect r = moveButtonCurve.VRect();
            makeButton.pixelInset = r;
            cancelDownloadButton.pixelInset = r;
            cancelUploadButton.pixelInset = r;

            if (moveButtonCurve.Position(Time.time) >= 1.0f)
            {
                moveButtonCurve = null;
            }
        }

        // uploadPane message changes depending on what happens with upload
        // we "wake up" when the cancel button gets pressed and check in on the http request status
        // at that point, if it works, stop updating and display the completion text
        // otherwise, report any failure and give up on this upload
        GUIText uploadPaneText = null;
        if (uploadPane.open || http != null)
        {
            // this routine will control the cancel button's behavior, so is always
            // on when we're uploading
            if (http != null)
            {
                string text = null;
                if (uploader != null && uploadDone)
                {
                    int status = http.statusCode;
                    Debug.Log("Upload done, status: " + status);
                    if (status == 401 || status == 403)      // expired
                    {
                        settings.Disconnect();
                        // bring the upload pane down & settings pane up, sort of
                        settings.Show(settings.OutputType, string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_EXPIRED"), "ThingMaker Design", SettingsPane.OUTPUT_DESCS[settings.OutputType], http.Status(" (", ")")));
                    }
                    else if (status > 400 && status < 499)   // some kind of failure
                    {
                        settings.Show(settings.OutputType, String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_ERROR"), SettingsPane.OUTPUT_DESCS[settings.OutputType] + (http.Status(" (", ")"))));
                    }
                    else if (status == -1 || status == 200 || status == 201)
                    {
                        // success cases turn the Cancel button into the Done button
                        ChangeCancelUploadTo(doneUploadTexture);
                        if (uploader is GoogleDriveUploader)
                        {
                            GoogleDriveUploader googleUploader = uploader as GoogleDriveUploader;
                            googleToken = googleUploader.Token;
                            googleRootFolderID = googleUploader.RootFolderID;
                        }
                    }
                    text = http.userMsg;
                    http.requestBytesGoal = -1; // prevent percentage from displaying

                    uploader.Close();
                    uploader = null; // stop calling uploader Update()
                }
                else if (uploader != null && uploader.IsCanceling())
                {
                    // show the done button right quick while we wait for the data
                    ChangeCancelUploadTo(doneUploadTexture);

                    text = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CANCELING") + MovingDots();
                    // if we've been at it for a while give up and restart
                    if (timeCancelBegan == 0.0f)
                    {
                        timeCancelBegan = Time.time;
                    }
                    else if (Time.time - timeCancelBegan > Const.CANCEL_TIMEOUT)
                    {
                        Debug.Log("Giving up on prior cancellation, starting a new one");
                        timeCancelBegan = 0.0f;
                        LeaveMakeMode();
                        this.uploadThreads.StopThreads(false);

                        uploader = null; // stop calling uploader Update()
                        EnterMakeMode();
                    }
                }
                else if (!string.IsNullOrEmpty(http.userMsg))
                {
                    // append animated dots while waiting
                    if (http.doDots)
                    {
                        text = http.userMsg + MovingDots();
                    }
                    else
                    {
                        text = http.userMsg;
                    }
                }

                if (text != null)
                {
                    uploadPaneText = uploadPane.GetComponentByName<GUIText>("Text");
                    uploadPaneText.text = text;
                }

                uploadPaneText = uploadPane.GetComponentByName<GUIText>("ProgPercent");
                if (http.requestBytesGoal > 0)
                {
                    int p = (int)(100f * (1f * http.requestBytes / http.requestBytesGoal));
                    uploadPaneText.text = p + "%";
                    uploadPaneText.enabled = true;
                }
                else
                {
                    uploadPaneText.enabled = false;
                }
            }
        }
        if (uploadPane.open && savingLocally)
        {
            uploadPaneText = uploadPane.GetComponentByName<GUIText>("ProgPercent");
            uploadPaneText.enabled = false;

            var saveStatusTxt = uploadPane.GetComponentByName<GUIText>("Text");
            if (savingDone)
            {
                saveStatusTxt.text = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_SAVED") + " " + savingToPath;
            }
            else if (!savingDone)
            {
                saveStatusTxt.text = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_SAVING") + " " + savingToPath;
            }
        }
    }

    // periods for writing status text during upload or other periods of waiting
    private string MovingDots()
    {
        if (uploadDone) return string.Empty;

        int secs = (int)Mathf.Floor(Time.time);
        int phase = secs % 4;

        string dots = null;
        switch (phase)
        {
            case 0:
                dots = string.Empty;
                break;
            case 1:
                dots = ".";
                break;
            case 2:
                dots = "..";
                break;
            case 3:
            default:
                dots = "...";
                break;
        }

        return dots;
    }

    private void UpdatePlateDimensions()
    {
        if (lastPrinterSize != settings.PrinterSize)
        {
            lastPrinterSize = settings.PrinterSize;

            Vector2 updatedPlateDims = plateDimensions;
            updatedPlateDims.x = lastPrinterSize.x * 10;
            updatedPlateDims.y = lastPrinterSize.y * 10;
            plateDimensions = updatedPlateDims;
        }
    }

    private void EnterMakeModeLocal()
    {
        // bot off
        for (int i = 0; i < anims.Length; i++)
        {
            anims[i].botFader.alphaCurve.Set(0.0f);
        }
        ferrisPosCurve.Set(ferrisTweakPos - ferrisMakePos, downloadPane.expandTime);
    }

    //
    // Enter Make! mode (outputs the plates to the selected destination instead of showing the Make! button)
    // 
    private void EnterMakeMode()
    {
        EventMessenger.SendEvent<PrintModeEnterEvent>(new PrintModeEnterEvent(true));

        if(settings.OutputType != SettingsPane.OUTPUT_LOCALWEB && 
            string.IsNullOrEmpty(settings.CurrentAuthToken))
        {
            settings.Show(settings.OutputType, settings.CurrentMessage);
            return;
        }

        makeMode = true;
        closedInMake = false;
        timeCancelBegan = 0.0f;

        layoutPane.elemsVisible = false;

        EnterMakeModeLocal();

        // find listing of filenames to write
        var archives = new List<ArchiveEntry[]>();
        var manifests = new List<byte[]>();

        // entry names carry the part color only when plates are not split by color
        this.CreateGeomArchive(layout, plateDimensions, geoms, archives, manifests, !splitByColor ? this.materials : null);

        if (settings.OutputType == SettingsPane.OUTPUT_LOCALWEB)
        {
            downloadPane.open = true;
        }
        else
        {
            uploadPane.open = true;
        }

        GUIText uploadPaneText = uploadPane.GetComponentByName<GUIText>("Text");
        GUIText downloadPaneText = downloadPane.GetComponentByName<GUIText>("URLText");

        string ip = TPNetUtils.LocalIPAddress();
        string offline;
        if (ip == null)
        {
            // set failure message
            Debug.Log("No network connection");
            http = null;
            downloadPaneText.text = uploadPaneText.text = offline =  TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_NOCONNECTION");
            return;
        }

        {
            // reset persistent message
            downloadPaneText.text = uploadPaneText.text = offline = string.Empty;
        }

        switch (settings.OutputType)
        {
            case SettingsPane.OUTPUT_LOCALWEB:     // download
                EnterDownloadMode(archives, manifests);
                break;
            case SettingsPane.OUTPUT_DROPBOX:     // Dropbox
                EnterDropboxMode(archives, manifests);
                break;
            case SettingsPane.OUTPUT_GOOGLEDRIVE:     // Google Drive
                EnterGoogleDriveMode(archives, manifests);
                break;


        }


        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void EnterDownloadMode(List<ArchiveEntry[]> geoms, List<byte[]> manifests)
    {
        WebServer server = GetComponent<WebServer>();
        if (server != null)
        {
			Tracking.LogUploadStarted( this.splitByColor, settings.PrinterMaker, settings.PrinterType, settings.OutputTypeDesc, NumPlaced);
            downloadPane.open = true;
            makeOutputType = SettingsPane.OUTPUT_LOCALWEB;
            CancelMeshRequests();

            string fileList = string.Empty;

            for (int i = 0; i < geoms.Count; ++i)
            {
                string plateFileName = GetPlateFilename(i);

                Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
                files["manifest.json"] = manifests[i];

                ArchiveEntry[] plate = geoms[i];

                server.SetFile(plateFileName + ".zip", new ArchiveDownloadHandler(plate, files));

                string fileHtml = @"
            <li class=""download"">
                <div class=""download-info"">
                    <span class=""download-info-name"">
                        {0}
                    </span>
                    <span class=""download-info-num-parts"">
                        {1}
                    </span>
                </div>
                <div class=""download-links"">
                    {2}
                </div>
            </li>";

                fileList += string.Format(fileHtml, 
                                            string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_HTML_BUILD_PLATE"), i + 1),
                                            "(" + plate.Length + " part/s)",
                                            @"<a href=""" + plateFileName + ".zip"     + @""">.zip</a>"
                                            );
            }

            WebServer.FileTransmitter.SetSubstitution("@@@FILELIST@@@", fileList + "</ul>\n");

            GUIText downloadPaneURLText = downloadPane.GetComponentByName<GUIText>("URLText");

            string ipUser = TPNetUtils.LocalIPAddress();
            server.StopServer();
            if (!server.StartServer(settings.fieldPort))
            {
                downloadPaneURLText.text = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_SERVERSTART_FAIL") + " " + settings.fieldPort + ".";
            }
            else
            {
                lastServerPort = settings.fieldPort;

                if (settings.fieldPort != 80)
                {
                    downloadPaneURLText.text = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_DOWNLOAD_AT") + " http://" + ipUser + ":" + settings.fieldPort;
                }
                else
                {
                    downloadPaneURLText.text = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_DOWNLOAD_AT") + " http://" + ipUser;
                }
            }

            GeomFileEntry.numGenerated = 0; // this counter tracks how many Geom files we're creating in every archive of geom files we produce
        }
        else
        {
            Debug.Log("*** No WebServer component on Realizer, cannot serve geometry files");
        }
    }

    private List<ArchiveEntry[]> plates;

    private void EnterSaveLocalFileMode(List<ArchiveEntry[]> geoms, List<byte[]> manifests)
    {
        uploadPane.open = true;
        this.plates = geoms;
        string path = string.IsNullOrEmpty(settings.LocalFilePath) ? Application.persistentDataPath : settings.LocalFilePath;
        this.uploadThreads.EnqueueTask(() => SavePlatesLocally(path));
    }

    private void SavePlatesLocally(string path)
    {
        string[] plateFileNames = GetPlateFilenames();

        savingLocally = true;
        savingToPath = path;
        savingDone = false;

        for (int i = 0; i < this.plates.Count; ++i)
        {
            var archiveStreamer = new ArchiveStreamer(this.plates[i], null);
            byte[] bytes = archiveStreamer.GetArchive();
            File.WriteAllBytes(Path.Combine(path, plateFileNames[i] + ".zip"), bytes);
        }

        this.plates.Clear();

        savingDone = true;
    }

    /// Get array of booleans to forward through to the Sprue UI.
    /// The sprue UI will then do its business as normal without knowing
    /// that the Sprue Realizer screen is not in use.
    private bool[] GetIgnoredParts(List<ArchiveEntry[]> geoms)
    {
        var geomsPlate0 = geoms[0];
        var ignoredParts = new bool[geomsPlate0.Length];
        for (var j = 0; j < geomsPlate0.Length; ++j)
        {
            if (placements[j].omit) ignoredParts[j] = true;
        }
               
        return ignoredParts;
    }

    //
    // Connect to the Pipeline Kit and upload Dropbox geometry
    //

    private void EnterDropboxMode(List<ArchiveEntry[]> geoms, List<byte[]> manifests)
    {
        uploadPane.open = true;
        makeOutputType = SettingsPane.OUTPUT_DROPBOX;
        uploadDone = false;
        http = new Http();

        if (uploader == null || layoutChanged || latestToken != settings.CurrentAuthToken)
        {
            ChangeCancelUploadTo(cancelUploadTexture);

            uploader = new DropboxUploader(http, GetPlateBaseFilename(), geoms, GetPlateFilenames(), Const.PART_SIZES[partSize], settings.CurrentAuthToken);
            uploader.Manifests = manifests;
            latestToken = settings.CurrentAuthToken;

            var archiveCount = geoms.Count;
            Tracking.LogUploadStarted( this.splitByColor, settings.PrinterMaker, settings.PrinterType, settings.OutputTypeDesc, archiveCount, NumPlaced, weightField.text, timeField.text, "100%");
        }
        layoutChanged = false;
        BaseUploader up = uploader;
        Http h = http;

 		this.uploadThreads.EnqueueTask(() =>
        {
            up.SendBuildPlates();
            h.Close();
            if (up != uploader) { up.Close(); return; } // a cancelled upload that a later Make! replaced
            uploadDone = true;
            
            Action sendTrackingEvent = () =>
            {
                Tracking.LogUploadCompleted( this.splitByColor, settings.PrinterMaker, settings.PrinterType, settings.OutputTypeDesc, GeomFileEntry.numGenerated);
            };

            Dispatcher.EnqueueOnMainThread(sendTrackingEvent);
        });


    }

    private string GetPlateFilename(int plateIndex)
    {
        if (this.layout == null) 
        {
            Debug.LogWarning("this.layout == null");
            return string.Empty;
        }

        // We want to accept plate numbers up to about 1000 nonetheless
        string plNum = String.Empty;
        if (this.layout.Count > 1)
        {
            plNum = "_" + ((plateIndex <= 98) ? (plateIndex + 1).ToString("D2") : (plateIndex + 1).ToString("D3"));
        }
        else
        { 
            plNum = String.Empty;
        }

        int sz = (int)(Const.PART_SIZES[partSize] * 100f); // percentage size - just to the nearest whole percentage

        string color = String.Empty;
        if (splitByColor)
        {
            color = "_" + GetPartColorName(this.layout[plateIndex][0], materials);
            if (color == "_AcidGreen")
            {
                color = "_MintGreen";
            }
        }

        return GetPlateBaseFilename() + plNum + "_S" + '-' + sz + color;
    }

    /// Get accepted base file name for a printer plate
    private string GetPlateBaseFilename()
    {
        // Format name as Viewer_MMDD_HHMM as a unique file name prefix
        DateTime date = System.DateTime.Now;
        string dateStr = date.Month.ToString("D2") + date.Day.ToString("D2") + "_" + date.Hour.ToString("D2") + date.Minute.ToString("D2");

        return ("ThingMaker Design").Replace(' ', '_') + "_" + dateStr;
    }

    private string[] GetPlateFilenames()
    {
        string[] plateNames = new string[layout.Count];
        for (int i = 0; i < layout.Count; ++i) {
            plateNames[i] = GetPlateFilename(i);
        }
        return plateNames;
    }

    //
    //  Connect to the Pipeline Kit and upload Google Drive Geometry
    //

    private void EnterGoogleDriveMode(List<ArchiveEntry[]> geoms, List<byte[]> manifests)
    {
        uploadPane.open = true;
        makeOutputType = SettingsPane.OUTPUT_GOOGLEDRIVE;    // GDRIVE
        uploadDone = false;
        http = new Http();

        if (uploader == null || layoutChanged || latestToken != settings.CurrentAuthToken)
        {
            ChangeCancelUploadTo(cancelUploadTexture);
            uploader = new GoogleDriveUploader(http, GetPlateBaseFilename(), geoms, GetPlateFilenames(), Const.PART_SIZES[partSize], googleToken, settings.CurrentAuthToken, googleRootFolderID);
            uploader.Manifests = manifests;
			Tracking.LogUploadStarted( this.splitByColor, settings.PrinterMaker, settings.PrinterType, settings.OutputTypeDesc, geoms.Count, NumPlaced, weightField.text, timeField.text, "100%");

            latestToken = settings.CurrentAuthToken;
        }
        layoutChanged = false;
        BaseUploader up = uploader;
        Http h = http;

        // start upload on the upload thread
        this.uploadThreads.EnqueueTask(() =>
        {
            up.SendBuildPlates();
            h.Close();
            if (up != uploader) { up.Close(); return; } // a cancelled upload that a later Make! replaced
            uploadDone = true;
            Dispatcher.EnqueueOnMainThread(() =>
            {
                Tracking.LogUploadCompleted( this.splitByColor, settings.PrinterMaker, settings.PrinterType, settings.OutputTypeDesc, GeomFileEntry.numGenerated);
            });
        });
    }

    private void ChangeCancelUploadTo(Texture newTexture)
    {
        if (newTexture != null)
        {
            cancelUploadButton.texture = newTexture;
        }
    }

    private void LeaveMakeMode()
    {
        EventMessenger.SendEvent<PrintModeEnterEvent>(new PrintModeEnterEvent(false));

        makeMode = false;
        savingLocally = false;
        layoutPane.elemsVisible = true;

        // if the download or upload pane is open hide it (user might have hit back button here)
        downloadPane.open = false;
        uploadPane.open = false;

        if (closedInMake)
        {
            if (currentBotControl== null || currentBotControl.IsEmpty)
            {
                ResetParts();
                Close();
                appState.ExitRealizerMode();
            }
            else
            {
                // Reopen - now parts may have changed
                openState = false;
                Open();
            }

            closedInMake = false;
        }
        else
        {
            // parts coming back from Ferris wheel - fade the bot back to its settings-mode levels
            for (int i = 0; i < anims.Length; i++) {
                anims[i].botFader.alphaCurve.Set(placements[i].omit ? 1.0f : botAlpha);
            }

            ferrisPosCurve.Set(ferrisTweakPos, downloadPane.expandTime);
        }
        Debug.Log("LEAVING MAKE MODE");

        if (httpRequestHandler != null)
        {
            Debug.Log("Stopping the listener");
            httpRequestHandler.StopListening();
            httpRequestHandler = null;
        }

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        CancelMeshRequests();
        if (GetComponent<WebServer>() != null)
            GetComponent<WebServer>().StopServer();

        if (uploader != null)
        {
            uploader.Cancel();
            layoutChanged = true;   // a cancelled uploader must be rebuilt with the next Http
            this.uploadThreads.CancelTasks();
            if (http != null)
            {
                
                http.userMsg = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_CANCELING_UPLOAD");
            }
        }

        // Report completed OR aborted Download as complete
        if (makeOutputType == SettingsPane.OUTPUT_LOCALWEB)
        {
            Tracking.LogUploadCompleted( this.splitByColor, settings.PrinterMaker, settings.PrinterType, settings.OutputTypeDesc, GeomFileEntry.numGenerated);
        }

        GeomFileEntry.numGenerated = 0;  // reset the counter
    }


    private byte[] TakeSnapshot()
    {
        if (bot == null) {
            Debug.Log("TakeSnapshot but no bot!");
            return new byte[0];
        }

        // snapshot code
        // move bot back to be backlit by the camera
        Vector3      botPos = bot.position;
        Quaternion   botRot = bot.rotation;

        bot.position = botOrgPos;
        bot.rotation = botOrgRot;

        // and normalize its translucency
        int animCt = anims.Length;
        bool[] origAlphaFlag = new bool[animCt];	// each AlphaFader reports its previous alpha-material flag so it can be restored
        for (int i = 0; i < animCt; i++) {
            origAlphaFlag[i] = anims[i].botFader.SetAlphaMat(false);
        }

        // and add/remove the background
        Material backgroundMaterial = null;
        if (skyboxCamera != null && skyboxCamera.activeSelf)
        {
            backgroundMaterial = skyboxCamera.GetComponent<Skybox>().material;
        }

        // (ask main editor camera to generate the screenshot (PNG))
        var snapshot = SnapshotCamera.TakeSnapshot(editorCamera.transform.position,
                                                    editorCamera.transform.rotation,
                                                    1f,
                                                    1024,
                                                    768,
                                                    (1 << LayerMask.NameToLayer("Grid")) |    
                                                    (1 << LayerMask.NameToLayer("Default"))|
                                                    (1 << LayerMask.NameToLayer("Extends")),
                                                    backgroundMaterial);
        byte[] pngData = snapshot.EncodeToPNG();

        // replace bot
        bot.position = botPos;
        bot.rotation = botRot;

        for (int i = 0; i < animCt; i++) {
            anims[i].botFader.SetAlphaMat(origAlphaFlag[i]);
        }

        return pngData;
    }

    // geometry generation loop, called once per frame from coordinating thread
    void HandleGeomFileEntries()
    {
        WebServer server = GetComponent<WebServer>();
        if (server == null)
            return;

        var geomMeshRequest = new KeyValuePair<GeomFileEntry, ManualResetEvent[]>();
        bool foundOne = false;

        // safely remove entry from singleton queue
        GeomFileEntry.pendingGeomsLock.WaitOne();
        if (GeomFileEntry.pendingGeoms.Count > 0)
        {
            geomMeshRequest = GeomFileEntry.pendingGeoms[0];
            GeomFileEntry.pendingGeoms.RemoveAt(0);
            foundOne = true;
        }
        GeomFileEntry.pendingGeomsLock.ReleaseMutex();

        // if we have an entry, do some work
        if (foundOne)
        {
            GeomFileEntry geomReq = geomMeshRequest.Key;
            ManualResetEvent[] waitHandles = geomMeshRequest.Value;

            if (geomReq.mesh == null)
            {
                Inventory.global.GetPartData(0, geomReq.partID);
                geomReq.mesh = Inventory.global.GetPart(0, geomReq.partID, 0, Inv.PartFlags.ForPrint);
            }

            if (geomReq.dispMap != null)
            {
                geomReq.dispMap.Update();   // update parametric data here

                GCHack.Free();
            }

            // notify waiting thread
            waitHandles[0].Set();	// inform main program
        }
    }

    // all requests in singleton list get their work done, no more sitting around
    void CancelMeshRequests()
    {
        GeomFileEntry.pendingGeomsLock.WaitOne();
        for (int i = 0; i < GeomFileEntry.pendingGeoms.Count; ++i)  // wait handles
        {
            GeomFileEntry.pendingGeoms[i].Value[1].Set();		// inform thread that main program is done waiting
        }
        GeomFileEntry.pendingGeoms.Clear();
        GeomFileEntry.pendingGeomsLock.ReleaseMutex();
    }

    //
    // Touch input
    //

    public override bool Tap(Finger finger, int catchOrder)
    {
        if (!enableInput || !open || settings.open)
        {
            return false;
        }

        int[] hit = GetGameObjectAtPos(finger.position);
        if (hit != null)
        {
            int index = hit[0];
            if (!DisablePartRemoval)
            {
                // toggle whether the part is printed
                placements[index].omit = !placements[index].omit;
                if (hit[1] != 0)
                {
                    anims[index].botScaler.Replay();
                }

                RecalculateThings();

                if (placements[index].omit)
                {
                    guiAudio.Play("realizer_part_off");
                }
                else
                {
                    guiAudio.Play("realizer_part_on");
                }
                return true;
            }
        }

        return false;
    }

    public override bool Touch(Finger finger, int catchOrder)
    {
        if (!enableInput || !open || printModeHelp.activeInHierarchy || settings.open || catchOrder > 0)
        {
            return false;
        }

        return GetGameObjectAtPos(finger.position) != null;
    }

    public override bool Move(Finger finger, int catchOrder)
    {
        return finger.PotentialTap();
    }

    public override bool Stationary(Finger finger, int catchOrder)
    {
        return finger.PotentialTap();
    }

    /// Returns the index of the part under the given screen position and 1 if it was hit in the bot,
    /// 0 if it was hit in the Ferris wheel; null if no part was hit.
    public int[] GetGameObjectAtPos(Vector2 position)
    {
        if (!enabled || !openState || makeMode)
        {
            return null;
        }

        // first the main camera (bot parts), then the Ferris wheel camera (floating parts)
        for (int pass = 0; pass < 2; pass++)
        {
            Camera cam = pass == 0 ? Camera.main : ferrisWheel.ferrisCamera;
            if (cam == null)
            {
                continue;
            }

            Ray ray = cam.ScreenPointToRay(position);
            RaycastHit hitInfo = new RaycastHit();

            // the wheel's own collider must not catch the ray
            bool wheelColliderEnabled = ferrisWheel.GetComponent<Collider>().enabled;
            ferrisWheel.GetComponent<Collider>().enabled = false;
            bool hit = Physics.Raycast(ray, out hitInfo, 100f, raycastIgnore)
                       && hitInfo.collider != null
                       && hitInfo.collider.gameObject != null
                       && hitInfo.collider.gameObject.transform != null;
            ferrisWheel.GetComponent<Collider>().enabled = wheelColliderEnabled;

            if (hit)
            {
                GameObject hitObject = hitInfo.collider.gameObject;
                if (hitObject != null)
                {
                    for (int i = 0; i < botParts.Length; i++)
                    {
                        if (botParts[i] == null)
                        {
                            continue;
                        }

                        if ((pass == 0 && botParts[i].transform == hitObject.transform) || hitObject.transform.parent == botParts[i].transform)
                        {
                            return new int[] { i, 1 };
                        }

                        if ((pass == 1 && parts[i].transform == hitObject.transform) || hitObject.transform.parent == botParts[i].transform)
                        {
                            return new int[] { i, 0 };
                        }
                    }
                }
            }
        }

        return null;
    }

    public void ToggleAllOrNoParts(bool noParts)
    {
        for (int i = 0; i < placements.Length; i++)
        {
            placements[i].omit = noParts;
        }
        stateHash.Bump();
    }

    private void RecalculateThings()
    {
        PropagateNewSize();
        UpdateTotalVolume();
        stateHash.Bump();
    }

    public bool PaneHit(SlidePane pane, string elem)
    {
        if (printModeHelp.activeInHierarchy || settings.open)
        {
            return false;
        }

        if (elem == "AllParts" || elem == "NoParts")
        {
            ToggleAllOrNoParts(elem == "NoParts");
            if (elem == "NoParts")
            {
                guiAudio.Play("realizer_all_off");
            }
            else
            {
                guiAudio.Play("realizer_all_on");
            }
            return true;
        }

        if (elem == "SplitByColor" && !makeMode && !HasEqualColourParts)
        {
            SetSplitByColor(!splitByColor);
            if (splitByColor)
            {
                guiAudio.Play("realizer_sort_on");
            }
            else
            {
                guiAudio.Play("realizer_sort_off");
            }
            return true;
        }

        if (elem == "Settings" && !makeMode)
        {
            settings.Open();
            return true;
        }

        if (elem == "MakeButton" && !makeMode && layout.Count > 0 && layout[0].Length > 0)
        {
            EnterMakeMode();
            guiAudio.Play("realizer_download");
            return true;
        }

        if (elem == "CancelButton" && makeMode)
        {
            LeaveMakeMode();
            guiAudio.Play("realizer_click");
            return true;
        }

        if (elem == "Help" && !makeMode)
        {
            Tracking.LogLocalPrintHelpShown();
            printModeHelp.SetActive(true);
        }

        return false;
    }

    /// Lays out the placements on plates (per material when splitting by color);
    /// plates with parts that don't fit come last.
    private List<PiecePlace[]> GetBuildPlateLayout()
    {
        List<PiecePlace[]> goodPlates = null;
        List<PiecePlace[]> failPlates = null;

        if (!splitByColor)
        {
            List<List<PiecePlace[]>> result = LayoutPieces(placements, plateDimensions, Const.PART_SIZES[partSize], true);
            goodPlates = result[0];
            failPlates = result[1];
        }
        else
        {
            // group the pieces by material
            var byMaterial = new Dictionary<string, List<PiecePlace>>();
            for (int i = 0; i < placements.Length; i++)
            {
                string material = materials[i];
                if (!byMaterial.ContainsKey(material))
                {
                    byMaterial[material] = new List<PiecePlace>();
                }
                byMaterial[material].Add(placements[i]);
            }

            goodPlates = new List<PiecePlace[]>();
            failPlates = new List<PiecePlace[]>();
            foreach (string material in byMaterial.Keys)
            {
                int goodOffset = goodPlates.Count;
                int failOffset = failPlates.Count;
                List<List<PiecePlace[]>> result = LayoutPieces(byMaterial[material].ToArray(), plateDimensions, Const.PART_SIZES[partSize], true);

                foreach (PiecePlace[] plate in result[0])
                {
                    for (int j = 0; j < plate.Length; j++)
                    {
                        plate[j].plateIndex += goodOffset;
                    }
                }
                foreach (PiecePlace[] plate in result[1])
                {
                    for (int j = 0; j < plate.Length; j++)
                    {
                        plate[j].plateIndex += failOffset;
                    }
                }

                goodPlates.AddRange(result[0]);
                failPlates.AddRange(result[1]);
            }
        }

        numFailPlates = failPlates.Count;

        // fail plates go after the good ones
        foreach (PiecePlace[] plate in failPlates)
        {
            for (int j = 0; j < plate.Length; j++)
            {
                plate[j].plateIndex += goodPlates.Count;
            }
        }
        goodPlates.AddRange(failPlates);

        if (goodPlates.Count == 0 && !suspended)
        {
            goodPlates.Add(new PiecePlace[0]);
            makeButton.GetComponent<GUITexture>().texture = makeButtonGrayed;
        }
        else
        {
            makeButton.GetComponent<GUITexture>().texture = makeButtonImage;
        }

        return goodPlates;
    }

	public bool DisablePartRemoval { get; set; }

    /// This is our interface to the shared, canonical method for creating an archive.
    /// The CreateGeomFunction archives a set of build plates into geomArchive.
    /// If materialNames is not null, add the material names to each GeomFileEntry.
    public List<ArchiveEntry[]> CreateGeomArchive( List<PiecePlace[]> buildPlates, 
                Vector2 plateDimensions,
                ArchiveEntry[] geomEntries,
                List<ArchiveEntry[]> geomArchive,
                List<byte[]> manifests,
                string[] materialNames)
    {
        geomArchive.Clear();
        manifests.Clear();

        IDictionary<int, string> names = LoadPartNames();
        var dupeCts = new Dictionary<string, int>();
        var firstEntriesFor = new Dictionary<string, ArchiveEntry>();
        // for each plate, make a list of pieces desired
        for (int k = 0; k < buildPlates.Count; ++k)
        {
            // get a list of the ones on each plate
            PiecePlace[] plate = buildPlates[k];

            int size = plate.Length;
            var plateEntries = new ArchiveEntry[size];

            // copy over the desired entries from the full list
            for (int i = 0; i < size; ++i)
            {
                plateEntries[i] = geomEntries[plate[i].index];

                // create a name for each entry that combines part name and material type
                // so that we're not dependent on anything other than the inventory to get a descriptive name for the part
                int id = plate[i].partID;
                string partType = (names != null && names.ContainsKey(id)) ? names[id] : "object";
                string colorName = materialNames != null ? "_" + GetPartColorName(plate[i], materialNames) : string.Empty;

                int count = 0;
                string foldedName = null;
                if (dupeCts.TryGetValue(partType, out count))
                {
                    if(count == 1)
                    {
                        var newName = firstEntriesFor[partType].entryName;
                        newName = newName.Insert(partType.Length, "_1");
                        firstEntriesFor[partType].entryName = newName;
                        count = dupeCts[partType] = 2;
                    }
                    else
                    {
                        count = dupeCts[partType] = count + 1;
                    }
                    foldedName = partType + "_" + count;
                }
                else
                {
                    foldedName = partType;
                    dupeCts[partType] = 1;
                    firstEntriesFor[partType] = plateEntries[i];
                }

                plateEntries[i].entryName = foldedName + colorName + ".stl";
            }

            geomArchive.Add(plateEntries);
        }

        for (int i = 0; i < buildPlates.Count; ++i)
        {
            manifests.Add(RealizerPane.CreateThingManifest(buildPlates[i], plateDimensions, geomEntries));
        }

        return geomArchive;
    }

    public void CreateGeomArchive(List<ArchiveEntry[]> geomArchive)
    {
        IDictionary<int, string> names = LoadPartNames();

        // create GeomFileEntry for each part in the bot
        ArchiveEntry[] plateItems = new ArchiveEntry[this.geoms.Length];
        for (int i = 0; i < geoms.Length; ++i)
        {
            GeomFileEntry gfe = geoms[i];
            {
                plateItems[i] = gfe;

                // set entry name to the file we want in the archive root
                int id = gfe.partID;
                string partType = "unknown";
                if (names.ContainsKey(id))
                {
                    partType = names[id];
                }
                string matName = this.currentBotControl.Parts[i].mesh.material.name;


                plateItems[i].entryName = partType + "_" + GetPartColorName(matName) + ".stl";
            }
        }

        geomArchive.Add(plateItems);        // all parts on a single plate, named from the BotControl's materials
    }

    public string GetPartColorName(string fullName)
    {
        // chop off the prefix (what printpaint names all materials with, here)
        string colorName = fullName.Substring("PrintPaint_Default_".Length);

        // instanced materials also have this suffix, which is transient
        if (colorName.EndsWith("(Instance)")) {
            colorName = colorName.Substring(0, colorName.Length - " (Instance)".Length);
        }

        if (colorName == "_AcidGreen") { 
            colorName = "_MintGreen";
        }
        return colorName;
    }

    public static string GetPartColorName(PiecePlace part, string[] matNames)
    {
        string fullName = matNames[part.index];

        // chop off the prefix (what printpaint names all materials with, here)
        string colorName = fullName.Substring("PrintPaint_Default_".Length);

        if (colorName == "AcidGreen") { 
            colorName = "MintGreen";
        }
        return colorName;
    }

    public static Dictionary<int, string> LoadPartNames()
    {
        Dictionary<int, string> names = new Dictionary<int, string>();
        TextAsset nameAsset = Resources.Load("Info/PartNames.csv") as TextAsset;
        if (nameAsset == null)
        {
            Debug.Log("Part names file Info/PartNames.csv not found");
        }
        else
        {
            try
            {
                using (MemoryStream mem = new MemoryStream(nameAsset.bytes))
                using (StreamReader reader = new StreamReader(mem))
                {
                    // scan it
                    for (;;)
                    {
                        string line = reader.ReadLine();
                        if (line == null) {
                            break;
                        }

                        string[] parts = line.Split(',');
                        names[int.Parse(parts[0])] = parts[1];
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("Exception reading part names file: " + e);
            }
        }
        return names;
    }

    #region 3mf

    public static byte[] CreateThingManifest(PiecePlace[] modelPieces, Vector2 plateDimensions, ArchiveEntry[] entries)
    {
        // comma-handling function with number variable baked in
        int numPieces = modelPieces.Length;
        Func<int, string> extraChar = (int i) => i < numPieces ? "," : string.Empty;

        string manifest =
        "{\n" +
        "    \"attribution\" : { \"author\" : \"Unknown\", \"license\" : \"Unknown\" },\n" +
        "    \"constructions\" : { \"plastic A\" : {} },\n" +
        "    \"instances\" : {\n";

        int i;
        for (i = 1; i <= numPieces; i++) {
            manifest += "        \"instance" + i + "\" : { \"construction\" : \"plastic A\", \"object\" : \"" + entries[modelPieces[i - 1].index].entryName + "\", \"scale\" : \"mm\", \"xform\" : \"transform" + i + "\" }" + extraChar(i) + "\n";
        }

        manifest += "    },\n";
        manifest += "    \"namespace\" : \"http://spec.makerbot.com/ns/thing.0.1.1.1\",\n" +
                "    \"objects\" : {\n";

        int j;
        for (j = 1; j <= numPieces; j++) {
            manifest += "        \"" + entries[modelPieces[j - 1].index].entryName + "\" : {}" + extraChar(j) + "\n";
        }

        manifest+=
        "    },\n" +
        "    \"transformations\" : {\n";

        int k;
        for (k = 1; k <= numPieces; k++) {
            PiecePlace piece = modelPieces[k - 1];

            float xShift = piece.offset.x;
            float yShift = piece.offset.y;

            if (piece.rotated)
            {
                manifest += "        \"transform" + k + "\" : { \"matrix\" : [ [ -1.0, 0.0, 0.0, " + xShift + " ], [ 0.0, -1.0, 0.0, " + yShift + "], [ 0.0, 0.0, 1.0, 0.0 ], [ 0.0, 0.0, 0.0, 1.0 ] ] }" + extraChar(k) + "\n";
            }
            else {
                manifest += "        \"transform" + k + "\" : { \"matrix\" : [ [ 0.0, -1.0, 0.0, " + xShift + " ], [ 1.0, 0.0, 0.0, " + yShift + "], [ 0.0, 0.0, 1.0, 0.0 ], [ 0.0, 0.0, 0.0, 1.0 ] ] }" + extraChar(k) + "\n";
            }
        }

        manifest += "    }\n";

        manifest += "}";

        // note: Encoding.Default makes a bom first block - swims over into actual data when read
        return Encoding.UTF8.GetBytes(manifest);
    }

    #endregion

    /// Lays out the pieces on plates of the given size. Returns two lists: the plates that were packed,
    /// and the plates holding single pieces too large for any plate.
	public static List<List<PiecePlace[]>> LayoutPieces ( PiecePlace[] modelPieces, Vector2 plateDims, float scale, bool center )
    {
        // nested delegate-ized function to toggle the orientation of the part, against the
        // bounds that hold it.
        Action<PiecePlace, bool> rotateBounds = (PiecePlace piece_, bool counter) =>
        {
            Vector3 mini = new Vector3();
            Vector3 maxi = new Vector3();
            if (counter) // rotate 90 degrees counter-clockwise
            {
                mini = new Vector3
                (
                    -piece_.maxBounds.y, // x
                     piece_.minBounds.x, // y
                     piece_.minBounds.z  // z
                );
                maxi = new Vector3
                (
                    -piece_.minBounds.y, // x
                     piece_.maxBounds.x, // y
                     piece_.maxBounds.z  // z
                );
            }
            else // clock
            {
                mini = new Vector3
                (
                    piece_.minBounds.y,  // x
                    -piece_.maxBounds.x, // y
                    piece_.minBounds.z   // z
                );
                maxi = new Vector3
                (
                    piece_.maxBounds.y,  // x
                    -piece_.minBounds.x, // y
                    piece_.maxBounds.z   // z
                );
            }

            piece_.minBounds = mini;
            piece_.maxBounds = maxi;
            piece_.extent = piece_.maxBounds - piece_.minBounds;

            // swap width and height to keep the orientation intact
            int tmp = piece_.width;
            piece_.width = piece_.height;
            piece_.height = tmp;
        };

        // size the parts, rotating anything too large for the plate
        PiecePlace piece = null;
        for (int i = 0; i < modelPieces.Length; ++i)
        {
            piece = modelPieces[i];

            if (!piece.omit)
            {
                // the canonical part is non-rotated - width maps to x, height to y
                piece.height = (int)(piece.extent.y * scale);
                piece.width = (int)(piece.extent.x * scale);

                // return to the canonical orientation
                if (piece.rotated)
                {
                    rotateBounds(piece, false);
                    piece.rotated = false;
                }

                // rotate larger parts
                if (piece.height > plateDims.y || piece.width > plateDims.x)
                {
                    rotateBounds(piece, true);
                    piece.rotated = true;
                }
            }
        }

        // better copies for doing layout work
        List<PiecePlace> pcs = new List<PiecePlace>(modelPieces);

        // first, consider as many parts as might ever go onto a plate
        int numToPlace = modelPieces.Length;
        int numChosen = 0;
        List<PiecePlace[]> layout = new List<PiecePlace[]>();
        for (int i = 0; i < pcs.Count; ++i)
        {
            // if we can't possibly fit this at all, put it into Fail list
            // (also, if it's omitted, decrement numToPlace)
            piece = pcs[i];
            piece.plateIndex = -1;
            piece.fitted = false;

            if (piece.omit)
            {
                numToPlace--;
            }
            else if (piece.height > plateDims.y || piece.width > plateDims.x)
            {
                // this is a failure, create a new plate and set plate index appropriately
                piece.plateIndex = layout.Count; // remember, plateIndex == -1 eliminates a part from *any* plate

                // compute offset to put this on the plate ok
                piece.offset = new Vector2(-0.5f * (piece.minBounds.x + piece.maxBounds.x), -0.5f * (piece.minBounds.y + piece.maxBounds.y)) * scale;

                PiecePlace[] single = { piece };
                layout.Add(single);
                numToPlace--;
            }
            else // normal case where it's possible to fit in a plate
            {
                piece.fitted = true;
            }
        }

        // Create the bin packers, one per plate
        List<MaxRectsBinPack> plates = new List<MaxRectsBinPack>();
        bool allowRotations = true; // allow 90deg rotation

        plates.Add(new MaxRectsBinPack((int)plateDims.x, (int)plateDims.y, allowRotations));

        // keep going until all parts are placed
        while (numChosen < numToPlace)
        {
            // find best fit for all the parts
            int bestY = int.MaxValue;
            int bestX = int.MaxValue;

            Rect bestNode = new Rect();

            int theIndex = -1;
            int chosenOne = -1;
            bool wasRotated = false;
            for (int i = 0; i < pcs.Count; ++i)
            {
                piece = pcs[i];
                if (piece.omit || piece.plateIndex >= 0) // skip omitted and already placed pieces
                {
                    continue;
                }

                int w = piece.width;
                int h = piece.height;

                // consider this piece against all plates
                for (int j = 0; j < plates.Count; ++j)
                {
                    int scoreA = 0;
                    int scoreB = 0;
                    Rect r = plates[j].ScoreRect(w, h, MaxRectsBinPack.FreeRectChoiceHeuristic.RectBestShortSideFit, ref scoreA, ref scoreB);

                    // Found a better plate for this shape
                    if (scoreA < bestY || ((scoreA == bestY && scoreB < bestX)))
                    {
                        bestY = scoreA;
                        bestX = scoreB;

                        bestNode = r;
                        chosenOne = i;
                        theIndex = j;
                        wasRotated = (w == bestNode.height);
                    }
                }
            }

            // have we found a piece to place?
            if (chosenOne >= 0)
            {
                // put it away in the chosen plate
                plates[theIndex].PlaceRect(bestNode);

                piece = pcs[chosenOne];

                // rotate to how the bbox admits the placement
                if (wasRotated)
                {
                    rotateBounds(piece, true);
                    piece.rotated = !piece.rotated;
                }

                // assign plate index to part
                piece.plateIndex = theIndex;
                Vector2 p = piece.offset;
                p.x = bestNode.x - piece.minBounds.x * scale;
                p.y = bestNode.y - piece.minBounds.y * scale;
                piece.offset = p;

                numChosen++;
            }
            else
            {
                // no plate existed where that part could be inserted, create one plate
                plates.Add(new MaxRectsBinPack((int)plateDims.x, (int)plateDims.y, allowRotations));
            }
        }

        // convert the packed plates back to arrays of PiecePlaces
        List<PiecePlace[]> retVal = new List<PiecePlace[]>(plates.Count);
        for (int plateIndex = 0; plateIndex < plates.Count; ++plateIndex)
        {
            PiecePlace[] piecesForPlate = new PiecePlace[numChosen];
            int j = 0;

            // get local maxes for the centering step
            float maxX = float.NegativeInfinity;
            float maxY = float.NegativeInfinity;

            for (int i = 0; i < pcs.Count; ++i)
            {
                piece = pcs[i];
                if (piece.fitted && piece.plateIndex == plateIndex)
                {
                    maxX = Mathf.Max(maxX, piece.offset.x + scale * piece.maxBounds.x);
                    maxY = Mathf.Max(maxY, piece.offset.y + scale * piece.maxBounds.y);

                    piecesForPlate[j] = piece;
                    j++;
                }
            }

            if (j > 0) // plates with no chosen parts are discarded
            {
                // trim to necessary size
                Array.Resize<PiecePlace>(ref piecesForPlate, j);

                // make plate be relative to plate center
                Vector2 halfDims = plateDims * -0.5f;

                if (center)
                {
                    halfDims += new Vector2((plateDims.x - maxX) * 0.5f, (plateDims.y - maxY) * 0.5f);
                }

                for (int i = 0; i < j; ++i)
                {
                    piecesForPlate[i].offset += halfDims;
                }

                retVal.Add(piecesForPlate);
            }
        }

        var lastList = new List<List<PiecePlace[]>>();

        // first the plates we created
        lastList.Add(retVal);

        // next, the fail plates
        lastList.Add(layout);

        return lastList;
    }

    #region Suspension

    private bool suspended;

    public void SuspendFerrisWheel()
    {
        this.ToggleAllOrNoParts(true);
        this.SetupPieceFlight(null);
        this.SetupFerrisPlates(null);    // just one plate

        if (bot != null)
        {
            botPosCurve = new LinearInterpol(bot.position, botOrgPos, plateAnimLen);
            botRotCurve = new SphericalInterpol(bot.rotation, botOrgRot, plateAnimLen);

            botPosCurve.timeWarp = Interpol.SineSlowStartEnd;
            botRotCurve.timeWarp = Interpol.SineSlowStartEnd;

            this.appState.transition = true;
        }

        this.suspended = true;
    }

    public void RestoreFerrisWheel()
    {
        this.layout = this.GetBuildPlateLayout();

        // Put together an array of plates for Ferris wheel to hold parts
        SetupFerrisPlates(layout);

        // Initialize animation data for movement, rotation of parts into build plates
        SetupPieceFlight(layout);
        this.ToggleAllOrNoParts(false);
        this.suspended = false;

        this.botOrgPos = botPosCurve == null ? bot.position : botPosCurve.VVector3(float.PositiveInfinity);
        this.botOrgRot = botRotCurve == null ? bot.rotation : botRotCurve.VQuaternion(float.PositiveInfinity);

        this.MoveBot();
    }

    #endregion

    /// Builds the Ferris wheel's plates for the given layout: stacks them by height,
    /// adds or removes cars as needed and animates them into position.
    private void SetupFerrisPlates(List<PiecePlace[]> layout)
    {
        // Go over plate data, numbering plates and packing stuff onto them
        Mesh gridCarMesh = null;
        foreach (MeshFilter childMf in this.protoPlate.GetComponentsInChildren<MeshFilter>(true))
        {
            // get car mesh once
            var childXform = childMf.gameObject;
            gridCarMesh = childXform.GetComponent<MeshFilter>().sharedMesh;
            break;
        }

        var plateScale = Vector2.zero;

        if (gridCarMesh != null)
        {
            plateScale = plateDimensions / 100f;

            // we're going to use 2 of 3 scales, to ignore the height dimension
            plateScaleAvg = (plateScale.x + plateScale.y) * 0.5f;

            // compute new size for plates as mesh axis max and the current override scales
            Vector3 sph = gridCarMesh.bounds.size;
            plateSize = Mathf.Max(sph.x, Mathf.Max(sph.y, sph.z));

            // also scale this up by the average of the plate size scales
            plateSize *= plateScaleAvg;
        }

        int numPlates = layout != null ? layout.Count : 0;
        float[] layoutHeights = new float[numPlates];
        int i;

        // make shelf heights
        for (i = 1; i < numPlates; ++i)
        {
            PiecePlace[] plate = layout[i];
            float maxHeight = 0f;
            for (int j = 0; j < plate.Length; j++) {
                maxHeight = Mathf.Max(maxHeight, plate[j].extent.y * Const.PART_SIZES[partSize]);
            }

            // a static margin, slightly increased with the average plate scale
            float margin = 0.5f * plateHeightMargin + 0.5f * (plateHeightMargin * plateScaleAvg);

            layoutHeights[i] = layoutHeights[i - 1] + (maxHeight * plateHeightFactor + margin);
        }

        for (i = 1; i < numPlates; ++i)
        {
            layoutHeights[i] *= partScale;
        }

        // make ferris and animate cars into position
        // compute height position for each current car
        GameObject[] cars = ferrisWheel.GetCars();

        // now transition the cars into plates, removing and adding to make it happen
        int c = 0;
        float animStart = Time.time;
        float moveEnd = animStart;

        // add status color fade
        float addEnd = animStart + plateAnimLen * 0.25f;
        float middle = ferrisWheel.Bottom + ferrisWheel.height * 0.5f;

        // move as many up to the center-most as are needed
        i = 0;
        for (; i < cars.Length && c < numPlates && layoutHeights[c] <= middle; i++)
        {
            ferrisWheel.SetCarPosition(cars[i], new Vector3(0.0f, layoutHeights[c++], 0.0f), plateAnimLen, animStart, Interpol.SineSlowStartEnd);
        }

        // either add or remove cars to accomodate
        int carDelta = numPlates - cars.Length;
        float end = 0.0f;
        float start = 0.0f;
        AlphaFader af = null;

        if (carDelta > 0)
        {
            start = 0.25f * plateAnimLen / carDelta;

            for (int j = 0; j < carDelta; j++)
            {
                // (add extra plates here)
                GameObject newPlate = UnityEngine.Object.Instantiate(protoPlate);
                int cx = c + j;

                newPlate.name = "Plate" + cx;

                newPlate.transform.parent = ferrisWheel.transform;
                newPlate.transform.localPosition = new Vector3(-plateSize * flyDistance, layoutHeights[cx], 0.0f);
                newPlate.transform.localRotation = protoPlate.transform.localRotation;

                // does a fade up after coming on stage
                end = addEnd + j * start;
                ferrisWheel.AddCar(newPlate);
                ferrisWheel.SetCarPosition(newPlate, new Vector3(0.0f, layoutHeights[cx], 0.0f), plateAnimLen * 0.6f, end, Interpol.SineSlowEnd);

                // active plates fade in gracefully while plate animation occurs
                bool fail = (cars.Length + j) < numFailPlates;
                AlphaFader fader = new AlphaFader(newPlate, plateMaterial, new LinearInterpol(0f, 1f, plateAnimLen * 0.5f, end + plateAnimLen * 0.15f), new LinearInterpol(fail ? failPlateColor : goodPlateColor));

                ferrisWheel.SetCarFader(newPlate, fader);
                newPlate.SetActive(true);           // fading into the ferrisWheel
            }

            c = c + carDelta;
        }
        else if (carDelta < 0)
        {
            // (remove some cars here)
            carDelta = -carDelta;
            start = 0.1f * plateAnimLen / carDelta;

            for (int j = 0; j < carDelta; j++)
            {
                // move old active car out of the screen, delayed a little
                GameObject carGame = cars[c + j];
                end = moveEnd + (carDelta - j) * start;
                Vector3 xlate = ferrisWheel.GetCarPosition(carGame, animStart);

                ferrisWheel.SetCarPosition(carGame, new Vector3(-plateSize * flyDistance, xlate.y, 0.0f), plateAnimLen, end);
                af = ferrisWheel.GetCarFader(carGame);
                af.alphaCurve = new LinearInterpol(1f, 0f, plateAnimLen * 0.3f, end);

                // after moving out, remove the car entirely
                ferrisWheel.RemoveCar(carGame, FerrisWheel.RemoveMethod.Destroy, animStart + plateAnimLen * 1.5f);
            }

            i = i + carDelta;
        }

        // now, advance the rest all the way
        for (; i < cars.Length && c < numPlates; i++) {
            ferrisWheel.SetCarPosition( cars[i], new Vector3( 0.0f, layoutHeights[c++], 0.0f), plateAnimLen, animStart, Interpol.SineSlowStartEnd);
        }

        // scale the plate dims through to the plate meshes and set their status colors
        GameObject[] checkCars = ferrisWheel.GetCars();
        for ( i = 0; i < numPlates; i++ )
        {
            GameObject plateSurface = checkCars[i].GetMeshFilterChild();
            plateSurface.transform.localScale = new Vector3(plateScale.y, plateScale.x, 1f);	// transposed here

            af = ferrisWheel.GetCarFader(checkCars[i]);
            Color plateColor = i < numFailPlates ? failPlateColor : goodPlateColor;
            af.colorCurve.Set(plateColor, plateAnimLen * 0.4f);
        }
    }

    ///
    /// Calculate the move from model to print space (or back into the bot when layout is null)
    ///
    private bool SetupPieceFlight(List<PiecePlace[]> layout)
    {
        GameObject[] cars = ferrisWheel.GetCars();

        if (layout != null && cars.Length != layout.Count)
        {
            Debug.Log("Number of ferris plates and layout plates mismatch");
            return false;
        }

        // animate start from wherever it is as of start time
        float startTime = Time.time;

        for (int i = 0; i < placements.Length; i++)
        {
            PiecePlace piece = placements[i];
            PartAnim a = anims[i];
            Transform newXform = null;          // where the piece is going
            Transform oldXform = a.toCoords;   // where the piece is already

            // pick start and end target local coords
            Vector3 localOff = Vector3.zero;
            Vector3 newTarg = Vector3.zero;
            Quaternion newRot = Quaternion.identity;

            Vector3 botLocalPos = a.flyCurve.VVector3(float.PositiveInfinity);
            Quaternion botLocalRot = a.flyCurve.VQuaternion(float.PositiveInfinity);

            // arrive at most that much after departing
            float duration = plateAnimLen * 0.8f + UnityEngine.Random.value * 0.4f * plateAnimLen;
            float delay = startTime + UnityEngine.Random.value * 0.2f;        // small delay so action isn't all in unison

            Vector3 ferrisWheelPos = Vector3.zero;
            if (layout != null && !piece.omit)
            {
                GameObject plateObject = cars[layout.Count - piece.plateIndex - 1];      // ferris plates in reverse order as built
                newXform = plateObject.transform;
                localOff = new Vector3(piece.offset.x * partScale, Const.PART_Y_ADJUST, piece.offset.y * partScale);

                ferrisWheelPos = newXform.TransformPoint(localOff);

                newTarg = botLocalPos * 0.5f + ferrisWheelPos * 0.5f;
                newRot = Quaternion.Euler(270f, 270f, 0f); 
                if (piece.rotated)
                {
                    // assign 90 degree twist to part orientation as well as portrait versus landscape fitting
                    newRot = Quaternion.Euler(270f, 180f, 0f); 
                }

                if (oldXform.GetInstanceID() != newXform.GetInstanceID())
                {
                    if (oldXform.GetInstanceID() == bot.GetInstanceID())
                    {
                        Util.SetLayerRecursively(parts[i].gameObject, ferrisWheel.gameObject.layer);
                        newTarg.y = ferrisWheelPos.y;
                    }
                    else
                    {
                        // moving from one plate to another: shorter move, swinging out in front of the plates
                        duration *= 0.7f;

                        newTarg.z -= plateSize * 1.25f;		// where we are going out
                    }
                }
                else
                {
                    duration *= 0.3f; // skid
                }

                // engage fade in/out and scale animations
                a.partScaler.Set(Const.PART_SIZES[partSize], duration);
                if (oldXform == bot)
                {
                    a.partFader.alphaCurve = new LinearInterpol(a.partFader.alphaCurve.V(delay), 1.0f, duration * 0.5f);
                    a.botFader.alphaCurve = new LinearInterpol(a.botFader.alphaCurve.V(delay), botAlpha, duration * 0.5f);
                }

                // reenable the collider on this part
                parts[i].GetComponent<Collider>().enabled = true;
            }
            else      // fly back into the bot
            {
                // common case where floating parts fly back into the actual bot
                newXform = bot;

                // pick an appropriately placed floater
                Transform botPart = botParts[i];
                GameObject botObj = botPart != null ? botPart.gameObject.GetMeshFilterChild() : null;

                if (botObj != null)
                {
                    // need to recompute because we've been moved around
                    localOff = bot.InverseTransformPoint(botObj.transform.position);
                    newRot = (Quaternion.Inverse(bot.rotation) * botObj.transform.rotation);
                }

                // animate the parts so that they slide out, then scale and drop back into place
                duration *= 0.6f;
                a.partScaler.Set(1.0f, duration);

                a.partFader.alphaCurve = new LinearInterpol(a.partFader.alphaCurve.V(delay), 0.0f, duration * 0.3f, delay + duration * 0.7f);
                a.botFader.alphaCurve = new LinearInterpol(a.botFader.alphaCurve.V(delay), 1.0f, duration * 0.1f, delay + duration * 0.9f);

                newTarg.y = botLocalPos.y;

                newTarg.z -= plateSize * 0.5f;		// where we are going away from

                // deactivate the collider on this part
                parts[i].GetComponent<Collider>().enabled = false;
            }

            // add a flight animation
            if (oldXform != null && newXform != null)
            {
                if ((botLocalPos - ferrisWheelPos).magnitude > 0.0001f || botLocalRot != newRot)
                {
                    FlyBetweenCurve fc = new FlyBetweenCurve(oldXform, oldXform.InverseTransformPoint(botLocalPos), newXform, localOff, newTarg, Quaternion.Inverse(oldXform.rotation) * botLocalRot, newRot, duration, delay);
                    if (a.flyCurve.Position(startTime) < 1.0f)
                    {
                        // set a blender that will animate between the current and the desired position/state
                        a.flyCurve = new CurveBlender(a.flyCurve, fc, duration * 0.5f, delay);
                    }
                    else
                    {
                        a.flyCurve = fc;
                    }

                    a.fromCoords = a.toCoords;
                    a.toCoords = newXform;
                }
            }
        }

        return true;
    }

    // copy a part's mesh object and add a box collider for picking
    private GameObject CopyPart(GameObject part)
    {
        GameObject original = part.GetMeshFilterChild();

        GameObject retVal = GameObject.Instantiate(original);
        Util.SetLayerRecursively(retVal, ferrisWheel.gameObject.layer);

        BoxCollider boxInner = retVal.AddComponent<BoxCollider>();   // collider for clicks on the floating part
        boxInner.size = retVal.GetComponent<MeshFilter>().sharedMesh.bounds.size;

        return retVal;
    }

    // fade the bot back in and destroy the floating parts
    private void ResetParts()
    {
        // cleanup
        if (anims != null)
        {
            for (int i = 0; i < anims.Length; i++)
            {
                anims[i].botFader.Reset();
            }
        }

        DestroyParts();
    }

    private void DestroyParts()
    {
        if (parts != null)
        {
            for (int i = 0; i < parts.Length; i++)
            {
                Transform xform = parts[i];
                DestroyPart(xform);
            }
        }
    }

    private void DestroyPart(Transform xform)
    {
        if (xform != null)
        {
            if (xform.GetComponent<Renderer>() != null && xform.GetComponent<Renderer>().material != null)
            {
                UnityEngine.Object.Destroy(xform.GetComponent<Renderer>().material);
            }

            UnityEngine.Object.Destroy(xform.gameObject);
        }
    }

    // bumps hash code
    public void SetPartSize(int newSize) {
        this.partSize = newSize;
        this.stateHash.Bump();
    }

    public void SetSplitByColor(bool splitByColor) {
        this.splitByColor = splitByColor;

        AnimGUITexture anim = GameObject.Find("SplitByColorAnimation").GetComponent<AnimGUITexture>();
        if (anim != null) {
            anim.play = this.splitByColor;
        }
    }

    private List<Part> FilterOutFloating(List<Part> parts)
    {
        List<Part> output = new List<Part>(parts.Count);

        for (int i = 0; i < parts.Count; i ++)
        {
            Part part = parts[i];
            if (!part.Floating)
            {
                output.Add(part);
            }
        }

        return output;
    }

    private void ComputeTimeWeightEstimates()
    {
        this.totalTime = 0f;
        this.totalWeight = 0f;
        for (var i = 0; i < this.parts.Length; ++i)
        {
            if (!placements[i].omit)
            {
                this.totalTime += printTime[i] * Const.PART_SIZE_TIMEFACTORS[partSize] * dispComplexity[i];
                this.totalWeight += printWeight[i] * Const.PART_SIZE_WEIGHTFACTORS[partSize] * dispComplexity[i];
            }
        }

        this.totalTime *= this.settings.PrinterTimeFactor;

        int hrs = (int)Mathf.Floor(totalTime / 3600f);
        int min = (int)(Mathf.Round(totalTime - hrs * 3600f) / 60f);

        timeField.text = hrs + ":" + min.ToString("D2");

        int weightInGrams = (int)Mathf.Round(totalWeight); // convert to grams
        weightField.text = weightInGrams + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_MODEL_WEIGHT");
    }

    /// Compute the surface area and volume as if the parts were scaled at 100%
    private void ComputeBaseAreasAndVolumes()
    {
        this.baseAreas = new float[this.botParts.Length];
        this.baseVolumes = new float[this.botParts.Length];

        for (var i = 0; i < this.parts.Length; ++i)
        {
            GameObject bot = this.botParts[i].gameObject;
            if (bot != null)
            {
                GameObject botMesh = bot.GetMeshFilterChild();
                if (botMesh != null)
                {
                    Mesh theMesh = botMesh.GetComponent<MeshFilter>().sharedMesh;
                    float[] areasAndVolume = MeshUtils.MeshAreaAndVolume(theMesh, 50f);
                    
                    // convert results in mm to cm
                    this.baseAreas[i] = areasAndVolume[0] * 0.01f;
                    this.baseVolumes[i] = areasAndVolume[1] * 0.001f;
                    // 1 square centimeter = 100 square millimeter

                }
            }
            else {
                Debug.LogWarning("ComputeBaseAreasAndVolumes: GameObject was null");
            }
        }

    }

    private float DisplacementComplexity(Displacer displacer)
    {
        // parts without a displacement map use the plain estimate
        if (displacer == null) {
            return 1f;
        }
        
        DisplacementMap map = displacer.DispMap;
        if (map == null || map.IsEmpty()) {
            return 1f;
        }

        return 1.1f;
    }


    /// Calculates part bounds in CM
    private PiecePlace ComputeBounds(PiecePlace p)
    {
        float wall = 0.03f; // part grid cell centimenters

        Vector3 mini = p.minBounds;
        mini.x = (p.minBounds.x - wall) * 50f;
        mini.y = (p.minBounds.y - wall) * 50f;
        mini.z = (p.minBounds.z - wall) * 50f;
        p.minBounds = mini;

        Vector3 maxi = p.maxBounds;
        maxi.x = (p.maxBounds.x + wall) * 50f;
        maxi.y = (p.maxBounds.y + wall) * 50f;
        maxi.z = (p.maxBounds.z + wall) * 50f;
        p.maxBounds = maxi;

        p.extent = p.maxBounds - p.minBounds;

        return p;
    }

    /// reads parts in and computes bounding rects
    /// 
    /// The bounds of a part MUST reflect any correspondingly scaled Displacement Map!
    /// Measured in centimeters.
    private void ReadStructureData(List<Part> parts)
    {
        try
        {
            // resize data arrays to fit part count
            Array.Resize<string>(ref materials, parts.Count);
            Array.Resize<PiecePlace>(ref placements, parts.Count);
            int numParts = parts.Count;
            Array.Resize<GeomFileEntry>(ref geoms, numParts);


            var partEntryData = new Telretor.TDPartEntryDataSource();
            // for each part, record part-related state
            for (int i = 0; i < numParts; i++) {
                Part part = parts[i];       // get structureless "canonical" representation of part 

                // create a GEOM file entry for this part
                GeomFileEntry geom = Telretor.GeomEntryBuilder.BuildEntry(part, i, partEntryData);
                geoms[i] = geom;

                // create placement object for this piece
                PiecePlace placement = new PiecePlace();
                placement.index = i;
                placement.partID = geom.partID;
             
                Vector3 mini = placement.minBounds;

                Util.MinMax xyBounds = Util.GetBoundsForItemID(geom.partID);
                mini.x = xyBounds.Min.y;        // swapped
                mini.y = xyBounds.Min.x;
                placement.minBounds = mini;

                Vector3 maxi = placement.maxBounds;
                maxi.x = xyBounds.Max.y;      // swapped
                maxi.y = xyBounds.Max.x;
                placement.maxBounds = maxi;
                
                // convert the bounds to centimeters, including the wall margin
                placement = ComputeBounds(placement);

                placements[i] = placement;

                materials[i] = part.PaintMaterial;
            }
        }
        catch (Exception e)
        {
            Debug.Log("Parsing of Structure data failed: " + e);
        }
    }
}
