/*
 * A filter icon for one metadata key whose children, one per value, are built once and cached.
 * Each value becomes a PartFilter if InventoryPermissions allows that kit, and a KitItem
 * otherwise. Both get a filter from Util.MakeDrawerItemFilter for the key and value.
 */
using UnityEngine;
using MiniJSON;

[System.Serializable]
public class MetaFilter : IconItem
{
    public string key;
    public string[] values;

    public MetaFilter(string key, string[] values)
    {
        this.key = key;
        this.values = values;
        this.path = "Drawers/Icons/MetaFilter/";
        textureName = path + key + unsel;
    }

    public override DrawerItem[] GetSubItems()
    {
        if (subItems != null)
        {
            return subItems;
        }

        subItems = new DrawerItem[values.Length];
        for(int i = 0; i < values.Length; i++)
        {
            string name = values[i];
            DrawerItem partFilter = null;
            bool certifiedPermitted = InventoryPermissions.IsKitPermitted(name);            
            if(certifiedPermitted == false)
            {
                partFilter = new KitItem(name, key, Util.MakeDrawerItemFilter(key, name));
            }
            else
            {
                partFilter = new PartFilter(name, key, Util.MakeDrawerItemFilter(key, name));
            }
            subItems[i] = partFilter;
        }
        return subItems;
    }

    public override void Select()
    {
        // The texture name is the fixed MetaFilter folder plus key, and no callbacks fire.
        UpdateIcon(path + key, true);
        selected = true;        
    }

    public override void Unselect()
    {
        UpdateIcon(path + key, false);
        selected = false;        
    }

}
