// Stand-in for UnityEngine.Material and UnityEngine.Shader (Unity engine, absent here).
using System.Collections.Generic;

namespace UnityEngine
{
    // A named shader with no program; Shader.Find gives one per name.
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        public Shader() { }

        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (s_Found.TryGetValue(name, out s) && s != null) return s;
            // Any name, even one no shader has, yields a shader here: the first request creates it
            // and later requests return the same one. Unity's Shader.Find returns null for a
            // shader it cannot find.
            s = new Shader();
            s.name = name;
            s_Found[name] = s;
            return s;
        }
    }

    // Properties are kept by name; a colour never set reads white, a texture null.
    public class Material : Object
    {
        private Shader m_Shader;
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        internal Renderer owner;   // the renderer whose own copy this is (Renderer.material)

        public Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : Color.white; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }
    }
}
