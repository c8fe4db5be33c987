/*
 * Converts a PartControl into TelretorData.Part through StructureLoader.GetPartData and serializes
 * it with ProtoLoader. PrintableMesh parses PartID as an int, so a non-numeric id throws
 * FormatException, and asks the global Inventory for the mesh flagged ForPrint.
 */
using UnityEngine;


namespace Telretor.Extensions
{
    using TelretorData;
    using Inv;
 
    public static class PartControlExtensions{
        public static byte[] Serialize(this PartControl partControl){
            TelretorData.Part part = partControl.GetPartData();
            return ProtoLoader.serializeProtoObject<TelretorData.Part>(part);
        }

        public static TelretorData.Part GetPartData(this PartControl partControl){
            return StructureLoader.GetPartData(partControl, false);
        }

        public static PartMesh PrintableMesh(this PartControl partControl) {
            return Inventory.global.GetPart(0, int.Parse(partControl.PartID), 0, PartFlags.ForPrint);
        }
    }
}
