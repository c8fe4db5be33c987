/*
 * Defines the protobuf-net message classes for saved scenes and built structures, and silences
 * warnings about missing XML docs and obsolete use until the matching restore at the end. A Scene
 * lists Props plus separate position and rotation lists. A Structure lists Parts, and each Part
 * can hold DisplacerLayer records and further Parts in SubParts, so a tree of any depth is written
 * by recursion. Position and Rotation are the three- and four-float records used throughout;
 * Structure also references SparkAsset, while SelectorState and Spine are standalone. The classes
 * hold no logic, and the ProtoMember numbers, not member names or source order, fix the wire
 * layout, so renumbering a member breaks reading existing data.
 */
#pragma warning disable CS1591, CS0612
#region Designer generated code

using System;
using System.Collections.Generic;
namespace TelretorData {

    /// <summary>
    /// Both fields are required, so they are written on every serialize even when zero or false;
    /// the long ID uses plain varint encoding, where any negative value costs ten bytes.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"SparkAsset")]
    [global::System.Serializable]
    public class SparkAsset : global::ProtoBuf.IExtensible
    {
        private long _SparkAssetID;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"SparkAssetID", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long SparkAssetID
        {
            get { return _SparkAssetID; }
            set { _SparkAssetID = value; }
        }
        /// <summary>
        /// Being required, the flag is always written: a one-byte tag plus one byte for 0 or 1.
        /// </summary>
        private bool _IsPublic;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"IsPublic", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool IsPublic
        {
            get { return _IsPublic; }
            set { _IsPublic = value; }
        }
        /// <summary>
        /// Holds fields read with numbers this class does not declare; protobuf-net writes them out
        /// again when the object is serialized, so unknown data survives a read-and-write round
        /// trip.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;

        /// <summary>
        /// Called by protobuf-net. With createIfMissing false it hands back whatever the field
        /// holds, which stays null until unknown data is met; with true it creates the store in the
        /// field first.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// Three required floats, each written as a fixed four-byte value after a one-byte tag, so
    /// every Position body is 15 bytes; Spine reuses this class to hold orientations.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Position")]
    [global::System.Serializable]
    public class Position : global::ProtoBuf.IExtensible
    {

