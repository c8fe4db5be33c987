/*
 * Groups a bot's parts by original material name and builds one sprue object per group, spaced
 * along X under this manager, with the manager's variables wired into each sprue's same-named
 * variables. Configure must run before InitializeVars, because CreateSprue reads the dictionary
 * and list that Configure creates. Archive then gathers one archive per sprue that carries a
 * SpruePart. Bounds and array helpers and the sprue variable names sit alongside.
 */
using System;
using System.Collections.Generic;
using Telretor.Procedural;
using UnityEngine;

namespace Telretor
{
    public class SprueManager : SmartPart
    {
        private List<GameObject> Sprues;

        private BotControl Bot;

        private Dictionary<string, List<PartControl>> sprueParts;


        protected override void InitializeVars()
        {
            AddVar("Radius", 1f, 10f, 5f);
            AddVar("Min. Spacing", 0.5f, 20f, 2f);
            var vSegments = AddVar("Segments", 2f, 50f, 10f);
            vSegments.WholeNumbers = true;
            vSegments.Hidden = true;
            var vBridgeWidth = AddVar("Bridge Width", 0.05f, 0.5f, 0.1f);
            vBridgeWidth.Hidden = true;
            AddVar("Branch Height", 0.5f, 2f, 1f);
            AddVar("Branch Length", 0.5f, 100f, 20f);
            AddVar("Taper", 0.05f, 0.95f, 0.5f);
            AddVar("Taper Scale", 0.05f, 1f, 0.5f);
            AddVar("Ball H Offset", -20f, 20f, -2f);
            AddVar("Ball V Offset", -20f, 20f, 2.9f);
            AddVar("Socket H Offset", -20f, 20f, -7.5f);
            AddVar("Socket V Offset", -20f, 20f, 4.4f);


            var spaceBetween = 3f;
            // Centres the row on X: with 3 groups, xPos starts at -3 * 2 / 2 = -3, giving -3, 0
            // and 3.
            var xPos = -spaceBetween * (sprueParts.Count - 1) / 2;
            foreach (var kv in sprueParts)
            {
                CreateSprue(kv.Value, xPos);
                xPos += spaceBetween;
            }
        }

        protected override Out<Mesh> OutMesh()
        {
            // The manager has no mesh output of its own.
            return null;
        }


        public List<ArchiveEntry[]> Archive()
        {
            var archives = new List<ArchiveEntry[]>();
            foreach (var sprue in Sprues)
            {
                var spruePart = sprue.GetComponent<SpruePart>();
                if (null == spruePart) continue;
                archives.Add(spruePart.GenerateArchive());
            }
            return archives;
        }

        public void Configure(BotControl bot)
        {
            this.Bot = bot;
            Sprues = new List<GameObject>();

            sprueParts = GenerateSprueDictionary();
        }

        /// <summary>
        /// Needs Configure first so that Bot is set.
        /// </summary>
        public void ConnectToBot()
        {
            this.transform.parent = Bot.transform;
        }

        void CreateSprue(List<PartControl> parts, float pos)
        {
            // Groups from GenerateSprueDictionary always hold at least one part, since a list is
            // only created when a part is added to it.
            if (parts.Count == 0) return;
            var obj = new GameObject("sprue");
            Sprues.Add(obj);
            obj.transform.parent = transform;
            //bounding box center on X; desired spacing between each sprue
            obj.transform.position = new Vector3(pos, 0, 0);
            var mr = obj.AddComponent<MeshRenderer>();
            // Every part in the group shares the same original material name, so the first part's
            // material stands for the whole sprue.
            mr.sharedMaterial = parts[0].mesh.sharedMaterial;
            obj.AddComponent<MeshFilter>();
            var spruePart = obj.AddComponent<SpruePart>();
            spruePart.Initialize();
            //bind smart vars

            foreach (var t in smartVars)
            {
                var partVar = spruePart.GetVar(t.Name);
                if (null == partVar) continue;
                Node.Connect(t.OutValue, partVar.InValue);
            }

            spruePart.parts = parts.ToArray();
        }

        Dictionary<string, List<PartControl>> GenerateSprueDictionary()
        {
            var dict = new Dictionary<string, List<PartControl>>();
            foreach (var part in Bot.parts)
            {
                part.RestoreMaterial();
                // The key is the material's name, not the material object, so distinct materials
                // with equal names land on one sprue.
                var matName = part.OrigMaterial.name;
                if (!dict.ContainsKey(matName))
                {
                    dict.Add(matName, new List<PartControl>());
                }
                dict[matName].Add(part);
            }
            return dict;
        }
    }

    public static class ObjExtensions
    {
        /// <summary>
        /// Transforms all eight corners and returns the axis-aligned box around them, which can be
        /// larger than the rotated box. Bits 0, 1 and 2 of j pick the sign on x, y and z: j = 5
        /// (binary 101) gives (+1, -1, +1). The first corner seeds a zero-size box so the origin is
        /// not wrongly included.
        /// </summary>
        public static Bounds TransformedBy(this Bounds bounds, Matrix4x4 xform)
        {
            var initialized = false;
            var result = new Bounds();
            for (var j = 0; j < 8; j++)
            {
                var x = (j & 1) == 1 ? 1 : -1;
                var y = (j >> 1 & 1) == 1 ? 1 : -1;
                var z = (j >> 2 & 1) == 1 ? 1 : -1;
                var offset = new Vector3(bounds.center.x + bounds.extents.x * x,
                    bounds.center.y + bounds.extents.y * y,
                    bounds.center.z + bounds.extents.z * z);
                var p = xform.MultiplyPoint3x4(offset);
                if (initialized)
                {
                    result.Encapsulate(p);
                }
                else
                {
                    result = new Bounds(p, Vector3.zero);
                    initialized = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Copies length items starting at index. Array.Copy throws if that range runs past the end
        /// of data.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var subTs = new T[length];
            Array.Copy(data, index, subTs, 0, length);
            return subTs;
        }


        /// <summary>
        /// Throws on an empty array.
        /// </summary>
        public static T Last<T>(this T[] data)
        {
            return data[data.Length - 1];
        }
    }


    #region SprueConstants

    /// <summary>
    /// The names must match the strings passed to AddVar in SprueManager, because CreateSprue binds
    /// variables by name. Profile has no matching AddVar there.
    /// </summary>
    public class SprueVars
    {
        #region Constants
        public const string Radius = "Radius";
        public const string Segments = "Segments";
        public const string BridgeWidth = "Bridge Width";
        public const string Spacing = "Min. Spacing";
        public const string BranchHeight = "Branch Height";
        public const string BranchLength = "Branch Length";
        public const string Taper = "Taper";
        public const string TaperScale = "Taper Scale";
        public const string Profile = "Profile";
        public const string HorOffsetBall = "Ball H Offset";
        public const string VertOffsetBall = "Ball V Offset";
        public const string HorOffsetSocket = "Socket H Offset";
        public const string VertOffsetSocket = "Socket V Offset";
        #endregion
    }


    #endregion
}
