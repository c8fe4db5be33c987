/*
 * A numbered icon item that reports its path and index to a callback as soon as a touch lands
 * inside it, before End confirms any tap.
 */
using UnityEngine;
using System;

[System.Serializable]
public class SimpleIndexItem : IconItem
{
    public int index;
    public Action<string, int> callBack;

    public SimpleIndexItem(string path, int index, Action<string, int> report)
    {
        this.path = path;
        this.index = index;
        callBack = report;
        textureName = path + index + unsel;
    }
    
    public override void Select()
    {
        UpdateIcon(path + index, true);
        selected = true;
    }
    
    public override void Unselect()
    {
        UpdateIcon(path + index, false);
        selected = false;
    }

    public override bool Touch(Finger finger)
    {
		bool retVal = base.Touch(finger);
		
		if(retVal){
			// Fires on every touch inside the icon, even if the gesture later moves away.
			callBack(path, index);
		}
		
		return retVal;
    }

}