        private float _X;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"X", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float X
        {
            get { return _X; }
            set { _X = value; }
        }
        private float _Y;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"Y", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float Y
        {
            get { return _Y; }
            set { _Y = value; }
        }
        private float _Z;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"Z", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float Z
        {
            get { return _Z; }
            set { _Z = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// Four floats with the same fixed four-byte encoding as Position, so every body is 20 bytes;
    /// values are stored exactly as assigned.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Rotation")]
    [global::System.Serializable]
    public class Rotation : global::ProtoBuf.IExtensible
    {

        private float _X;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"X", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float X
        {
            get { return _X; }
            set { _X = value; }
        }
        private float _Y;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"Y", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float Y
        {
            get { return _Y; }
            set { _Y = value; }
        }
        private float _Z;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"Z", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float Z
        {
            get { return _Z; }
            set { _Z = value; }
        }
        private float _W;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"W", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float W
        {
            get { return _W; }
            set { _W = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// A placed item: an int ID, a Position, a Rotation and a resource string. The constructor
    /// leaves Position and Rotation null and nothing here creates them, so callers must assign both
    /// before writing.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Prop")]
    [global::System.Serializable]
    public class Prop : global::ProtoBuf.IExtensible
    {

        /// <summary>
        /// Plain varint encoding; always written because it is required, so an Id of 0 still costs
        /// two bytes.
        /// </summary>
        private int _Id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"Id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        private Position _Position;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"Position", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Position Position
        {
            get { return _Position; }
            set { _Position = value; }
        }
        private Rotation _Rotation;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"Rotation", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Rotation Rotation
        {
            get { return _Rotation; }
            set { _Rotation = value; }
        }
        private string _ResourceLocation;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"ResourceLocation", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string ResourceLocation
        {
            get { return _ResourceLocation; }
            set { _ResourceLocation = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// Three string lists and one optional string. The lists are get-only and created with the
    /// object, so protobuf-net appends the items it reads to the existing list; deserializing into
    /// an already filled object therefore adds to its lists instead of replacing them.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"SelectorState")]
    [global::System.Serializable]
    public class SelectorState : global::ProtoBuf.IExtensible
    {
        private readonly List<string> _KitNames = new List<string>();
        [global::ProtoBuf.ProtoMember(1, Name = @"KitNames", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<string> KitNames
        {
            get { return _KitNames; }
        }

        private readonly List<string> _ModelGuids = new List<string>();
        [global::ProtoBuf.ProtoMember(2, Name = @"ModelGuids", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<string> ModelGuids
        {
            get { return _ModelGuids; }
        }

        private readonly List<string> _GalleryGuids = new List<string>();
        [global::ProtoBuf.ProtoMember(3, Name = @"GalleryGuids", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<string> GalleryGuids
        {
            get { return _GalleryGuids; }
        }

        /// <summary>
        /// Omitted on write when it equals the DefaultValue. The field initializer and the
        /// attribute must stay equal; otherwise a value equal to the attribute would be skipped on
        /// write and come back as the initializer on read.
        /// </summary>
        private string _LastUsedModelGuid = "";
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"LastUsedModelGuid", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string LastUsedModelGuid
        {
            get { return _LastUsedModelGuid; }
            set { _LastUsedModelGuid = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// ModelPositions with ModelRotations, and EnvironmentPositions with EnvironmentRotations, are
    /// separate repeated fields; nothing in this class keeps their lengths equal or pairs their
    /// items by index.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Scene")]
    [global::System.Serializable]
    public class Scene : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Get-only list; each Prop read during deserialization is appended to it.
        /// </summary>
        private readonly List<Prop> _Props = new List<Prop>();
        [global::ProtoBuf.ProtoMember(1, Name = @"Props", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Prop> Props
        {
            get { return _Props; }
        }

        private readonly List<Position> _ModelPositions = new List<Position>();
        [global::ProtoBuf.ProtoMember(2, Name = @"ModelPositions", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Position> ModelPositions
        {
            get { return _ModelPositions; }
        }

        private readonly List<Rotation> _ModelRotations = new List<Rotation>();
        [global::ProtoBuf.ProtoMember(3, Name = @"ModelRotations", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Rotation> ModelRotations
        {
            get { return _ModelRotations; }
        }

        private string _Guid;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"Guid", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string Guid
        {
            get { return _Guid; }
            set { _Guid = value; }
        }
        /// <summary>
        /// Optional reference: a null value is not written, and it stays null when field 5 is
        /// absent, so readers must check it before use. rootRotation below follows the same rule.
        /// </summary>
        private Position _rootPosition = null;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"rootPosition", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Position rootPosition
        {
            get { return _rootPosition; }
            set { _rootPosition = value; }
        }
        private Rotation _rootRotation = null;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"rootRotation", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Rotation rootRotation
        {
            get { return _rootRotation; }
            set { _rootRotation = value; }
        }
        private readonly List<Position> _EnvironmentPositions = new List<Position>();
        [global::ProtoBuf.ProtoMember(7, Name = @"EnvironmentPositions", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Position> EnvironmentPositions
        {
            get { return _EnvironmentPositions; }
        }

        private readonly List<Rotation> _EnvironmentRotations = new List<Rotation>();
        [global::ProtoBuf.ProtoMember(8, Name = @"EnvironmentRotations", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Rotation> EnvironmentRotations
        {
            get { return _EnvironmentRotations; }
        }

        /// <summary>
        /// Defaults to 4: a Scene whose SkyIndex is 4 omits field 9 entirely, and a message lacking
        /// field 9 reads back as 4, not 0.
        /// </summary>
        private int _SkyIndex = (int)4;
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"SkyIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue((int)4)]
        public int SkyIndex
        {
            get { return _SkyIndex; }
            set { _SkyIndex = value; }
        }
        private int _BackgroundIndex = (int)0;
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"BackgroundIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue((int)0)]
        public int BackgroundIndex
        {
            get { return _BackgroundIndex; }
            set { _BackgroundIndex = value; }
        }
        /// <summary>
        /// Same default rule with 5; BackgroundIndex above uses 0.
        /// </summary>
        private int _ForegroundIndex = (int)5;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"ForegroundIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue((int)5)]
        public int ForegroundIndex
        {
            get { return _ForegroundIndex; }
            set { _ForegroundIndex = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// Carries environment and index settings like Scene's, but under different field numbers
    /// (SkyIndex is 7 here and 9 in Scene), so bytes written for one class do not read correctly as
    /// the other. Field numbers 3 and 10 are not used.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Structure")]
    [global::System.Serializable]
    public class Structure : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Only Character and Jewelry carry ProtoEnum names. The upper-case names and EMBODIMENT
        /// are aliases with the same numbers, so they serialize as 1 or 2 and cannot be told apart
        /// after reading; for a value shared by several names, .NET's Enum.ToString may return any
        /// of them.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"StructureCategory")]
        public enum StructureCategory
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"Character", Value=1)]
            Character = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"Jewelry", Value=2)]
            Jewelry = 2,
            CHARACTER = Character,
            JEWELRY = Jewelry,
            EMBODIMENT = Jewelry,
        }

        /// <summary>
        /// Same alias scheme: MODEL and PartAssembly equal Structure (1) and BLUEPRINT equals
        /// Blueprint (2); only ConstructedBlueprint (3) has a single name.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"StructureType")]
        public enum StructureType
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"Structure", Value=1)]
            Structure = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"Blueprint", Value=2)]
            Blueprint = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"ConstructedBlueprint", Value=3)]
            ConstructedBlueprint = 3,
            MODEL = Structure,
            BLUEPRINT = Blueprint,
            PartAssembly = Structure,
        }

        /// <summary>
        /// Top-level parts; deeper parts live in each Part's SubParts.
        /// </summary>
        private readonly List<Part> _Parts = new List<Part>();
        [global::ProtoBuf.ProtoMember(1, Name = @"Parts", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Part> Parts
        {
            get { return _Parts; }
        }

        private string _Guid;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"Guid", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string Guid
        {
            get { return _Guid; }
            set { _Guid = value; }
        }
        /// <summary>
        /// Defaults to -1. A negative value written as a TwosComplement varint costs ten bytes, but
        /// -1 itself is never written because it equals the default, and an absent field reads back
        /// as -1.
        /// </summary>
        private int _blueprintID = -1;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"blueprintID", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(-1)]
        public int blueprintID
        {
            get { return _blueprintID; }
            set { _blueprintID = value; }
        }
        private readonly List<Position> _EnvironmentPositions = new List<Position>();
        [global::ProtoBuf.ProtoMember(5, Name = @"EnvironmentPositions", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Position> EnvironmentPositions
        {
            get { return _EnvironmentPositions; }
        }

        private readonly List<Rotation> _EnvironmentRotations = new List<Rotation>();
        [global::ProtoBuf.ProtoMember(6, Name = @"EnvironmentRotations", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Rotation> EnvironmentRotations
        {
            get { return _EnvironmentRotations; }
        }

        private int _SkyIndex = (int)4;
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"SkyIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue((int)4)]
        public int SkyIndex
        {
            get { return _SkyIndex; }
            set { _SkyIndex = value; }
        }
        private int _BackgroundIndex = (int)0;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"BackgroundIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue((int)0)]
        public int BackgroundIndex
        {
            get { return _BackgroundIndex; }
            set { _BackgroundIndex = value; }
        }
        private int _ForegroundIndex = (int)5;
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"ForegroundIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue((int)5)]
        public int ForegroundIndex
        {
            get { return _ForegroundIndex; }
            set { _ForegroundIndex = value; }
        }
        /// <summary>
        /// Defaults to StructureType.Structure (1), so a value of 1 is omitted under any of its
        /// alias names; enum values travel as varints of their numbers.
        /// </summary>
        private Structure.StructureType _Type = global::TelretorData.Structure.StructureType.Structure;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"Type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::TelretorData.Structure.StructureType.Structure)]
        public Structure.StructureType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        private string _StructureName = "";
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"StructureName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string StructureName
        {
            get { return _StructureName; }
            set { _StructureName = value; }
        }
        /// <summary>
        /// Optional nested message: omitted when null, and left null when absent on read.
        /// </summary>
        private SparkAsset _SparkAsset = null;
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = @"SparkAsset", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public SparkAsset SparkAsset
        {
            get { return _SparkAsset; }
            set { _SparkAsset = value; }
        }
        /// <summary>
        /// Also -1 by default, with the same omit-on-default behaviour as blueprintID.
        /// </summary>
        private int _SelectorIndex = -1;
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"SelectorIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(-1)]
        public int SelectorIndex
        {
            get { return _SelectorIndex; }
            set { _SelectorIndex = value; }
        }
        /// <summary>
        /// Defaults to Character (1), so 1, under either of its names, is omitted on write, while
        /// Jewelry and its aliases are written as 2.
        /// </summary>
        private Structure.StructureCategory _Category = global::TelretorData.Structure.StructureCategory.Character;
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = @"Category", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::TelretorData.Structure.StructureCategory.Character)]
        public Structure.StructureCategory Category
        {
            get { return _Category; }
            set { _Category = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// One node of a structure's part tree; SubParts holds further Parts, so serialization recurses
    /// as deep as the tree goes. PartId, IsBlueprint, Order, Position, Rotation and Floating are
    /// required and always written; PartName, PaintMaterial and LegacyDisplacerData are skipped
    /// when equal to their default.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Part")]
    [global::System.Serializable]
    public class Part : global::ProtoBuf.IExtensible
    {

        private string _PartName = "";
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"PartName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string PartName
        {
            get { return _PartName; }
            set { _PartName = value; }
        }
        private string _PartId;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"PartId", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string PartId
        {
            get { return _PartId; }
            set { _PartId = value; }
        }
        private bool _IsBlueprint;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"IsBlueprint", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool IsBlueprint
        {
            get { return _IsBlueprint; }
            set { _IsBlueprint = value; }
        }
        /// <summary>
        /// Required int stored as given; nothing here sorts Parts by it or checks it for
        /// uniqueness.
        /// </summary>
        private int _Order;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"Order", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int Order
        {
            get { return _Order; }
            set { _Order = value; }
        }
        private Position _Position;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"Position", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Position Position
        {
            get { return _Position; }
            set { _Position = value; }
        }
        private Rotation _Rotation;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"Rotation", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Rotation Rotation
        {
            get { return _Rotation; }
            set { _Rotation = value; }
        }
        /// <summary>
        /// Written unpacked, so each element carries its own tag: connected-part entries 1, 2, 3
        /// take 6 bytes, against the 5 a packed field would use. SocketConnectedParts below is
        /// encoded the same way.
        /// </summary>
        private readonly List<int> _JointConnectedParts = new List<int>();
        [global::ProtoBuf.ProtoMember(7, Name = @"JointConnectedParts", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public List<int> JointConnectedParts
        {
            get { return _JointConnectedParts; }
        }

        private readonly List<int> _SocketConnectedParts = new List<int>();
        [global::ProtoBuf.ProtoMember(8, Name = @"SocketConnectedParts", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public List<int> SocketConnectedParts
        {
            get { return _SocketConnectedParts; }
        }

        private string _PaintMaterial = "";
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"PaintMaterial", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string PaintMaterial
        {
            get { return _PaintMaterial; }
            set { _PaintMaterial = value; }
        }
        private readonly List<DisplacerLayer> _DisplacerData = new List<DisplacerLayer>();
        [global::ProtoBuf.ProtoMember(10, Name = @"DisplacerData", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<DisplacerLayer> DisplacerData
        {
            get { return _DisplacerData; }
        }

        /// <summary>
        /// Required bool, written as two bytes on every serialize.
        /// </summary>
        private bool _Floating;
        [global::ProtoBuf.ProtoMember(11, IsRequired = true, Name = @"Floating", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool Floating
        {
            get { return _Floating; }
            set { _Floating = value; }
        }
        private string _LegacyDisplacerData = "";
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"LegacyDisplacerData", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string LegacyDisplacerData
        {
            get { return _LegacyDisplacerData; }
            set { _LegacyDisplacerData = value; }
        }
        /// <summary>
        /// Nested parts have the same shape as top-level ones, including their own SubParts.
        /// </summary>
        private readonly List<Part> _SubParts = new List<Part>();
        [global::ProtoBuf.ProtoMember(13, Name = @"SubParts", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Part> SubParts
        {
            get { return _SubParts; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// Weights is declared first but is field 3; protobuf-net writes members in field-number order,
    /// so source order has no effect on the bytes.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"DisplacerLayer")]
    [global::System.Serializable]
    public class DisplacerLayer : global::ProtoBuf.IExtensible
    {

        /// <summary>
        /// Unpacked fixed32 floats: each weight costs a one-byte tag plus four bytes, so 100
        /// weights take 500 bytes.
        /// </summary>
        private readonly List<float> _Weights = new List<float>();
        [global::ProtoBuf.ProtoMember(3, Name = @"Weights", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public List<float> Weights
        {
            get { return _Weights; }
        }

        private int _TileRows;
        /// <summary>
        /// TileRows and TileColumns use ZigZag encoding, so small negatives stay short: -1 maps to
        /// 1 and takes one byte instead of ten. The other ints in this class use plain varints.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"TileRows", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int TileRows
        {
            get { return _TileRows; }
            set { _TileRows = value; }
        }
        private int _TileColumns;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"TileColumns", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int TileColumns
        {
            get { return _TileColumns; }
            set { _TileColumns = value; }
        }
        private bool _BlendWeights;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"BlendWeights", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool BlendWeights
        {
            get { return _BlendWeights; }
            set { _BlendWeights = value; }
        }
        private bool _BlendImages;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"BlendImages", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool BlendImages
        {
            get { return _BlendImages; }
            set { _BlendImages = value; }
        }
        private int _BlendFunc;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"BlendFunc", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int BlendFunc
        {
            get { return _BlendFunc; }
            set { _BlendFunc = value; }
        }
        /// <summary>
        /// The three blend parameters are required floats, so all three are written even when 0, at
        /// five bytes each.
        /// </summary>
        private float _BlendParam1;
        [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name = @"BlendParam1", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float BlendParam1
        {
            get { return _BlendParam1; }
            set { _BlendParam1 = value; }
        }
        private float _BlendParam2;
        [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name = @"BlendParam2", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float BlendParam2
        {
            get { return _BlendParam2; }
            set { _BlendParam2 = value; }
        }
        private float _BlendParam3;
        [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name = @"BlendParam3", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float BlendParam3
        {
            get { return _BlendParam3; }
            set { _BlendParam3 = value; }
        }
        /// <summary>
        /// TileKits, TileIDs, TileXs and TileYs are four independent repeated fields; this class
        /// does not tie their lengths to each other or to TileRows and TileColumns.
        /// </summary>
        private readonly List<int> _TileKits = new List<int>();
        [global::ProtoBuf.ProtoMember(10, Name = @"TileKits", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public List<int> TileKits
        {
            get { return _TileKits; }
        }

        private readonly List<int> _TileIDs = new List<int>();
        [global::ProtoBuf.ProtoMember(11, Name = @"TileIDs", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public List<int> TileIDs
        {
            get { return _TileIDs; }
        }

        private readonly List<int> _TileXs = new List<int>();
        [global::ProtoBuf.ProtoMember(12, Name = @"TileXs", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public List<int> TileXs
        {
            get { return _TileXs; }
        }

        private readonly List<int> _TileYs = new List<int>();
        [global::ProtoBuf.ProtoMember(13, Name = @"TileYs", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public List<int> TileYs
        {
            get { return _TileYs; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// Control points are Positions and head orientations are four-float Rotations, but control
    /// point orientations reuse the three-float Position type. The three lists are independent, and
    /// nothing checks that their lengths match.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Spine")]
    [global::System.Serializable]
    public class Spine : global::ProtoBuf.IExtensible
    {
        private readonly List<Position> _SpineControlPoints = new List<Position>();
        [global::ProtoBuf.ProtoMember(1, Name = @"SpineControlPoints", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Position> SpineControlPoints
        {
            get { return _SpineControlPoints; }
        }

        private readonly List<Rotation> _HeadOrientations = new List<Rotation>();
        [global::ProtoBuf.ProtoMember(2, Name = @"HeadOrientations", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Rotation> HeadOrientations
        {
            get { return _HeadOrientations; }
        }

        private readonly List<Position> _SpineControlPointOrientations = new List<Position>();
        [global::ProtoBuf.ProtoMember(3, Name = @"SpineControlPointOrientations", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Position> SpineControlPointOrientations
        {
            get { return _SpineControlPointOrientations; }
        }
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
}
#endregion
#pragma warning restore CS1591, CS0612
