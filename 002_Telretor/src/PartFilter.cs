/*
 * Filter icons whose children are part items read from a JSON part list in Resources, plus a kit
 * variant that identifies itself by kit id. PartFilter.GetSubItems loads
 * "PartFilters/<key>/<name>/partlist" and reads its "Parts" array. It keeps each part
 * InventoryPermissions allows, or every part when key is "kit". KitItem reuses that list and adds
 * a callback that, after a purchase, selects either itself or the level's last selected item.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

[System.Serializable]
public class PartFilter : IconItem
{
    public string name;
    public string key;
    public Func<Dictionary<string, object>, bool> filter;

    public PartFilter(string n, string k, Func<Dictionary<string, object>, bool> f)
    {
        this.name = n;
        this.key = k;
        this.filter = f;
        this.path = "Drawers/Icons/PartFilter/";
        textureName = path + name + unsel;
    }

    public override DrawerItem[] GetSubItems()
    {
        // Rebuilt on every call, unlike the cached children of the other filters.
        TextAsset jsonFile = Resources.Load<TextAsset>("PartFilters/" + key + "/" + name + "/partlist");
        Dictionary<string, object> dict = Json.Deserialize(jsonFile.text) as Dictionary<string, object>;
        List<object> parts = dict["Parts"] as List<object>;
        List<PartItem> items = new List<PartItem>();
        foreach (var p in parts)
        {
            // Concatenating with string.Empty turns each JSON value into its string form.
            if(InventoryPermissions.IsPartPermitted(string.Empty + p) || key == "kit")
            {
                items.Add(new PartItem(string.Empty + p));
            }            
        }
        subItems = items.ToArray();
        return subItems;
    }

    public override void Select()
    {
        UpdateIcon(path + name, true);
        selected = true;
    }

    public override void Unselect()
    {
        UpdateIcon(path + name, false);
        selected = false;
    }

    public override string GetIdentifier ()
    {
        // Identified by name alone, so two filters with the same name under different keys compare
        // equal.
        return name;
    }


}

[System.Serializable]
public class KitItem : PartFilter
{
    readonly string kitId;

    public KitItem(string n, string k, Func<Dictionary<string, object>, bool> f) : base(n, k, f)
    {
        this.name = n;
        this.key = k;
        this.filter = f;
        this.kitId = name;
        this.path = "Drawers/Icons/PartFilter/";
        textureName = path + name + unsel;
    }

    public override DrawerItem[] GetSubItems()
    {
        if(key == "kit")
        {            
            if (!InventoryPermissions.IsKitPermitted(name))
            {
            }
        }
        return base.GetSubItems();
    }

    public void PurchaseCallback(string kitId, bool success)
    {
        // On success this item is selected through the level's root; on failure
        // level.lastSelectedItem is selected again.
        if (success)
        {                        
            level.root.SelectItem(this);
        }
        else
        {
            level.root.SelectItem(level.lastSelectedItem);
        }
    }

    public override string GetIdentifier ()
    {
        return this.kitId;
    }


}
