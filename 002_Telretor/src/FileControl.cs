/*
 * Keeps the selector's saved state and model files on disk. At startup Initialize takes one of
 * three paths: it converts a legacy JSON state file, seeds default models plus the bundled legacy
 * state on a first run, or loads the binary state file. Every path fills the shared static
 * SelectorState, and the code that fills it calls WriteState to save it to localstate.bin. Models
 * are stored one per file as Models/<guid>.bin, keyed by 32-character hex ids from GetShortGuid.
 * The migration code turns legacy JSON dictionaries into Structure objects before saving them
 * there.
 */
using UnityEngine;
using System.Collections.Generic;
using TelretorData;
using UnifiedIO;
using MiniJSON;

public static class FileControl
{
    /// <summary>
    /// Legacy JSON state path that Initialize checks for; it has the same value as
    /// STATEFILE_LEGACY, which ConvertLegacyData reads.
    /// </summary>
    private const string STATE_FILE = "localstate";
    private const string STATEFILE_LEGACY = "localstate";
    /// <summary>
    /// After a disk migration the legacy file is moved here, so later startups no longer see it and
    /// take the binary load path.
    /// </summary>
    private const string STATEFILE_LEGACY_BACKUP = "localstate.bak";

    /// <summary>
    /// Binary state file written by WriteState; once it exists, Initialize loads from it instead of
    /// migrating or seeding.
    /// </summary>
    private const string STATEFILE = "localstate.bin";
    /// <summary>
    /// Set only after SelectorState is non-null, so a failed load leaves this false and a later
    /// call to Initialize tries again.
    /// </summary>
    private static bool _isInitialized = false;

    public static bool cleanSaveFile = false;

    /// <summary>
    /// Shared state that every method here reads or changes; it is null until Initialize assigns
    /// it.
    /// </summary>
    public static SelectorState SelectorState { get; set;}

    /// <summary>
    /// Unity calls this automatically at load; the guard makes any later manual calls return at
    /// once.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void Initialize()
    {
        if (_isInitialized)
        {
            return;
        }

        /***** Legacy Conversion ********/
        if (File.Exists(STATE_FILE))
        {
            // The state must exist before conversion, because ConvertLegacyData adds guids and kit
            // names straight into it.
            SelectorState = new SelectorState();
            ConvertLegacyData();
            // The move happens after ConvertLegacyData has written localstate.bin, so the next run
            // finds only the binary file.
            File.Move(STATE_FILE, STATEFILE_LEGACY_BACKUP);
        }
        else if (!File.Exists(STATE_FILE) && !File.Exists(STATEFILE))
        {
            // First run with no state file of either kind: defaults are added first, then the
            // legacy state bundled in Resources is converted on top, so both sets of guids end up
            // in ModelGuids.
            SelectorState = new SelectorState();
            AddDefaultModels();
            ConvertLegacyData(true);
        }

        /****** END LEGACY CONVERSION ******/

        if (SelectorState == null)
        {
            // Reached only when a binary state file exists and neither branch above created a
            // fresh state.
            SelectorState = ProtoLoader.loadObjectFromPath<SelectorState>(STATEFILE);
        }

        if (SelectorState != null)
        {
            _isInitialized = true;
        }
    }

    private static void AddDefaultModels()
    {
        // Default models are saved under this folder, which is created if needed before any .bin
        // file is written into it.
        string rootDir = "Models/";
        if (!Directory.Exists(rootDir))
        {
            Directory.Create(rootDir);
        }

        // Maps each new model guid to its display order; it is filled by AddDefaultModel and then
        // saved as JSON.
        var orderDict = new Dictionary<string, object>();

        AddDefaultModel(orderDict, 1, "SaveData/blueprints/bling/11_heartnecklace");
        AddDefaultModel(orderDict, 0, "SaveData/blueprints/kits/14_universal");

        string orderDictStr = MiniJSON.Json.Serialize(orderDict);

        // With two defaults the saved text looks like {"<guidA>":1,"<guidB>":0}, where the
        // universal kit added second gets order 0.
        File.WriteText("SelectorPositions", orderDictStr);
    }

    /// <summary>
    /// Turns a bundled blueprint into a stand-alone model. SelectorState must already exist,
    /// because the guid is added to it and the state is written right away.
    /// </summary>
    private static void AddDefaultModel(Dictionary<string, object> orderDict, int order, string resourcePath)
    {
        Structure model = ProtoLoader.loadObjectFromResources<Structure>(resourcePath);
        // A fresh guid means each call creates a separate model file, even for the same
        // resourcePath.
        model.Guid = GetShortGuid();
        model.Type = Structure.StructureType.MODEL; //blueprint being converted to model
        model.blueprintID = -1;

        // Clears the blueprint flag on every part so the copy behaves as a plain model.
        foreach (Part part in model.Parts)
        {
            part.IsBlueprint = false;
        }


        ProtoLoader.saveObjectToPath<Structure>("Models/" + model.Guid + ".bin", model);


        SelectorState.ModelGuids.Add(model.Guid);

        // The state is saved after each model, so localstate.bin exists as soon as the first
        // default is added.
        WriteState();

        orderDict.Add(model.Guid, order);
    }

