/*
 * Holds a jewelry pose as two lists of Position values, which protobuf-net writes as repeated
 * fields 1 and 2, plus an extension slot where protobuf-net keeps fields that this contract does
 * not know.
 */
namespace TelretorData
{
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"JewelryPose")]
	public partial class JewelryPose : global::ProtoBuf.IExtensible
	{
		public JewelryPose() {}
		
		/// <summary>
		/// The list is read-only and created once, so deserialization adds to this list instead of
		/// replacing it; nothing here ties its count to the orientations list.
		/// </summary>
		private readonly global::System.Collections.Generic.List<global::TelretorData.Position> _ControlPoints = new global::System.Collections.Generic.List<global::TelretorData.Position>();
		[global::ProtoBuf.ProtoMember(1, Name=@"ControlPoints", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<global::TelretorData.Position> ControlPoints
		{
			get { return _ControlPoints; }
		}
	
		private readonly global::System.Collections.Generic.List<global::TelretorData.Position> _ControlPointOrientations = new global::System.Collections.Generic.List<global::TelretorData.Position>();
		[global::ProtoBuf.ProtoMember(2, Name=@"ControlPointOrientations", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<global::TelretorData.Position> ControlPointOrientations
		{
			get { return _ControlPointOrientations; }
		}
	
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
