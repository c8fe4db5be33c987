/*
 * A drawer item drawn as a GUITexture, whose texture is loaded from Resources by name: the item's
 * path plus a "_selected" or "_unselected" suffix. SetPosition creates the icon on its first call
 * and places it, and UpdateIcon swaps the texture when selection changes. Select and Unselect fire
 * their optional callbacks only on an actual change of state. Touch remembers where a gesture
 * began, so End accepts it as a tap only if the finger stayed inside the icon and near its
 * starting point.
 */
using UnityEngine;
using System;

[System.Serializable]
public class IconItem : DrawerItem{
	
	protected string sel = "_selected";
	protected string unsel = "_unselected";
	protected GUITexture icon;
	protected string textureName;
	protected Vector2 touchedPosition;
	protected string path = null;
    protected Action<string> selectedCallback;
    protected string selectedArgument;
    protected Action<string> unselectedCallback;
    protected string unselectedArgument;

    public IconItem() {/*default instatiation*/}

	public IconItem (string path, Action<string> callback, string argument) {
		this.path = path;
		// Starts unselected; the icon GameObject is not created until SetPosition runs.
		textureName = path + unsel;
        selectedCallback = callback;
        selectedArgument = argument;
	}

	public string GetPath() {
		return path;
	}

    public void SetUnselectedCallback(Action<string> callback, string argument)
    {
        unselectedCallback = callback;
        unselectedArgument = argument;
    }

    public void SetSelectedCallback(Action<string> callback, string argument)
    {
        selectedCallback = callback;
        selectedArgument = argument;
    }

	public override void SetPosition(int x, int y, int width, int height, Vector2 rootPosition) {
		if(icon == null){
			icon = Util.CreateGUITexture(textureName, "icon");
			// If creation fails, nothing is placed and the next call tries again.
			if(icon == null){
				return;
			}
            icon.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");
		}
		
		// A hidden icon keeps its old rectangle.
		if(!icon.gameObject.activeSelf){
			return;
		}
		
		icon.pixelInset = new Rect(x, y, width, height);
	}
	
	public virtual void UpdateIcon(string name, bool selected) {
		// The name is updated even before the icon exists, so the first SetPosition loads the
		// right state; name "x" gives "x_selected" or "x_unselected".
		textureName = name + sel;
		if(!selected) {
			textureName = name + unsel;			
		}		
		if(icon == null){
			return;
		}
		Texture2D newIconTex = Resources.Load<Texture2D>(textureName);
		if(newIconTex == null){
			Debug.Log("Texture "+textureName+" not found.");
			return;
		}
		icon.texture = newIconTex;
	}

	public override void SetAlpha(float a) {
		Color c = icon.color;
		c.a = a;
		icon.color = c;
	}
	
	public override Rect GetRect() {
		return icon.pixelInset;
	}
	
	public override void Clear() {
		if(icon != null){
			UnityEngine.Object.Destroy(icon.gameObject);
		}
	}
	
	//// Gesture related
	public override bool Touch(Finger finger){
		touchedPosition = finger.position;
		return GetRect().Contains(finger.position);
	}
	
	public override bool Move(Finger finger){
		return false;
	}
	
	public override bool End(Finger finger){
		// tapRadius is taken as a fraction of screen width: at 0.05 on a 1000-pixel-wide screen,
		// the finger may move up to 50 pixels.
		return GetRect().Contains(finger.position) && Vector2.Distance(touchedPosition, finger.position) <= finger.tapRadius * Screen.width;
	}

	public override void Hide() {
		if(icon != null && icon.gameObject.activeSelf){
			icon.gameObject.SetActive(false);
		}
	}
	
	public override void Show() {
		if(icon != null && !icon.gameObject.activeSelf){
			icon.gameObject.SetActive(true);
		}
	}
	
	public override void Highlight() {
		// Changes the texture and the flag without the callbacks that Select and Unselect fire.
		UpdateIcon(path, true);
		selected = true;
	}

	public override void Unhighlight() {
		UpdateIcon(path, false);
		selected = false;
	}

	public override void Select() {
		if(!selected){
			UpdateIcon(path, true);
			selected = true;
            if (selectedCallback != null)
            {
                selectedCallback(selectedArgument);
            }
		}
	}
	
	public override void Unselect() {
		if(selected){
			UpdateIcon(path, false);
			selected = false;
            if (unselectedCallback != null)
            {
                unselectedCallback(unselectedArgument);
            }
		}
	}

	public override string GetIdentifier ()
	{
		return this.path;
	}


}
