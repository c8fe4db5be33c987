/*
 * Serializes a BotControl by first building a TelretorData.Structure and then encoding it with
 * ProtoLoader. GetStructureData collects the data of each part in Parts, then each part in
 * FloatingParts, marking the latter as floating. Every part is briefly reparented to the bot's
 * transform while its data is read, and is then put back under its former parent. Finally the
 * structure's id, blueprint id, type, category and name are copied from the bot.
 */
using UnityEngine;
using System;

using TelretorData;
using Telretor.Extensions;

namespace Telretor.Extensions{
    public static class BotControlExtensions{
        public static byte[] Serialize(this BotControl botControl){
            TelretorData.Structure structure = botControl.GetStructureData();
            return ProtoLoader.serializeProtoObject<TelretorData.Structure>(structure);
        }

        public static TelretorData.Structure GetStructureData(this BotControl botControl){
            TelretorData.Structure structure = new TelretorData.Structure();

            PartControl part;
            Transform parentTransform;

            for(int i = 0; i < botControl.Parts.Count; i++){
                part = botControl.Parts[i];
                parentTransform = part.GetTransform().parent;
                // GetPartData runs while the part is a direct child of the bot, and the old parent
                // is restored right after, so the scene hierarchy ends as it began.
                part.GetTransform().parent = botControl.GetTransform();
                TelretorData.Part p = part.GetPartData();
                part.GetTransform().parent = parentTransform;
                structure.Parts.Add(p);
            }

            for(int i = 0; i < botControl.FloatingParts.Count; i++){
                part = botControl.FloatingParts[i];
                parentTransform = part.GetTransform().parent;
                part.GetTransform().parent = botControl.GetTransform();
                TelretorData.Part p = part.GetPartData();
                part.GetTransform().parent = parentTransform;
                // Floating is set after GetPartData, so it overrides whatever that call produced.
                p.Floating = true;
                structure.Parts.Add(p);
            }

            structure.Guid = botControl.ModelID;
            structure.blueprintID = botControl.BlueprintID;
            structure.Type = TelretorData.Structure.StructureType.PartAssembly;
            structure.Category = botControl.Category;
            structure.StructureName = botControl.BlueprintName;

            return structure;
        }
    }
}
