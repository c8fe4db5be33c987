/*
 * A timed-select icon whose textures are given directly as Texture2D objects rather than loaded by
 * name, with a half-size delete icon placed over it. CreateIconGO makes the icon GameObject on
 * demand. SetPosition then lays out both icons and applies the delete icon's visibility from the
 * flag stored by ShowDeleteIcon. Clear destroys both.
 */
using UnityEngine;

[System.Serializable]
public class SavePoseIcon : ChangeOnSelectIconItem
{
    const string deleteTextureName = "Drawers/Icons/remove_selected";

    GUITexture deleteIcon;
    bool deleteVisible;

    Texture2D selectedIcon;
    Texture2D unselectedIcon;


    public SavePoseIcon() : base() { }

    public SavePoseIcon(string path, System.Action<string> callback, string argument, float displayTime)
        : base(path, callback, argument, displayTime) { }


    public void ShowDeleteIcon(bool visible)
    {
        if(deleteIcon)            
        {
            deleteIcon.gameObject.SetActive(visible);
        }

        // The flag is stored even before the delete icon exists, so SetPosition can apply it
        // later.
        deleteVisible = visible;
    }

    public void UpdateIcon(Texture2D selectedIcon, Texture2D unselectedIcon)
    {
        if(icon == null)
        {
            CreateIconGO();
        }

        this.selectedIcon = selectedIcon;
        this.unselectedIcon = unselectedIcon;

        // The override below ignores the path; this call just applies the texture that matches the
        // current selection.
        UpdateIcon(string.Empty, selected);
    }

    public override void UpdateIcon(string path, bool selected)
    {
        // Replaces the name-based lookup; if no textures have been given yet, the icon gets null.
        if (selected)
        {
            icon.texture = selectedIcon;
        }
        else
        {
            icon.texture = unselectedIcon;
        }
    }

    void CreateIconGO()
    {
        GameObject iconGO = new GameObject("saveIcon");
        iconGO.transform.localScale = Vector3.zero;

        GUITexture gui = iconGO.AddComponent<GUITexture>();
        icon = gui;
        
        icon.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");
    }

    public override void SetPosition(int x, int y, int width, int height, Vector2 rootPosition)
    {
        if(icon == null)
        {
            CreateIconGO();
        }

        if(!icon.gameObject.activeSelf)
        {
            return;
        }
        
        icon.pixelInset = new Rect(x, y, width, height);

        if(deleteIcon == null)
        {
            deleteIcon = Util.CreateGUITexture(deleteTextureName, "icon");
            if(deleteIcon == null)
            {
                return;
            }
            deleteIcon.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");
        }

        // A delete icon hidden by ShowDeleteIcon(false) is only shown again by that method, since
        // this returns before SetActive.
        if (!deleteIcon.gameObject.activeSelf)
        {
            return;
        }

        deleteIcon.gameObject.SetActive(deleteVisible);
        // A 100 by 80 icon at (10, 20) gives a 50 by 40 delete icon at (60, 70).
        width = width / 2;
        height = height / 2;
        deleteIcon.pixelInset = new Rect(x + width, y + width, width, height);

        Vector3 pos = deleteIcon.transform.position;
        // GUITextures with higher z draw in front, so the delete icon sits over the main one.
        pos.z = 1;
        deleteIcon.transform.position = pos;        
    }

    public override void Clear()
    {
        base.Clear();
        if(deleteIcon != null)
        {
            UnityEngine.Object.Destroy(deleteIcon.gameObject);
        }
    }
	
}
