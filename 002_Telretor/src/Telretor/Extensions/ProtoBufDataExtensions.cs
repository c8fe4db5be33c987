using System;

namespace Telretor.Extensions
{
    /// <summary>
    /// Lets a Structure or Part be serialized as structure.Serialize(). Both overloads pass the
    /// concrete type as ProtoLoader's generic argument.
    /// </summary>
    public static class ProtoBufDataExtensions
    {
        /**
         * Serialize
         * Takes in a structure Object, uses the protobuf-net library to serialize the data
         * into a Protocol Buffer format. Returns the structure as a byte array
         */
        public static byte[] Serialize(this TelretorData.Structure structure)
        {
            return ProtoLoader.serializeProtoObject<TelretorData.Structure>(structure);
        }

        /**
         * Serialize
         * Takes in a part Object, uses the protobuf-net library to serialize the data
         * into a Protocol Buffer format. Returns the part as a byte array
         */
        public static byte[] Serialize(this TelretorData.Part part)
        {
            return ProtoLoader.serializeProtoObject<TelretorData.Part>(part);
        }
    }
}