    public static Structure GetStructureFromGuid(string guid)
    {
        // Reads the file that AddDefaultModel or ConvertLegacyData saved for this guid.
        return ProtoLoader.loadObjectFromPath<Structure>("Models/" + guid + ".bin");
    }

    public static List<T> GetProtoDataFromPathByType<T>(string path) where T : ProtoBuf.IExtensible
    {
        // Results keep the enumeration order; only entries ending in ".bin" are loaded.
        string[] paths = Directory.EnumerateFiles(path);

        List<T> protoList = new List<T>();

        for (var i=0; i<paths.Length; ++i)
        {
            if (!paths[i].EndsWith(".bin"))
            {
                continue;
            }
            
            try
            {
                // A file that fails to load as T is logged and skipped, so the returned list can
                // be shorter than the number of .bin files.
                protoList.Add(ProtoLoader.loadObjectFromPath<T>(System.IO.Path.Combine(path,paths[i])));
            }
            catch(System.Exception)
            {
                Debug.LogError(paths[i] + " is not a " + typeof(T));
            }

        }

        return protoList;
    }

#region Migration 

    /// <summary>
    /// fromResources selects the bundled SaveData/localstate asset; otherwise the legacy file on
    /// disk is read.
    /// </summary>
    private static void ConvertLegacyData(bool fromResources = false)
    {
        string json = null;

        if (fromResources)
        {
            TextAsset localStateJSON = Resources.Load<TextAsset>("SaveData/" + STATEFILE_LEGACY);
            if (localStateJSON != null)
            {
                json = localStateJSON.text;
            }
        }
        else
        {
            json = File.ReadText(STATEFILE_LEGACY);
        }

        Dictionary<string, object> outerDict = Json.Deserialize(json) as Dictionary<string, object>;
        // The legacy state lists structure names under "Structures" and the index of the last one
        // used under "LastStructure".
        List<object> structures = outerDict["Structures"] as List<object>;

        // Returning here comes before WriteState, so nothing from this call is saved.
        if (structures == null)
        {
            Debug.LogError("Could not read legacy strucure data");
            return;
        }

        Dictionary<string, string> nameToGuidDict = new Dictionary<string, string>(structures.Count);

        // First pass: names starting with "cr" are models and get a new guid, recorded so the
        // second pass can name their files; every other name is kept as a kit name.
        for (int i = 0; i < structures.Count; ++i)
        {
            string name = structures[i] as string;
            if (name.StartsWith("cr")) //isModel
            {
                string guid = GetShortGuid();
                nameToGuidDict[name] = guid;
                SelectorState.ModelGuids.Add(guid);
            }
            else
            {
                SelectorState.KitNames.Add(name);
            }
        }

        //last structure
        int lastStructure = System.Convert.ToInt32(outerDict["LastStructure"]);
        // Only model names are in nameToGuidDict, so if the last structure was a kit, lastGuid
        // stays null. For example, with ["cr1","kitA"] and LastStructure 1, the lookup of "kitA"
        // fails and LastUsedModelGuid becomes null.
        string lastGuid = null;
        nameToGuidDict.TryGetValue(structures[lastStructure] as string, out lastGuid);

        SelectorState.LastUsedModelGuid = lastGuid;

        if (!Directory.Exists("Models"))
        {
            Directory.Create("Models");
        }

        // Second pass: each model's own JSON is converted and saved under the guid chosen in the
        // first pass.
        for (int i = 0; i < structures.Count; ++i)
        {
            string name = structures[i] as string;
            if (!name.StartsWith("cr"))
            {
                continue;
            }

            Dictionary<string, object> data = GetLegacyModelData(name);
            // A model whose data cannot be found is skipped, but its guid was already added to
            // ModelGuids in the first pass.
            if (data == null)
            {
                continue;
            }
            Structure structure = ConvertStructureLegacyDictToStructure(data);
            structure.Guid = nameToGuidDict[name];

            ProtoLoader.saveObjectToPath<Structure>("Models/" + structure.Guid + ".bin", structure);
        }

        // Saves the state once, after all model files are written.
        WriteState();

    }


