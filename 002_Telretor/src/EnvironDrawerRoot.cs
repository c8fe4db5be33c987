/*
 * Builds the environment drawer's menu tree and turns icon taps into changes on the shared
 * EnvironmentTransition. Start creates two top-level lists: parts (grounds, backgrounds and skies)
 * and preset kits. Each icon carries a string id that its callback parses back into an index. A
 * callback that changes the scene then records the positions of the environment controllers under
 * the grid cube and asks ModelPersistence to save the active scene, and most callbacks also log a
 * tracking event using the static name tables that Awake fills. OpenItems and RefreshButtonState
 * read the transition's current state back into the open icon levels, so the drawer mirrors the
 * scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EnvironDrawerRoot : DrawerRoot
{
    public EnvironmentTransition environmentTransition;
    /// <summary>
    /// Background value for each kit, indexed by kit id 0 to 5. kitCallBack compares an entry
    /// directly with activeBackground, which OpenItems reads as a bitmask, and passes it to
    /// SetBackground.
    /// </summary>
    public int[] kitBackgrounds;

    /// <summary>
    /// These are the positions of the ground, background and sky lists inside the parts sub-list
    /// built in Start, and FOREGROUND keeps its default of 0. They must follow the order of the
    /// subItems array, or icons are added to the wrong list and OpenItems and RefreshButtonState
    /// inspect the wrong level.
    /// </summary>
    private int BACKGROUND = 1;
    private int FOREGROUND;
    private int SKY = 2;
    private ModelPersistence modelPersistence;

    // Model states -> Display strings, this is for tracking, so naming is intentionally
    // not great for general display (which would have been a more general user facing
    // name, like "background", instead of "moon")
    static readonly Dictionary<string, string> kit_to_name = new Dictionary<string, string>(6);
    // Kit id -> sky index
    static readonly Dictionary<string, int> kit_to_sky = new Dictionary<string, int>(6);
    // Model states -> Display strings, same as above
    static readonly Dictionary<string, string> sky_to_name = new Dictionary<string, string>(4);
    // Model states -> Display strings, same as above
    static readonly Dictionary<string, string> bg_to_name = new Dictionary<string, string>(5);
    // Model states -> Display strings, same as above
    static readonly Dictionary<string, string> fg_to_name = new Dictionary<string, string>(6);

    public void Awake()
    {
        // Every table is keyed by the same id strings that the icons pass to their callbacks, so a
        // callback can look up its label with the id it received.
        kit_to_name.Add("0", "space");
        kit_to_name.Add("1", "ocean");
        kit_to_name.Add("2", "ruins");
        kit_to_name.Add("3", "ice");
        kit_to_name.Add("4", "desert");
        kit_to_name.Add("5", "grid");

        // Maps kit id to sky index; for example, kit "4" (desert) switches to sky 1, the "skies1"
        // entry.
        kit_to_sky.Add("0", 2);
        kit_to_sky.Add("1", 0);
        kit_to_sky.Add("2", 3);
        kit_to_sky.Add("3", 0);
        kit_to_sky.Add("4", 1);
        kit_to_sky.Add("5", 4);

        sky_to_name.Add("skies0", "green");
        sky_to_name.Add("skies1", "blue");
        sky_to_name.Add("skies2", "black");
        sky_to_name.Add("skies3", "red");
        sky_to_name.Add("skies4", "white");

        bg_to_name.Add("0", "moon");
        bg_to_name.Add("1", "planet");
        bg_to_name.Add("2", "stars");
        bg_to_name.Add("3", "sun");
        bg_to_name.Add("4", "redplanet");

        fg_to_name.Add("foregrounds0", "none");
        fg_to_name.Add("foregrounds1", "ocean");
        fg_to_name.Add("foregrounds2", "ruins");
        fg_to_name.Add("foregrounds3", "ice");
        fg_to_name.Add("foregrounds4", "desert");
        fg_to_name.Add("foregrounds5", "grid");
    }

    public override void Start()
    {
        base.Start();

        // The managers object must carry ModelPersistence, because every save in the callbacks
        // goes through this reference.
        GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
        modelPersistence = managers.GetComponent<ModelPersistence>();

        // Slot 0 holds the parts tree and slot 1 holds the kit list.
        firstItems = new DrawerItem[2];


        string iconDir = "Drawers/Icons/";

        SelectedListItem partList = new SelectedListItem(iconDir + "Environments/parts");

        SelectedListItem[] subItems = new[]
        {
            new SelectedListItem(iconDir + "Environments/Parts/ground"),
            new SelectedListItem(iconDir + "Environments/Parts/bg"),
            new SelectedListItem(iconDir + "Environments/Parts/sky")
        };

        // Ground and sky icons share callBack, whose id is a category prefix plus a one-digit
        // index, such as "foregrounds3".
        subItems[FOREGROUND].AddItems(new[]
        {
            new IconItem(iconDir + "Environments/Parts/Grounds/none", callBack, "foregrounds0"),
            new IconItem(iconDir + "Environments/Parts/Grounds/ocean", callBack, "foregrounds1"),
            new IconItem(iconDir + "Environments/Parts/Grounds/ruins", callBack, "foregrounds2"),
            new IconItem(iconDir + "Environments/Parts/Grounds/ice", callBack, "foregrounds3"),
            new IconItem(iconDir + "Environments/Parts/Grounds/desert", callBack, "foregrounds4"),
            new IconItem(iconDir + "Environments/Parts/Grounds/grid", callBack, "foregrounds5")
        });
        // Background ids are bare digits, so activateBackgroundCallback can parse them directly
        // and also use them as bg_to_name keys.
        subItems[BACKGROUND].AddItems(new[]
        {
            new IconItem(iconDir + "Environments/Parts/Backgrounds/moon", activateBackgroundCallback, "0"),
            new IconItem(iconDir + "Environments/Parts/Backgrounds/planet", activateBackgroundCallback, "1"),
            new IconItem(iconDir + "Environments/Parts/Backgrounds/stars", activateBackgroundCallback, "2"),
            new IconItem(iconDir + "Environments/Parts/Backgrounds/sun", activateBackgroundCallback, "3"),
            new IconItem(iconDir + "Environments/Parts/Backgrounds/redplanet", activateBackgroundCallback, "4")
        });
        subItems[SKY].AddItems(new[]
        {
            new IconItem(iconDir + "Environments/Parts/Skyboxes/green", callBack, "skies0"),
            new IconItem(iconDir + "Environments/Parts/Skyboxes/blue", callBack, "skies1"),
            new IconItem(iconDir + "Environments/Parts/Skyboxes/black", callBack, "skies2"),
            new IconItem(iconDir + "Environments/Parts/Skyboxes/red", callBack, "skies3"),
            new IconItem(iconDir + "Environments/Parts/Skyboxes/white", callBack, "skies4")
        });

        // Backgrounds can be combined, so each icon becomes multi-select and gets an unselect
        // callback whose id is its position i. Because the icons were added in id order, position
        // i matches the id "i" sent on select.
        if (subItems[BACKGROUND].GetSubItems(true) != null)
        {
            for (int i = 0; i < subItems[BACKGROUND].GetSubItems(true).Length; i++)
            {
                IconItem item = (IconItem)subItems[BACKGROUND].GetSubItems(true)[i];
                item.multipleSelection = true;
                item.SetUnselectedCallback(deactivateBackgroundCallback, i.ToString());
            }
        }

        partList.AddItems(subItems);

        firstItems[0] = partList;

        SelectedListItem kitList = new SelectedListItem(iconDir + "Environments/kits");
        // Kit ids run from "0" to "5". The last icon uses the default image, but its id maps to
        // the grid entries in the tables.
        kitList.AddItems(new DrawerItem[]
        {
            new ChangeOnSelectIconItem(iconDir + "Environments/Kits/space", kitCallBack, "0", .25f),
            new ChangeOnSelectIconItem(iconDir + "Environments/Kits/ocean", kitCallBack, "1", .25f),
            new ChangeOnSelectIconItem(iconDir + "Environments/Kits/ruins", kitCallBack, "2", .25f),
            new ChangeOnSelectIconItem(iconDir + "Environments/Kits/ice", kitCallBack, "3", .25f),
            new ChangeOnSelectIconItem(iconDir + "Environments/Kits/desert", kitCallBack, "4", .25f),
            new ChangeOnSelectIconItem(iconDir + "Environments/Kits/default", kitCallBack, "5", .25f)
        });

        firstItems[1] = kitList;
    }

    /// <summary>
    /// Every EnvironmentController found under the grid-cube object stores its current position and
    /// rotation. Callers run this after a change and before the scene save, so the saved scene
    /// includes those transforms.
    /// </summary>
    void SaveBackgroundPositions()
    {
        GameObject gridCube = GameObject.FindGameObjectWithTag(Tags.GRID_CUBE);
        EnvironmentController[] envControllers = gridCube.GetComponentsInChildren<EnvironmentController>();

        for (int i = 0; i < envControllers.Length; i++)
        {
            envControllers[i].SavePositionAndRotation();
        }
    }

    /// <summary>
    /// Applies a whole kit. The id serves as the index into kitBackgrounds, as the foreground index
    /// itself and as the kit_to_sky key. If background, foreground and sky already match, nothing
    /// happens, so tapping the active kit again neither logs nor saves. For example, "2" sets
    /// foreground 2 (ruins), sky kit_to_sky["2"] = 3 and background kitBackgrounds[2].
    /// </summary>
    public void kitCallBack(string name)
    {
        int index = int.Parse(name);
        if (environmentTransition.activeBackground != kitBackgrounds[index] ||
            environmentTransition.activeForeground != index ||
            environmentTransition.activeSky != kit_to_sky[name])
        {
            Tracking.LogEnvironmentModified("kits", kit_to_name[name], true);

            environmentTransition.SetBackground(kitBackgrounds[index], false, false);
            environmentTransition.SwitchEnvironments("foregrounds", index);
            environmentTransition.SwitchEnvironments("skies", kit_to_sky[name]);
            // The ground may have changed, so the bot is snapped onto it before positions are
            // recorded and the scene is saved.
            SnapToGround();
            SaveBackgroundPositions();
            modelPersistence.SaveActiveScene();
        }
    }

    public void SnapToGround()
    {
        // Delegates to the BotControl on the object tagged ROOT.
        GameObject rootGO = GameObject.FindGameObjectWithTag(Tags.ROOT);
        BotControl botControl = rootGO.GetComponent<BotControl>();
        botControl.SnapToGround();
    }

    public void callBack(string name)
    {
        // Only the final character is parsed, so this handles indices 0 to 9; "skies3" gives index
        // 3 and category "skies". Tracking is logged only when the index differs from the active
        // one, but the switch is attempted through the two-argument overload either way.
        int index = Int32.Parse(name.Substring(name.Length-1,1));

        if (name.Contains("foregrounds") && index != environmentTransition.activeForeground)
        {
            Tracking.LogEnvironmentModified("foregrounds", fg_to_name[name], true);
            SnapToGround();
        }
        else if (name.Contains("skies") && index != environmentTransition.activeSky)
        {
            Tracking.LogEnvironmentModified("skies", sky_to_name[name], true);
        }

        // Stripping the digit leaves the category name, such as "foregrounds" or "skies", that
        // SwitchEnvironments receives.
        callBack(name.Substring(0, name.Length - 1), index);
    }

    public void callBack(string name, int index)
    {
        // Saving happens only when SwitchEnvironments reports a switch, so repeated taps on the
        // active item do not save again.
        bool switched = environmentTransition.SwitchEnvironments(name, index);
        if (switched)
        {
            SaveBackgroundPositions();
            modelPersistence.SaveActiveScene();
        }
    }

    public void activateBackgroundCallback(string index)
    {
        // The id "0" to "4" is both the background's bit position and its bg_to_name key. Logging
        // and saving happen only when the transition reports that the background was newly
        // activated.
        bool activated = environmentTransition.activateBackground(int.Parse(index));
        if (activated)
        {
            Tracking.LogEnvironmentModified("backgrounds", bg_to_name[index], true);
            SaveBackgroundPositions();
            modelPersistence.SaveActiveScene();
        }
    }

    public void deactivateBackgroundCallback(string index)
    {
        // Mirrors activation for the multi-select unselect callback; the tracking flag false marks
        // a removal.
        bool deactivated = environmentTransition.deactivateBackground(int.Parse(index));
        if (deactivated)
        {
            Tracking.LogEnvironmentModified("backgrounds", bg_to_name[index], false);

            SaveBackgroundPositions();
            modelPersistence.SaveActiveScene();
        }
    }

    public override int OpenItems(DrawerItem[] items)
    {
        // After the base class opens the levels, selection is copied from the transition. In
        // openLevels[0], index 0 is the parts list; openLevels[1] picks which part list is shown,
        // and openLevels[2] holds its icons.
        int showIndex = base.OpenItems(items);

        if (GetSelectedIndex(openLevels[0]) == 0) // Parts
        {
            if (GetSelectedIndex(openLevels[1]) == FOREGROUND) // Grounds
            {
                Select(openLevels[2], environmentTransition.activeForeground);
            }
            else if (GetSelectedIndex(openLevels[1]) == BACKGROUND) // Backgrounds
            {
                // Backgrounds form a bitmask with bit i for icon i, so each icon is selected or
                // unselected on its own. For example, activeBackground 5 (binary 101) selects moon
                // and stars and unselects the rest.
                for (int i = 0; i < openLevels[2].Length; i++)
                {
                    if ((environmentTransition.activeBackground & (1 << i)) != 0)
                        openLevels[2][i].Select();
                    else
                        openLevels[2][i].Unselect();
                }
            }
            else if (GetSelectedIndex(openLevels[1]) == SKY) // Skyboxes
            {
                Select(openLevels[2], environmentTransition.activeSky);
            }
        }

        return showIndex;
    }

    public void RefreshButtonState()
    {
        // This walks the same levels as OpenItems but sets highlights instead of selection, and it
        // does nothing while no level is open.
        if (openLevels.Count > 0)
        {
            if (GetSelectedIndex(openLevels[0]) == 0) // Parts
            {
                if (GetSelectedIndex(openLevels[1]) == FOREGROUND) // Grounds
                {
                    for (int i = 0; i < openLevels[2].Length; i++)
                    {
                        if (environmentTransition.activeForeground == i)
                            openLevels[2][i].Highlight();
                        else
                            openLevels[2][i].Unhighlight();

                    }
                }
                else if (GetSelectedIndex(openLevels[1]) == BACKGROUND) // Backgrounds
                {
                    for (int i = 0; i < openLevels[2].Length; i++)
                    {
                        // Background state here comes from the active bot's ActiveBackground, not
                        // from the transition.
                        if ((modelPersistence.activeBotControl.ActiveBackground & (1 << i)) != 0)
                            openLevels[2][i].Highlight();
                        else
                            openLevels[2][i].Unhighlight();
                    }
                }
                else if (GetSelectedIndex(openLevels[1]) == SKY) // Skyboxes
                {
                    for (int i = 0; i < openLevels[2].Length; i++)
                    {
                        if (environmentTransition.activeSky == i)
                            openLevels[2][i].Highlight();
                        else
                            openLevels[2][i].Unhighlight();
                    }
                }
            }
        }
    }

    public override void OpenAll()
    {
        base.OpenAll();
    }

    public override void CloseAll()
    {
        base.CloseAll();
    }
}
