/*
 * Builds the pose drawer with a jewelry tree in slot 0 and a character tree in slot 1. Each tree
 * offers five built-in poses and five save slots behind a delete toggle. Saving writes the pose
 * through PoseAnalyzer, renders a camera snapshot, masks and composites it into selected and
 * unselected icons, and writes both icons as PNG files beside the pose file. Both categories share
 * one SavedPoseTextureComp whose cache is keyed by path, so loaded or freshly composited icons are
 * reused. Slots 0 to 4 sit at save-list positions 1 to 5, because position 0 holds the delete
 * toggle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class PoseDrawerRoot : DrawerRoot
{
    private SavedPoseTextureComp iconCompositor;

    public Texture2D selectionMask;
    public Texture2D selectedOverlay;
    public Texture2D unselectedOverlay;

    private List<PoseCategory> poseCategories = new List<PoseCategory>();

    /// <summary>
    /// Holds the pair of icon textures for one saved slot.
    /// </summary>
    private struct SaveIcon
    {
        public Texture2D selected;
        public Texture2D unselected;
    }

    /// <summary>
    /// Turns snapshots into slot icons and loads saved ones. The mask and overlay arrays are
    /// indexed pixel by pixel against the snapshot, so each must hold at least as many pixels as
    /// the snapshot does.
    /// </summary>
    private class SavedPoseTextureComp
    {
        /// <summary>
        /// Keys are paths without a suffix, such as "SavedPoses/Character/2".
        /// </summary>
        private readonly Dictionary<string, SaveIcon> iconCache = new Dictionary<string, SaveIcon>();
        private Color32[] selectionMaskPixels;
        private Color32[] selectedOverlayPixels;
        private Color32[] unselectedOverlayPixels;
        private Transform cameraTransform;

        public SavedPoseTextureComp(Color32[] selectionMask, Color32[] selectedOverlay, Color32[] unselectedOverlay, Transform cameraTransform)
        {
            this.selectionMaskPixels = selectionMask;
            this.selectedOverlayPixels = selectedOverlay;
            this.unselectedOverlayPixels = unselectedOverlay;
            this.cameraTransform = cameraTransform;
        }

        /// <summary>
        /// A cache hit returns the stored pair. On a miss, both PNG files are read and cached, so
        /// this path keeps the cached textures until CompositeIcon replaces the entry.
        /// </summary>
        public SaveIcon LoadSaveIcons(string path)
        {
            // if the texture is already in the icon cache
            if (iconCache.ContainsKey(path))
                return iconCache[path];

            SaveIcon icons = new SaveIcon();

            // load the two textures from the disk
            icons.selected = LoadTextureFromDisk(path + "_selected.png");
            icons.unselected = LoadTextureFromDisk(path + "_unselected.png");

            iconCache[path] = icons;
            return icons;
        }

        private Texture2D LoadTextureFromDisk(string path)
        {
            // LoadImage replaces this initial size with the PNG's own dimensions.
            Texture2D texture = new Texture2D(120, 120);
            byte[] imageBytes = UnifiedIO.File.ReadBytes(path);
            // load the png
            texture.LoadImage(imageBytes);
            texture.Apply();
            return texture;
        }

        public SaveIcon CompositeIcon(string path)
        {
            // save the snapshot to memory
            Texture2D render = SnapshotCamera.TakeSnapshot(cameraTransform.position,
                                cameraTransform.rotation,
                                1f,
                                240f,
                                240f,
                                1 << LayerMask.NameToLayer("Default"),
                                null);

            Color32[] renderSource = render.GetPixels32();
            // Each pixel's alpha becomes the smaller of the mask alpha and the render alpha, which
            // cuts the render to the mask's shape.
            for (int i = 0; i < renderSource.Length; i++)
            {
                renderSource[i].a = (byte)Mathf.Min(selectionMaskPixels[i].a, renderSource[i].a);
            }

            // The selected icon is the masked render over the selected overlay, and the unselected
            // icon is the unselected overlay over the masked render. MergeImages overwrites its
            // dest array, so each merge gets its own copy as the bottom layer.
            Color32[] selectedDest = new Color32[renderSource.Length];
            Color32[] unselectedDest = new Color32[renderSource.Length];
            selectedOverlayPixels.CopyTo(selectedDest, 0);
            renderSource.CopyTo(unselectedDest, 0);

            SaveIcon saveIcons = new SaveIcon();
            // merge the layers together
            saveIcons.selected = MergeImages(renderSource, selectedDest);
            saveIcons.unselected = MergeImages(unselectedOverlayPixels, unselectedDest);

            // Replaces any cached pair for this path, so a resaved slot shows the new render.
            iconCache[path] = saveIcons;

            // encode the texture as a .png and save it to the disk called [path]_selected.png
            WriteTextureToDisk(path + "_selected.png", saveIcons.selected);
            // same, but for the unselected version and named [path]_unselected.png
            WriteTextureToDisk(path + "_unselected.png", saveIcons.unselected);

            return saveIcons;
        }

        void WriteTextureToDisk(string name, Texture2D texture)
        {
            byte[] textureBytes = texture.EncodeToPNG();
            UnifiedIO.File.WriteBytes(name, textureBytes);
        }

        /// <summary>
        /// Blends src over dest after converting both to 0 to 1 floats. For example, with s.a at
        /// 0.5 and d.a at 1, mA is 0.5, the output alpha is 1 and each channel is half src plus
        /// half dest. Because the result texture is 120 × 120, SetPixels32 needs dest to hold
        /// exactly 14,400 pixels.
        /// </summary>
        Texture2D MergeImages(Color32[] src, Color32[] dest)
        {
            for (int i = 0; i < src.Length; i++)
            {
                Color s = src[i];
                Color d = dest[i];

                Color o;
                // o_a = s_a
                float oA = s.a;
                // o_a = o_a + d_a(1 - o_a)
                float mA = d.a * (1.0f - oA);
                o.a = oA + mA;
                // o_r = s_r * s_a + d_r * d_a(1-o_a)
                o.r = s.r * oA + d.r * mA;
                // o_g ...
                o.g = s.g * oA + d.g * mA;
                // o_b ...
                o.b = s.b * oA + d.b * mA;

                // dest[i] = output
                dest[i] = o;
            }

            Texture2D textureOut = new Texture2D(120, 120);
            textureOut.SetPixels32(dest);
            textureOut.Apply();

            return textureOut;
        }
    }

    /// <summary>
    /// Holds the behavior shared by one pose category. GetDrawerLayout must run before any
    /// save-slot method, because it is the method that sets saveList.
    /// </summary>
    private abstract class PoseCategory
    {
        protected PoseAnalyzer poseAnalyzer;
        protected BotControl botControl;
        protected SelectedListItem saveList;

        protected const String iconPath = "Drawers/Icons/Pose/";

        protected SavedPoseTextureComp iconCompositor;

        // The directory to save the pose under
        protected string savePoseDirectory = "SavedPoses";
        // The extension of the pose file
        protected const string poseFileExtension = ".bytes";

        /// <summary>
        /// When true, tapping a saved slot deletes it instead of applying its pose. The remove icon
        /// toggles this flag, and a delete clears it.
        /// </summary>
        protected bool deleteMode = false;

        public PoseCategory(string poseDirectory, SavedPoseTextureComp compositor)
        {
            savePoseDirectory = poseDirectory;
            iconCompositor = compositor;
        }

        /// <summary>
        /// For example, directory "SavedPoses/Character" with name "3" gives
        /// "SavedPoses/Character/3.bytes". The icon base path is the same without the extension,
        /// and the icons append _selected.png and _unselected.png.
        /// </summary>
        protected string GetPosePathFromName(String name)
        {
            return savePoseDirectory + "/" + name + poseFileExtension;
        }

        protected string GetTexturePathFromName(String name)
        {
            return savePoseDirectory + "/" + name;
        }

        protected void SetupPoseAnalyzerAndBotControl()
        {
            // The analyzer and bot control are looked up again on each call, from the object
            // tagged ROOT.
            var rootGo = GameObject.FindGameObjectWithTag(Tags.ROOT);
            poseAnalyzer = rootGo.GetComponent<PoseAnalyzer>();
            botControl = rootGo.GetComponent<BotControl>();
        }

        public abstract DrawerItem GetDrawerLayout();

        protected DrawerItem[] GetSaveItems()
        {
            return saveList.GetSubItems();
        }

        protected ChangeOnSelectIconItem CreateSavePoseEmptyIconItem(string name)
        {
            return new ChangeOnSelectIconItem("Drawers/Icons/add", this.SavePose, name, .25f);
        }

        protected SavePoseIcon CreateSavePoseIconItem(string name)
        {
            // The item starts with an empty icon path; UpdateSavedPoseItem supplies its textures
            // right after creation.
            return new SavePoseIcon(string.Empty, PoseFromSave, name, .75f);
        }

        protected virtual void PoseSelected(String name)
        {
            SetupPoseAnalyzerAndBotControl();
            poseAnalyzer.PoseFromFile(name);
        }

        /// <summary>
        /// The name is the slot number as text, which the delete branch converts to an int.
        /// </summary>
        protected void PoseFromSave(String name)
        {
            if (!deleteMode)
            {
                PoseSelected(GetPosePathFromName(name));
            }
            else
            {
                //Delete
                RemoveSavedPoseItem(Convert.ToInt32(name));
            }
        }

        /// <summary>
        /// An occupied slot is left untouched, so a slot must be deleted before it can be saved
        /// again. The order matters: the pose file is written first, then the icon snapshot is
        /// taken, then the UI swap uses those icons.
        /// </summary>
        protected void SavePose(String name)
        {
            // Create the directory if it doesn't exist
            if (!UnifiedIO.Directory.Exists(savePoseDirectory))
            {
                UnifiedIO.Directory.Create(savePoseDirectory);
            }

            // Save pose to file
            if (!UnifiedIO.File.Exists(GetPosePathFromName(name)))
            {
                SavePoseToDisk(name);
                // Generate the save icon.
                SaveIcon icons = iconCompositor.CompositeIcon(GetTexturePathFromName(name));
                // Update the UI to reflect the change.
                UpdateSavedPoseItem(Convert.ToInt32(name), icons);
            }
        }

        protected abstract void SavePoseToDisk(string name);

        /// <summary>
        /// Deletes the pose file and tells PoseAnalyzer to drop it, then puts a fresh add icon back
        /// into the slot with the old item's level. The icon PNG files and the cache entry remain,
        /// and the next save to that slot overwrites both. Delete mode ends after a single removal.
        /// </summary>
        protected void RemoveSavedPoseItem(int id)
        {
            SetupPoseAnalyzerAndBotControl();

            string path = GetPosePathFromName(id.ToString());
            if (UnifiedIO.File.Exists(path))
            {
                UnifiedIO.File.Delete(path);

                poseAnalyzer.Remove(path);

                // the save poses are stored as elements[1] to elements[5]
                const int saveToRemoveOffset = 1;
                // For example, slot id 2 sits at list position 3.
                int index = id + saveToRemoveOffset;
                DrawerItem[] items = saveList.GetSubItems();
                DrawerItem prevLevel = items[index];
                items[index] = CreateSavePoseEmptyIconItem(id.ToString());
                items[index].level = prevLevel.level;
                prevLevel.Clear();
                deleteMode = false;
                UpdateSavedPoseItems();
            }
        }

        /// <summary>
        /// This overload matches the string callback of SelectedListItem; its argument is not used.
        /// </summary>
        protected void UpdateSavedPoseItems(String args)
        {
            UpdateSavedPoseItems();
        }

        protected void UpdateSavedPoseItems()
        {
            DrawerItem[] items = saveList.GetSubItems(true);

            // With the six-item save list, i is 5 and j runs from 0 to 4, so each slot's pose file
            // is checked and its icon and delete badge are refreshed.
            for (int i = items.Length - 1, j = 0; j < i; j++)
            {
                // If a pose file exists on disk, update that icon with the one on disk.
                if (UnifiedIO.File.Exists(GetPosePathFromName(j.ToString())))
                {
                    SaveIcon icons = iconCompositor.LoadSaveIcons(GetTexturePathFromName(j.ToString()));
                    UpdateSavedPoseItem(j, icons);
                }
            }
        }

        private void UpdateSavedPoseItem(int number, SaveIcon icon)
        {
            DrawerItem[] items = saveList.GetSubItems(true);

            const int offset = 1;
            int index = number + offset;

            // if it's a type "add" icon, convert the it to a type "saved" icon
            if (items[index].GetType() != typeof(SavePoseIcon))
            {
                DrawerItem dItem = items[index];
                items[index] = CreateSavePoseIconItem(number.ToString());
                items[index].level = dItem.level;
                dItem.Clear();
            }

            SavePoseIcon saveItem = items[index] as SavePoseIcon;
            saveItem.ShowDeleteIcon(deleteMode);
            saveItem.UpdateIcon(icon.selected, icon.unselected);
        }

        protected void EnterDeleteMode(String action)
        {
            // The action string is ignored; the parameter exists to fit the callback signature.
            deleteMode = !deleteMode;
            UpdateSavedPoseItems();
        }
    }

    private class CharacterCategory : PoseCategory
    {
        public CharacterCategory(String poseDirectory, SavedPoseTextureComp compositor)
            : base(poseDirectory, compositor)
        {
        }

        public override DrawerItem GetDrawerLayout()
        {
            // Both the outer list and the save list refresh the saved slots through
            // UpdateSavedPoseItems.
            SelectedListItem poseSelectionList = new SelectedListItem(iconPath + "biped", UpdateSavedPoseItems);
            SelectedListItem poses = new SelectedListItem(iconPath + "biped");
            SelectedListItem savePoses = new SelectedListItem("Drawers/Icons/add", UpdateSavedPoseItems);

            savePoses.AddItems(new DrawerItem[]{
                                          new ChangeOnSelectIconItem("Drawers/Icons/remove", EnterDeleteMode, "character", .25f),
                                          CreateSavePoseEmptyIconItem("0"),
                                          CreateSavePoseEmptyIconItem("1"),
                                          CreateSavePoseEmptyIconItem("2"),
                                          CreateSavePoseEmptyIconItem("3"),
                                          CreateSavePoseEmptyIconItem("4")
                                      });

            poses.AddItems(new DrawerItem[]{
                                  new ChangeOnSelectIconItem(iconPath + "running", PoseSelected, "Resources/Biped/running", .75f),
                                  new ChangeOnSelectIconItem(iconPath + "flyingkick", PoseSelected, "Resources/Biped/flyingkick", .75f),
                                  new ChangeOnSelectIconItem(iconPath + "superhero", PoseSelected, "Resources/Biped/superhero", .75f),
                                  new ChangeOnSelectIconItem(iconPath + "jumping", PoseSelected, "Resources/Biped/jumping", .75f),
                                  new ChangeOnSelectIconItem(iconPath + "hero", PoseSelected, "Resources/Biped/hero", .75f)
                              });

            poseSelectionList.AddItems(new DrawerItem[]{
                                                  savePoses,
                                                  poses
                                              });

            // Storing the save list here is what lets the slot methods of the base class find
            // their items.
            saveList = savePoses;
            return poseSelectionList;
        }

        protected override void SavePoseToDisk(string name)
        {
            SetupPoseAnalyzerAndBotControl();
            String path = GetPosePathFromName(name);
            // Differs from the jewelry version only in the flag passed to SavePose.
            poseAnalyzer.SavePose(path, true);
        }
    }

    private class JewelryCategory : PoseCategory
    {
        public JewelryCategory(String poseDirectory, SavedPoseTextureComp compositor)
            : base(poseDirectory, compositor)
        {
        }

        public override DrawerItem GetDrawerLayout()
        {
            SelectedListItem poseSelectionList = new SelectedListItem(iconPath + "jewelry", UpdateSavedPoseItems);
            SelectedListItem poses = new SelectedListItem(iconPath + "jewelry");
            SelectedListItem savePoses = new SelectedListItem("Drawers/Icons/add", UpdateSavedPoseItems);

            savePoses.AddItems(new DrawerItem[]{
                                          new ChangeOnSelectIconItem("Drawers/Icons/remove", EnterDeleteMode, "jewelry", .25f),
                                          CreateSavePoseEmptyIconItem("0"),
                                          CreateSavePoseEmptyIconItem("1"),
                                          CreateSavePoseEmptyIconItem("2"),
                                          CreateSavePoseEmptyIconItem("3"),
                                          CreateSavePoseEmptyIconItem("4")
                                      });

            poses.AddItems(new DrawerItem[]{
                                  new ChangeOnSelectIconItem(iconPath + "horizontal", PoseSelected, "Resources/Jewelry/horizontal", .75f),
                                  new ChangeOnSelectIconItem(iconPath + "vertical", PoseSelected, "Resources/Jewelry/vertical", .75f),
                                  new ChangeOnSelectIconItem(iconPath + "loop", PoseSelected, "Resources/Jewelry/loop", .75f),
                                  new ChangeOnSelectIconItem(iconPath + "helix", PoseSelected, "Resources/Jewelry/helix", .75f),
                                  new ChangeOnSelectIconItem(iconPath + "necklace", PoseSelected, "Resources/Jewelry/necklace", .75f)
                              });

            poseSelectionList.AddItems(new DrawerItem[] {
                                                  savePoses,
                                                  poses
                                              });
            saveList = savePoses;
            return poseSelectionList;
        }

        protected override void SavePoseToDisk(string name)
        {
            SetupPoseAnalyzerAndBotControl();
            String path = GetPosePathFromName(name);
            // Differs from the character version only in the flag passed to SavePose.
            poseAnalyzer.SavePose(path, false);
        }
    }

    public override void Start()
    {
        base.Start();

        // The pixel arrays are extracted once and the texture fields are then cleared, so the
        // compositor keeps only the arrays and the editor camera's transform.
        iconCompositor = new SavedPoseTextureComp(selectionMask.GetPixels32(),
                                                  selectedOverlay.GetPixels32(),
                                                  unselectedOverlay.GetPixels32(),
                                                  editorCamera.transform);

        selectionMask = null;
        selectedOverlay = null;
        unselectedOverlay = null;

        firstItems = new DrawerItem[2];

        CharacterCategory characterCategory = new CharacterCategory("SavedPoses/Character", iconCompositor);
        poseCategories.Add(characterCategory);

        // Character becomes first-level slot 1 and jewelry slot 0, even though character is built
        // first.
        firstItems[1] = characterCategory.GetDrawerLayout();

        JewelryCategory jewelryCategory = new JewelryCategory("SavedPoses/Jewelry", iconCompositor);
        poseCategories.Add(jewelryCategory);

        firstItems[0] = jewelryCategory.GetDrawerLayout();
    }
}
