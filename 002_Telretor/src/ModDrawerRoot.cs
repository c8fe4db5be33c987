/*
 * Drives the modification drawer, which offers a color list plus texture and detail lists, and
 * tells the rest of the app whether painting or texturing is active. Update derives both flags
 * from whether the drawer is open and which top-level list is selected. It sends a PaintingEvent
 * or TexturingEvent only when a flag changes, keeping the last sent values in two fields. Other
 * code reads paintMaterial and the GetSelected methods to learn the current choice.
 */
using UnityEngine;



public class ModDrawerRoot : DrawerRoot
{
    public Material[] paintMaterials;
    public int[] textureIDs;
    public int[] detailIDs;

    /// <summary>
    /// Update compares against these last sent values, so events fire only on a change.
    /// </summary>
    private bool lastPainting = false;
    private bool lastTexturing = false;

    public Material paintMaterial = null;

    public override void Start()
    {
        base.Start();

        firstItems = new DrawerItem[3];
        string iconDir = "Drawers/Icons/Mod/";
        firstItems[0] = new IndexFilter(iconDir,
            "color",
            paintMaterials.Length,
            0);

        firstItems[1] = new IndexFilter(iconDir,
            "texture",
            textureIDs.Length,
            1);
        firstItems[2] = new IndexFilter(iconDir,
            "detail",
            detailIDs.Length,
            1);

        EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationModeChanged);
    }

    private void SendPaintingEvent(bool isPainting)
    {
        EventMessenger.SendEvent(new PaintingEvent
        {
            isPainting = isPainting
        });
    }

    private void SendTexturingEvent(bool isTexturing)
    {
        EventMessenger.SendEvent(new TexturingEvent
        {
            isTexturing = isTexturing
        });
    }

    public void OnApplicationModeChanged(ApplicationStateChangeEvent eventInfo)
    {
        // Leaving delete mode for any mode except jewelry extrude switches both off. It also
        // resets the stored flags, so the next Update sends true again if the drawer is still open
        // on a list.
        if (eventInfo.fromMode == Modes.DELETE && eventInfo.toMode != Modes.JEWELRY_EXTRUDE)
        {
            // Ended delete mode, turn off paint/ texture mode.
            SendPaintingEvent(false);
            SendTexturingEvent(false);
            lastPainting = false;
            lastTexturing = false;
        }
    }

    public override void Update()
    {
        base.Update();

        // No flags change while the drawer is animating.
        if (shrinkingOrGrowing || shrinkingLevels)
            return;

        bool painting = false;
        bool texturing = false;


        // Open on the color list (index 0, or when nothing is selected) means painting, index 1 or
        // 2 means texturing, and closed means neither.
        if (open)
        {
            painting = true;
            if (levels.Count > 0 && levels[0].GetSelectedIndex() > 0)
            {
                texturing = true;
                painting = false;
            }
            else
                texturing = false;
        }

        if ((open) && (levels.Count > 1) && (levels[0].GetSelectedIndex() == 0))
        {
            int position = levels[1].GetSelectedIndex();
            // An unselected or out-of-range position keeps the previous material.
            if ((position >= 0) && (position < paintMaterials.Length))
            {
                paintMaterial = paintMaterials[position];
            }
        }
        if (painting != lastPainting)
        {
            SendPaintingEvent(painting);
            lastPainting = painting;
        }
        if (texturing != lastTexturing)
        {
            SendTexturingEvent(texturing);
            lastTexturing = texturing;
        }
    }

    /// <summary>
    /// Maps the selected item to its ID: textureIDs[pos] on layer 1 and detailIDs[pos] on layer 2,
    /// so layer 2 at position 3 returns detailIDs[3]. The color layer, fewer than two open levels
    /// or an out-of-range position all return 0.
    /// </summary>
    public int GetSelectedID()
    {
        if (levels.Count > 1)
        {
            int layerIndex = levels[0].GetSelectedIndex();
            int levelIndex = levels[1].GetSelectedIndex();

            if (layerIndex == 1)
            {
                // texture
                return (levelIndex >= 0 && levelIndex < textureIDs.Length) ? textureIDs[levelIndex] : 0;
            }
            else if (layerIndex == 2)
            {
                // detail
                return (levelIndex >= 0 && levelIndex < detailIDs.Length) ? detailIDs[levelIndex] : 0;
            }

        }

        return 0;
    }

    public int GetSelectedPosition()
    {
        // A return of -1 means no item list is open.
        if (levels.Count > 1)
            return levels[1].GetSelectedIndex();
        else return -1;
    }

    public int GetSelectedLayer()
    {
        // Returns 0 when nothing is open, which is the same value as the color layer.
        if (levels.Count > 0)
            return levels[0].GetSelectedIndex();
        else return 0;
    }

}
