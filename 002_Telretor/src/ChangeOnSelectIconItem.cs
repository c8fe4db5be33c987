/*
 * An icon item that shows its selected texture and fires its callback every time it is selected,
 * then unselects itself in Update once displayTime seconds have passed.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ChangeOnSelectIconItem : IconItem
{
    readonly float displayTime;
    float endTime;
    bool showingSelected;

    public ChangeOnSelectIconItem() : base() { multipleSelection = true; }

    public ChangeOnSelectIconItem(string path, Action<string> callback, string argument, float displayTime)
        : base(path, callback, argument) 
    {
        this.displayTime = displayTime;
        multipleSelection = true;
    }

    public override void Select()
    {
        // Unlike IconItem.Select, there is no check on selected, so repeated selects re-fire the
        // callback and push endTime further out.
        UpdateIcon(path, true);
        endTime = Time.time + displayTime;
        showingSelected = true;
        selected = true;

        if (selectedCallback != null)
        {
            selectedCallback(selectedArgument);
        }
    }
    
    public override void Update()
    {
        if (showingSelected && endTime < Time.time)
        {
            showingSelected = false;
            Unselect();
        }
    }

	public override string GetIdentifier ()
	{
        // Path plus argument, so items that share an icon path but have different arguments
        // compare as different.
        return path + selectedArgument;
	}

}
