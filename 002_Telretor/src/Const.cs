using System;
using System.Threading;
using UnityEngine;

public static class Const {
    static Const() {
        if (PersistentDataPath == null) {
            Init();
        }
    }

    public static string PersistentDataPath { get; private set; }
    public static bool IsDebugBuild { get; private set; }
    public static int MainThreadId { get; private set; }

    //empty print num for cancellation
    public const int NOTBLUEPRINT = -1;

    //blueprints save path
    public const string BLUEPRINTS_FOLDER = "SaveData/blueprints";

    //app name
    public const string APPNAME = "ThingMaker Design";
    public const string APPURL = "http://app.example/design";
    public const string APPAGENT = "ThingMaker Design App";

    //faq URI
    public static readonly Uri FaqUri = new Uri("http://www.app.example/design/faq");

    //print constants
    public const int PRINT_TILEDIM = 32;       //tile map dimension
    public const float PRINT_SIZE_RATIO = 50f;  //print mm to voxel ratio
    public const float PRINT_MARGIN = 1.5f;     //printed structure margin (in voxels)
    public const int MAX_PRINT_VERTS = 120000; //max number of verts for printed models
    public const int MAX_PRINT_TRIS = 200000;  //max number of tris for printed models
    public const float PRINT_MAXEL = 0.5f;	//max emissive light by default
    public const float MAXEL_GROWTH = 0.7f;  //general expand rate of parts of material which is printable
    public const float PART_Y_ADJUST = -0.08f;  // non-zero y-offset for all parts
    public const float CANCEL_TIMEOUT = 15f;   //cancel is assumed dead if it takes more than 15 seconds
    public const string COLOR_MATERIALS_PATH = "Materials/PrintPaint/Default";
    public const string COLOR_MATERIALS_PREFIX = "PrintPaint_Default_";
    public const float MAX_EXIT_DELAY = 1f;  //max delay before closing app

    //Legal sizes within a print
    public static readonly float[] PART_SIZES = { 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f, 2.25f, 2.5f, 2.75f, 3f, };
    //Time factors
    public static readonly float[] PART_SIZE_TIMEFACTORS = { 0.25f, 0.55f, 1f, 1.6f, 2.25f, 3.2f, 4.1f, 5.4f, 6.7f, 8f, 9.3f, };
    //Weight factors
    public static readonly float[] PART_SIZE_WEIGHTFACTORS = { 0.15f, 0.45f, 1f, 1.8f, 2.6f, 3.8f, 5.1f, 6.9f, 8.7f, 10.5f, 12.3f, };

    //material exponents
    public const float MATERIAL_EXPONENT = 2.3f;
    public const float MATERIAL_EXPONENT_SMALL = 2.7f;

    [RuntimeInitializeOnLoadMethod]
    private static void Init() {
        PersistentDataPath = Application.persistentDataPath;
        IsDebugBuild = Debug.isDebugBuild;
        MainThreadId = Thread.CurrentThread.ManagedThreadId;
    }
}
