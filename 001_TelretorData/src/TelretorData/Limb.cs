/*
 * Describes one limb as a protobuf-net message: an integer depth, a float distance along the
 * spine, three integer positions, a list of control points with a list of their orientations, and
 * a single end-part orientation. The scalar members and the end orientation are marked required,
 * so they are written on every serialization even when they are zero. The two lists are repeated
 * fields, so only their elements are written, and an empty list adds nothing to the wire.
 */
namespace TelretorData
{
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Limb")]
	public partial class Limb : global::ProtoBuf.IExtensible
	{
		public Limb() {}
		
		private int _Depth;
		/// <summary>
		/// TwosComplement stores the value as a plain varint, so a negative depth takes ten bytes
		/// on the wire; the same holds for the three position fields below.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"Depth", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Depth
		{
			get { return _Depth; }
			set { _Depth = value; }
		}
		private float _DistanceDownSpine;
		/// <summary>
		/// FixedSize writes the float as four raw bytes under tag 2, whatever its value.
		/// </summary>
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"DistanceDownSpine", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
		public float DistanceDownSpine
		{
			get { return _DistanceDownSpine; }
			set { _DistanceDownSpine = value; }
		}
		private int _forwardPosition;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"forwardPosition", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int forwardPosition
		{
			get { return _forwardPosition; }
			set { _forwardPosition = value; }
		}
		private int _sagitalPosition;
		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"sagitalPosition", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int sagitalPosition
		{
			get { return _sagitalPosition; }
			set { _sagitalPosition = value; }
		}
		private int _spinePosition;
		[global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"spinePosition", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int spinePosition
		{
			get { return _spinePosition; }
			set { _spinePosition = value; }
		}
		
		private readonly global::System.Collections.Generic.List<global::TelretorData.Position> _LimbControlPoints = new global::System.Collections.Generic.List<global::TelretorData.Position>();
		[global::ProtoBuf.ProtoMember(6, Name=@"LimbControlPoints", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<global::TelretorData.Position> LimbControlPoints
		{
			get { return _LimbControlPoints; }
		}
	
		private global::TelretorData.Position _EndPartOrientation;
		/// <summary>
		/// Unlike the lists, the class never creates this reference, so it stays null until it is
		/// set or read from data.
		/// </summary>
		[global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"EndPartOrientation", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::TelretorData.Position EndPartOrientation
		{
			get { return _EndPartOrientation; }
			set { _EndPartOrientation = value; }
		}
		private readonly global::System.Collections.Generic.List<global::TelretorData.Position> _LimbControlPointOrientations = new global::System.Collections.Generic.List<global::TelretorData.Position>();
		[global::ProtoBuf.ProtoMember(8, Name=@"LimbControlPointOrientations", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<global::TelretorData.Position> LimbControlPointOrientations
		{
			get { return _LimbControlPointOrientations; }
		}
	
		private global::ProtoBuf.IExtension extensionObject;
		/// <summary>
		/// Creates the store for unrecognized fields only when createIfMissing is true, so those
		/// fields survive a read followed by a rewrite.
		/// </summary>
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