    public static Structure ConvertStructureLegacyDictToStructure(Dictionary<string, object> modelData)
    {
        // Defaults to a model with no blueprint; a Meta.blueprintID entry turns it into a
        // blueprint with that id.
        Structure structure = new Structure();
        structure.Type = Structure.StructureType.MODEL;
        structure.blueprintID = -1;

        if (modelData.ContainsKey("Meta"))
        {
            Dictionary<string, object> metaDict = modelData["Meta"] as Dictionary<string, object>;
            if (metaDict.ContainsKey("blueprintID"))
            {
                int id = System.Convert.ToInt32(metaDict["blueprintID"]);
                structure.blueprintID = id;
                structure.Type = Structure.StructureType.BLUEPRINT;
            }
        }

        // Optional section. When it is absent, the three index fields below are not set at all;
        // when it is present, each missing index becomes -1.
        if (modelData.ContainsKey("Other"))
        {
            Dictionary<string, object> otherSection = modelData["Other"] as Dictionary<string, object>;


            if (otherSection.ContainsKey("environmentPositions"))
            {
                List<object> envPositions = otherSection["environmentPositions"] as List<object>;
                if (envPositions != null)
                {
                    for (var i = 0; i < envPositions.Count; ++i)
                    {
                        Dictionary<string, object> posDict = envPositions[i] as Dictionary<string, object>;
                        if (posDict == null)
                        {
                            continue;
                        }

                        float x = System.Convert.ToSingle(posDict["x"]);
                        float y = System.Convert.ToSingle(posDict["y"]);
                        float z = System.Convert.ToSingle(posDict["z"]);

                        structure.EnvironmentPositions.Add(new Position
                        {
                            X = x,
                            Y = y,
                            Z = z
                        });
                    }
                }


            }
            if (otherSection.ContainsKey("environmentRotations"))
            {
                List<object> envRotations = otherSection["environmentRotations"] as List<object>;
                if (envRotations != null)
                {
                    for (var i = 0; i < envRotations.Count; ++i)
                    {
                        string rotSting = envRotations[i] as string;
                        if(rotSting==null)
                        {
                            continue;
                        }
                        // Rotations are stored as text with one wrapping character at each end.
                        // For example, "(0.1, 0.2, 0.3, 0.9)" becomes "0.1, 0.2, 0.3, 0.9" and
                        // splits into four parts. float.Parse's default style accepts the leading
                        // spaces, and the invariant culture keeps '.' as the decimal point.
                        rotSting = rotSting.Substring(1, rotSting.Length - 2);
                        string[] rotDataStrings = rotSting.Split(',');


                        float x =  float.Parse(rotDataStrings[0], System.Globalization.CultureInfo.InvariantCulture); 
                        float y =  float.Parse(rotDataStrings[1], System.Globalization.CultureInfo.InvariantCulture);
                        float z =  float.Parse(rotDataStrings[2], System.Globalization.CultureInfo.InvariantCulture);
                        float w =  float.Parse(rotDataStrings[3], System.Globalization.CultureInfo.InvariantCulture);

                        structure.EnvironmentRotations.Add(new Rotation
                        {
                            X = x,
                            Y = y,
                            Z = z,
                            W = w

                        });
                    }
                }
            }

           

            if (otherSection.ContainsKey("skyIndex"))
            {
                structure.SkyIndex = System.Convert.ToInt32(otherSection["skyIndex"]);
            }
            else
            {
                structure.SkyIndex = -1;
            }
            
            if (otherSection.ContainsKey("foregroundIndex"))
            {
                structure.ForegroundIndex = System.Convert.ToInt32(otherSection["foregroundIndex"]);
            }
            else
            {
                structure.ForegroundIndex = -1;
            }
            
            if (otherSection.ContainsKey("backgroundIndex"))
            {
                structure.BackgroundIndex = System.Convert.ToInt32(otherSection["backgroundIndex"]);
            }
            else
            {
                structure.BackgroundIndex = -1;
            }
        }

        // build the structure

        List<object> parts = modelData["Structure"] as List<object>;

        for (int i = 0; i < parts.Count; ++i)
        {
            Dictionary<string, object> partDict = parts[i] as Dictionary<string, object>;

            

            Part part = new Part();
            part.IsBlueprint = System.Convert.ToBoolean(partDict["isBlueprint"]);
            part.Order = System.Convert.ToInt32(partDict["order"]);
            part.PartName = System.Convert.ToString(partDict["partName"]);

            Position position = new Position();
            position.X = System.Convert.ToSingle(partDict["positionX"]);
            position.Y = System.Convert.ToSingle(partDict["positionY"]);
            position.Z = System.Convert.ToSingle(partDict["positionZ"]);

            part.Position = position;

            Rotation rotation = new Rotation();
            rotation.X = System.Convert.ToSingle(partDict["rotationX"]);
            rotation.Y = System.Convert.ToSingle(partDict["rotationY"]);
            rotation.Z = System.Convert.ToSingle(partDict["rotationZ"]);
            rotation.W = System.Convert.ToSingle(partDict["rotationW"]);

            part.Rotation = rotation;


            part.PaintMaterial = System.Convert.ToString(partDict["paintMaterial"]);

            // connections
            List<object> jointConnections = partDict["jointConnectedParts"] as List<object>;
            // Connections are kept as integer values in their stored order.
            for (var j = 0; j < jointConnections.Count; ++j)
            {
                part.JointConnectedParts.Add(System.Convert.ToInt32(jointConnections[j]));
            }

            List<object> socketConnections = partDict["socketConnectedParts"] as List<object>;
            for (var j = 0; j < socketConnections.Count; ++j)
            {
                part.SocketConnectedParts.Add(System.Convert.ToInt32(socketConnections[j]));
            }

            //displacers
            Dictionary<string, object> displacerData = partDict["displacerData"] as Dictionary<string, object>;


            // Layers are optional, but displacerData itself must be present on every part.
            if (displacerData.ContainsKey("layers"))
            {
                var layers = displacerData["layers"] as List<object>;

                for (var l = 0; l < layers.Count; ++l)
                {
                    Dictionary<string, object> layerDict = layers[l] as Dictionary<string, object>;

                    // Each layer's tile lists below are copied separately, each keeping its own
                    // stored order.
                    DisplacerLayer layer = new DisplacerLayer
                    {
                        BlendFunc = System.Convert.ToInt32(layerDict["blendFunc"]),
                        BlendParam1 = System.Convert.ToInt32(layerDict["blendParam1"]),
                        BlendParam2 = System.Convert.ToInt32(layerDict["blendParam2"]),
                        BlendParam3 = System.Convert.ToInt32(layerDict["blendParam3"]),
                        BlendImages = System.Convert.ToBoolean(layerDict["blendImages"]),
                        BlendWeights = System.Convert.ToBoolean(layerDict["blendWeights"]),
                        TileRows = System.Convert.ToInt32(layerDict["tileRows"]),
                        TileColumns = System.Convert.ToInt32(layerDict["tileColumns"])

                    };

                    List<object> weights = layerDict["weights"] as List<object>;
                    for (var w = 0; w < weights.Count; ++w)
                    {
                        layer.Weights.Add(System.Convert.ToInt32(weights[w]));
                    }

                    List<object> tileKits = layerDict["tileKits"] as List<object>;
                    for (var t = 0; t < tileKits.Count; ++t)
                    {
                        layer.TileKits.Add(System.Convert.ToInt32(tileKits[t]));
                    }

                    List<object> tileIDs = layerDict["tileIDs"] as List<object>;
                    for (var t = 0; t < tileIDs.Count; ++t)
                    {
                        layer.TileIDs.Add(System.Convert.ToInt32(tileIDs[t]));
                    }

                    List<object> tileXs = layerDict["tileXs"] as List<object>;
                    for (var t = 0; t < tileXs.Count; ++t)
                    {
                        layer.TileXs.Add(System.Convert.ToInt32(tileXs[t]));
                    }

                    List<object> tileYs = layerDict["tileYs"] as List<object>;
                    for (var t = 0; t < tileYs.Count; ++t)
                    {
                        layer.TileYs.Add(System.Convert.ToInt32(tileYs[t]));
                    }

                    part.DisplacerData.Add(layer);
                }
            }

            structure.Parts.Add(part);
        }

        return structure;
    }

