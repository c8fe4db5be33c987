/*
 * Pairs a pose type with optional spine or jewelry data and a list of limbs, all serialized by
 * protobuf-net. Type, Spine and JewelryPose declare default values, so each is left off the wire
 * when it equals its default. When one is absent on read, the field initializer leaves Character
 * or null in place.
 */
namespace TelretorData
{
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Pose")]
	public partial class Pose : global::ProtoBuf.IExtensible
	{
		public Pose() {}
		
		[global::ProtoBuf.ProtoContract(Name=@"PoseType")]
		public enum PoseType
		{
			
			[global::ProtoBuf.ProtoEnum(Name=@"Character", Value=1)]
			Character = 1,
			
			[global::ProtoBuf.ProtoEnum(Name=@"Jewelry", Value=2)]
			Jewelry = 2,
			
			/// <summary>
			/// These upper-case names reuse the values above and carry no ProtoEnum attribute.
			/// LEGACY is the same value as Character, so turning a value back into text may give
			/// any of the names that share it.
			/// </summary>
			CHARACTER = Character,
			JEWELRY = Jewelry,
			LEGACY = Character
		}
		
		private Pose.PoseType _Type = Pose.PoseType.Character;
		[global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"Type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(Pose.PoseType.Character)]
		public Pose.PoseType Type
		{
			get { return _Type; }
			set { _Type = value; }
		}
		private readonly global::System.Collections.Generic.List<global::TelretorData.Limb> _Limbs = new global::System.Collections.Generic.List<global::TelretorData.Limb>();
		/// <summary>
		/// Tag 4 is out of declaration order; protobuf-net matches members by tag number, not by
		/// where they are declared.
		/// </summary>
		[global::ProtoBuf.ProtoMember(4, Name=@"Limbs", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<global::TelretorData.Limb> Limbs
		{
			get { return _Limbs; }
		}
	
		private global::TelretorData.Spine _Spine;
		[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"Spine", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public global::TelretorData.Spine Spine
		{
			get { return _Spine; }
			set { _Spine = value; }
		}
		private global::TelretorData.JewelryPose _JewelryPose;
		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"JewelryPose", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public global::TelretorData.JewelryPose JewelryPose
		{
			get { return _JewelryPose; }
			set { _JewelryPose = value; }
		}
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
