/*
 * Sets up the parts drawer with four metadata filters, each made of a key plus its allowed values,
 * and swaps header icons when the active structure changes. A character structure shows the
 * character icon, and any other category shows the jewelry icon.
 */
using System;
using UnityEngine;
using static TelretorData.Structure;

[Serializable]
public class PartDrawerRoot : DrawerRoot
{
    [SerializeField] 
    GameObject jewelryIcon;

    [SerializeField] 
    GameObject characterIcon;

    public override void Start()
    {
        base.Start();

        firstItems = new DrawerItem[4];

        firstItems[0] = new MetaFilter("character_type",
			new String[] { "head", "torso", "waist", "limb", "terminal", "gadget", "weapon", "connector" });

        firstItems[1] = new MetaFilter("jewelry_type",
			new String[] { "links", "hubs", "chains", "accessories" });

        firstItems[2] = new MetaFilter("character_kit",
			new String[] { "samurai", "girl", "raptor", "elf", "scorpion", "skeleton", "spider", "mermaid", "goggles", "cobra", "ninja", "universal" });

        firstItems[3] = new MetaFilter("jewelry_kit",
			new String[] { "heartnecklace", "idbracelet", "diamondring", "bracelet", "skullring", "necklace" });

        // The listener is added in Start, so the icons follow only those structure changes that
        // happen after this component starts.
        EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);
    }

    public void OnActiveStructureChanged(ActiveStructureChangedEvent eventInfo)
    {
        if ((eventInfo.newBotControl.Category == StructureCategory.CHARACTER))
        {
            jewelryIcon.SetActive(false);
            characterIcon.SetActive(true);
        }
        else
        {
            jewelryIcon.SetActive(true);
            characterIcon.SetActive(false);
        }
    }
}
