/*
 * An icon item that collects child items and hands them out from GetSubItems only while it is
 * selected, unless the caller asks to ignore selection.
 */
using UnityEngine;

[System.Serializable]
public class SelectedListItem : IconItem
{
	public SelectedListItem(string path) : base(path,null, string.Empty) {}
	
	public SelectedListItem(string path, System.Action<string> callback ) : base(path,callback, string.Empty) {}
	
	public void AddItems(DrawerItem[] items) {
		// The first non-empty call keeps the given array itself; later calls build a new array
		// with the old items first, so 2 items and then 3 give 5.
		if(subItems == null || subItems.Length == 0) {
			subItems = items;
		} else {
			var combined = new DrawerItem[subItems.Length + items.Length];
			subItems.CopyTo(combined, 0);
			items.CopyTo(combined, subItems.Length);
			subItems = combined;
		}
	}
	
	public virtual DrawerItem[] GetSubItems(bool ignoreSelection) {
		if(ignoreSelection || selected) {
			return subItems;
		} else {
			return null;
		}
	}
	
	public override DrawerItem[] GetSubItems ()
	{
		return GetSubItems(false);
	}
	
}
