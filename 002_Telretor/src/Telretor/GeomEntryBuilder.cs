/*
 * Builds a GeomFileEntry for a part from either a data record (Part) or a scene object
 * (PartControl), through IGeomEntryDataSource, which supplies a part ID and an optional
 * displacement map. BuildEntry gives the entry an empty name and the given index, and sets
 * dispAmount from the part's bounds only when the map has layers.
 */
using UnityEngine;
using TelretorData;

using System.Collections.Generic;
using Protoinator;

namespace Telretor
{
	class TDPartEntryDataSource : IGeomEntryDataSource<Part>
	{
		public TDPartEntryDataSource ()
		{
		}
	
		#region IGeomEntryDataSource implementation
	
		public int PartID (Part source)
		{
			// PartName must hold an integer; int.Parse throws otherwise.
			return int.Parse (source.PartName);
		}
	
		public DisplacementMap DispMap (Part source)
		{
			DisplacementMap dispMap = null;
		
			// A map is created only when the JSON has a non-empty "layers" list, and is then
			// filled from the whole JSON object; otherwise null is returned.
			if (!string.IsNullOrEmpty (source.LegacyDisplacerData)) {
				Dictionary<string, object> dispData = MiniJSON.Json.Deserialize (source.LegacyDisplacerData) as Dictionary<string, object>;
			
				if (dispData.ContainsKey ("layers")) {
					List<object> layerData = (List<object>)dispData ["layers"];
				
					if (layerData.Count > 0) {
						dispMap = new DisplacementMap (1, 1, 32);
						dispMap.SetJSON (dispData);
					}
				}
			}
		
			return dispMap;
		}
	
		#endregion
	}
	class PartControlEntryDataSource : IGeomEntryDataSource<PartControl>
	{
		public PartControlEntryDataSource ()
		{
		}
	
		#region IGeomEntryDataSource implementation
	
		public int PartID (PartControl source)
		{
			return int.Parse (source.PartID);
		}
	
		public DisplacementMap DispMap (PartControl source)
		{
			// The map comes from a Displacer on the part's object, or is null without one.
			Displacer disp = source.gameObject.GetComponent<Displacer> ();
			if (disp == null) {
				return null;
			}
			return disp.DispMap;
		}
	
		#endregion
	}
	
	class GeomEntryBuilder
	{
		public GeomEntryBuilder ()
		{
		}
	
		public static GeomFileEntry BuildEntry<T1, T2> (T1 part, int index, T2 entryBuilder) where T2 : IGeomEntryDataSource<T1>
		{
			GeomFileEntry geomEntry = new GeomFileEntry (string.Empty, index);
		
			geomEntry.partID = entryBuilder.PartID (part);
			geomEntry.dispMap = entryBuilder.DispMap (part);
		
			// Bounds are looked up by part ID; their size sets the displacement amount.
			Util.MinMax mm = Util.GetBoundsForItemID (geomEntry.partID);
			Vector3 min = mm.Min;
			Vector3 max = mm.Max;
		
			if (geomEntry.dispMap != null && geomEntry.dispMap.layers.Length > 0) {
			
				Vector3 bounds = max - min;
			
				geomEntry.dispAmount = Displacer.GetDisplacementAmount (bounds);
			}
		
			return geomEntry;
		}
	}
}
