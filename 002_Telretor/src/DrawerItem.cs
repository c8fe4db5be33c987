/*
 * Base type for drawer entries, which form a tree: GetSubItems gives each item's children, gesture
 * methods report hits, and the virtual methods do nothing by default. Identifiers from
 * GetIdentifier let CompareDrawerItems tell whether two item arrays match.
 */
using UnityEngine;

public class DrawerItem
{
	public static float HILITE_GLOW_SPEED = 1;
	public static float HILITTE_GLOW_BASE = 0.2f;
    public DrawerLevel level;
	public bool selected;
	public float position = 0;
	/// <summary>
	/// Children are kept out of serialization; subclasses fill them lazily or on each request.
	/// </summary>
	[System.NonSerialized]
	protected DrawerItem[] subItems;
	public bool outOfArc = false;
	public bool canDeselect = false;
	public bool multipleSelection = false;

	public virtual DrawerItem[] GetSubItems() {
		return null;
	}

	public virtual void SetPosition(int x, int y, int width, int height, Vector2 rootPosition) {}
	public virtual void SetAlpha(float a) {}
	public virtual void Update() {}
	public virtual Rect GetRect() { return new Rect(); }
	public virtual void Clear() { }

	public virtual bool Touch(Finger finger) { return false; }
	public virtual bool Move(Finger finger) { return false; }
	public virtual bool End(Finger finger) { return false; }

	public virtual void Select() { selected = true; }
	public virtual void Unselect() { selected = false; }
	public virtual void Hide() {}
	public virtual void Show() {}
	public virtual void Highlight() {}
	public virtual void Unhighlight() {}
	public virtual bool IsHighlighted() { return false; }
	
	public virtual string GetIdentifier ()
	{
		return string.Empty;
	}

    /// <summary>
    /// True only when both arrays are non-null, the same length, and their identifiers match
    /// pairwise in order. Two empty arrays compare equal, and a null element throws.
    /// </summary>
    public static bool CompareDrawerItems(DrawerItem[] ar1, DrawerItem[] ar2)
    {
        if(ar1 == null || ar2 == null || ar1.Length != ar2.Length)
        {
            return false;
        }        

        for (int i = 0; i < ar1.Length; i++)
        {
            if(ar1[i].GetIdentifier() != ar2[i].GetIdentifier())
            {
                return false;
            }   
        }   

        return true;        
    }


	public bool Selected
	{
		get { return selected; }
		set { selected = value; }
	}

	public bool MultipleSelection
	{
		get { return multipleSelection; }
		set { multipleSelection = value; }
	}

}