    private static Dictionary<string, object> GetLegacyModelData(string name)
    {
        // Looks in bundled Resources first and falls back to a file on disk with the same name.
        TextAsset model = Resources.Load<TextAsset>("SaveData/" + name);

        string json = null;
        if ( model == null )
        {
            json = File.Exists(name) ? File.ReadText(name) : null;
        }
        else
        {
            json = model.text;
        }
        // A missing file and an empty file are treated the same way: an error is logged and null
        // is returned, so the caller skips that model.
        if (json == null || json.Length == 0)
        {
            Debug.LogError("Could not find the structure you were looking for.");
            return null;
        }

        return Json.Deserialize(json) as Dictionary<string, object>;
    }

#endregion


    #region Helpers

    public static void WriteState()
    {
        // Writes the whole SelectorState at once; callers invoke this after each change they want
        // saved.
        ProtoLoader.saveObjectToPath(STATEFILE, SelectorState);
    }

    //generate unique ids
    public static string GetShortGuid()
    {
        // Guid.ToByteArray gives 16 bytes, and each is written as two uppercase hex digits, so the
        // result is always 32 characters long. For example, byte 10 becomes "0A".
        byte[] guidBytes = System.Guid.NewGuid().ToByteArray();
        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        for (int i = 0; i < guidBytes.Length; ++i)
        {
            builder.Append(string.Format("{0:X2}", guidBytes[i]));
        }

        return builder.ToString();
    }



    #endregion
}
