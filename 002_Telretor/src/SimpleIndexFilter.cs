/*
 * Like an index filter, but with no default selection. Its size numbered children are built once,
 * and each passes only its path to the report callback given here, dropping the index.
 */
using UnityEngine;
using System;

[System.Serializable]
public class SimpleIndexFilter : IconItem
{
    public string name;
    public int size;
    public Action<string> callBack;

    public SimpleIndexFilter(string path, string name, int size, Action<string> report)
    {
        this.path = path;
        this.name = name;
        this.size = size;
        callBack = report;
        textureName = path + name + unsel;
    }

    public override DrawerItem[] GetSubItems()
    {
        if (subItems != null)
        {
            return subItems;
        }

        subItems = new DrawerItem[size];
        for (int i = 0; i < size; i++)
        {
            // The children's path is path + name + "/", so the callback receives that folder
            // string for whichever child is touched.
            subItems[i] = new SimpleIndexItem(path + name + "/", i,
                                (x,y) => callBack(x));
        }
        return subItems;
    }
	
	public override void Select() {
		UpdateIcon(path+name, true);
		selected = true;
	}
	
	public override void Unselect() {
		UpdateIcon(path+name, false);
		selected = false;
	}
}
