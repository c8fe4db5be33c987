/*
 * A drawer item with no icon, whose identifier joins its children's identifiers in order;
 * GetIdentifier needs subItems to be set.
 */
using UnityEngine;

[System.Serializable]
public class ListItem : DrawerItem {

	public override DrawerItem[] GetSubItems ()
	{
		return subItems;
	}
	
	public override string GetIdentifier ()
	{
		System.Text.StringBuilder bldr = new System.Text.StringBuilder();
		for (int i = 0; i < subItems.Length; i++) {
			bldr.Append(subItems[i].GetIdentifier());
		}
		return bldr.ToString();
	}

}
