// Stand-in for UnityEngine.LayerMask and UnityEngine.SendMessageOptions (Unity engine, absent here).
using System;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public struct LayerMask
    {
        // Unity's builtin layers, then the app's own layer names (from its NameToLayer calls) from 8 up.
        private static readonly string[] names = BuildNames();

        /// <summary>
        /// Layer names come from this fixed table instead of the project's layer settings as in
        /// Unity; unnamed slots stay null.
        /// </summary>
        private static string[] BuildNames()
        {
            string[] n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            string[] app = { "Active", "Dialog", "Displacer", "DrawerLayer2", "DrawerLayers", "DrawerOverlay", "Extends", "Focus", "Grid", "Highlight", "Ignore", "Shadow" };
            for (int i = 0; i < app.Length; i++) n[8 + i] = app[i];
            return n;
        }

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }

        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? names[layer] ?? "" : ""; }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
