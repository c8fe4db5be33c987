/*
 * Holds one gallery's list of Structure records and the filter kind that decides where they come
 * from. Gallery data is read from a Resources folder by LoadStructures and sorted by blueprintID.
 * The user gallery is instead refilled from saved "Models" data by FilterUserData, which prunes
 * records through DeleteStructure. ContainsStructure reads Structures without a null check, so a
 * list must be loaded before it is called.
 */
using System.Collections.Generic;
using System.Linq;
using Telretor;
using Telretor.Extensions;
using TelretorData;
using UnityEngine;
using UnityEngine.UI;

public class SelectorFilter : ScriptableObject
{
    public enum FilterType
    {
        UserGallery,
        FiguresGalley,
        JewelleryGalley,
    }

    public FilterType            Type;
    public string                Path;
    [HideInInspector] public List<Structure> Structures;
    [HideInInspector] public int LastIndexVisited;

    /// <summary>
    /// Builds the instance through CreateInstance, since ScriptableObject types are not created
    /// with new; Structures stays unset until a load.
    /// </summary>
    public static SelectorFilter New(FilterType filterType, string path)
    {
        SelectorFilter filter = CreateInstance<SelectorFilter>(); 
        filter.Type = filterType;
        filter.Path = path;
        return filter;
    }

    public void LoadStructures()
    {
        // An empty or null path leaves the filter with no list at all, rather than an empty one.
        if (string.IsNullOrEmpty(Path))
        {
            Structures = null;
            return;
        }

        TextAsset[] jsonFilesArray = Resources.LoadAll<TextAsset>(Path);
        // If LoadAll returns null, the previous Structures list is kept unchanged.
        if (jsonFilesArray != null)
        {
            List<Structure> structureList = new List<Structure>(jsonFilesArray.Length);
            for (int i = 0; i < jsonFilesArray.Length; ++i)
            {
                TextAsset jsonFile = jsonFilesArray[i];
                byte[]    data     = jsonFile.bytes;
                Structure structure = ProtoLoader.deserializeProtoObject<Structure>(data);
                structureList.Add(structure);
                // Each asset is unloaded right after its bytes are deserialized, so the raw text
                // asset is released once parsed.
                Resources.UnloadAsset(jsonFile);
            }

            //Order based on blueprintID
            Structures = structureList.OrderBy(o => o.blueprintID).ToList();
        }
    }

    public void FilterUserData(ModelPersistence modelPersistence)
    {
        // Only the user gallery reloads from disk; other filter types keep whatever LoadStructures
        // gave them.
        if (Type == FilterType.UserGallery)
        {   //All the Structures that the user currently have
            Structures = FileControl.GetProtoDataFromPathByType<Structure>("Models");
            // The loop walks backwards because DeleteStructure removes entries from Structures,
            // and a forward walk would skip the item after each removal.
            for (int j = Structures.Count - 1; j > -1; j--)
            {
                // A record is deleted from persistence and from the list when it has no normal
                // part or when its floating and normal part counts match. For example, 2 floating
                // and 2 normal parts is deleted, while 1 floating and 3 normal is kept.
                if (!Structures[j].HasNormalPartInStructure() || Structures[j].GetFloatingPartsCountInStructure() == Structures[j].GetNormalPartsCountInStructure())
                {
                    DeleteStructure(modelPersistence, Structures[j]);
                }
            }
        }
    }

    public bool ContainsStructure(Structure structure)
    {
        if (structure != null)
        {
            // A blueprintID of -1 is matched by Guid; any other record matches an entry that
            // shares its blueprintID.
            if (structure.blueprintID == -1)
            {
                return Structures.Any(item => structure.Guid == item.Guid);
            }
            return Structures.Any(item => structure.blueprintID == item.blueprintID);
        }
        return false;
    }

    public void SaveUserStructures()
    {
        if (Type == FilterType.UserGallery)
        { 
            foreach (var structure in Structures)
            {
                StructureLoader.SaveStructure(structure);
            }
        }
    }

	public void	DeleteStructure(ModelPersistence modelPersistence, Structure structure)
	{
		if (structure != null)
		{
			if (modelPersistence != null)
			{
				modelPersistence.DeleteStructure(structure.Guid);
			}
			if (Structures != null && ContainsStructure(structure))
			{
			    Structures.Remove(structure);
			}
		    structure = null;
		}
	}
}
