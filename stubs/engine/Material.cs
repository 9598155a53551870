// Stand-in for Unity's Material and Shader (UnityEngine): a material holds its shader, property values (by name
// or by Shader.PropertyToID id), texture scale/offset, keywords and render queue. A shader is a plain named
// object, one per name, declaring a fixed set of property names (Unity's Standard set, Valheim's piece set).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly List<string> s_names = new List<string>();

        static readonly string[] Standard =
        {
            "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_GlossMapScale", "_SmoothnessTextureChannel", "_Metallic",
            "_MetallicGlossMap", "_SpecularHighlights", "_GlossyReflections", "_BumpScale", "_BumpMap", "_Parallax",
            "_ParallaxMap", "_OcclusionStrength", "_OcclusionMap", "_EmissionColor", "_EmissionMap", "_DetailMask",
            "_DetailAlbedoMap", "_DetailNormalMapScale", "_DetailNormalMap", "_UVSec", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite"
        };
        static readonly string[] Piece =
        {
            "_Color", "_MainTex", "_Cutoff", "_BumpMap", "_BumpScale", "_MetallicGlossMap", "_Metallic", "_Glossiness",
            "_EmissionColor", "_EmissionMap", "_ValueNoise", "_TwoSidedNormals", "_AddSnow", "_AddRain"
        };
        static readonly string[] Basic = { "_Color", "_MainTex" };

        internal readonly HashSet<string> m_properties;

        Shader(string name, IEnumerable<string> properties)
        {
            this.name = name;
            m_properties = new HashSet<string>(properties);
        }

        // Unity returns null for unknown names; the stand-in has every shader, one object per name.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (s_byName.TryGetValue(name, out Shader s) && s) return s;
            string[] props = name == "Standard" || name == "Standard (Specular setup)" ? Standard
                : name.StartsWith("Custom/", StringComparison.Ordinal) ? Piece : Basic;
            s = new Shader(name, props) { hideFlags = HideFlags.DontUnloadUnusedAsset };
            s_byName[name] = s;
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (s_ids.TryGetValue(name, out int id)) return id;
            id = s_names.Count + 1;
            s_ids[name] = id;
            s_names.Add(name);
            return id;
        }
        internal static string NameOfID(int id) => id >= 1 && id <= s_names.Count ? s_names[id - 1] : "<id " + id + ">";

        /// <summary>
        /// Unity gives the render queue that the shader declares, for example 3000 for a
        /// transparent shader; here every shader reports 2000.
        /// </summary>
        public int renderQueue => 2000;
        /// <summary>
        /// This is always true here, even for a shader name that Unity would not find or could not
        /// run.
        /// </summary>
        public bool isSupported => true;
        public int GetPropertyCount() => m_properties.Count;
        /// <summary>
        /// The index follows the enumeration order of the name set, not the shader's declaration
        /// order that Unity uses, so it can differ from Unity's index for the same property.
        /// </summary>
        public int FindPropertyIndex(string propertyName) => new List<string>(m_properties).IndexOf(propertyName);

        // Stand-in only: lets a host stand-in declare the properties of a game shader.
        public void DeclareProperties(params string[] names) { foreach (string n in names) m_properties.Add(n); }
    }

    public sealed class Material : Object
    {
        Shader m_shader;
        Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector4> m_texST = new Dictionary<string, Vector4>();
        HashSet<string> m_keywords = new HashSet<string>();
        int m_renderQueue = -1;

        static readonly Dictionary<string, float> DefaultFloats = new Dictionary<string, float>
        {
            ["_Glossiness"] = 0.5f, ["_Cutoff"] = 0.5f, ["_BumpScale"] = 1f, ["_GlossMapScale"] = 1f, ["_OcclusionStrength"] = 1f,
            ["_Parallax"] = 0.02f, ["_SrcBlend"] = 1f, ["_ZWrite"] = 1f, ["_SpecularHighlights"] = 1f, ["_GlossyReflections"] = 1f,
            ["_DetailNormalMapScale"] = 1f
        };

        public Material(Shader shader)
        {
            m_shader = shader;
            name = "";
        }
        public Material(Material source)
        {
            CopyFrom(source);
            name = source.name;
        }

        void CopyFrom(Material s)
        {
            m_shader = s.m_shader;
            m_colors = new Dictionary<string, Color>(s.m_colors);
            m_floats = new Dictionary<string, float>(s.m_floats);
            m_vectors = new Dictionary<string, Vector4>(s.m_vectors);
            m_textures = new Dictionary<string, Texture>(s.m_textures);
            m_texST = new Dictionary<string, Vector4>(s.m_texST);
            m_keywords = new HashSet<string>(s.m_keywords);
            m_renderQueue = s.m_renderQueue;
        }
        internal override void AfterClone() => CopyFrom(this);
        public void CopyPropertiesFromMaterial(Material m) { Shader keep = m_shader; CopyFrom(m); m_shader = keep; }

        public Shader shader { get => m_shader; set => m_shader = value; }
        public int renderQueue { get => m_renderQueue >= 0 ? m_renderQueue : (m_shader != null ? m_shader.renderQueue : 2000); set => m_renderQueue = value; }
        public bool enableInstancing { get; set; }
        public string[] shaderKeywords
        {
            get { var k = new List<string>(m_keywords); k.Sort(StringComparer.Ordinal); return k.ToArray(); }
            set => m_keywords = new HashSet<string>(value ?? Array.Empty<string>());
        }
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_keywords.Contains(keyword);

        public bool HasProperty(string n) => m_shader != null && m_shader.m_properties.Contains(n);
        public bool HasProperty(int id) => HasProperty(Shader.NameOfID(id));

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        public void SetColor(string n, Color c) => m_colors[n] = c;
        public void SetColor(int id, Color c) => SetColor(Shader.NameOfID(id), c);
        /// <summary>
        /// When no value has been set, this gives fixed defaults by name: white for _Color, black
        /// for _EmissionColor, clear for any other name. Unity gives the default declared in the
        /// shader.
        /// </summary>
        public Color GetColor(string n) => m_colors.TryGetValue(n, out Color c) ? c : n == "_Color" ? Color.white : n == "_EmissionColor" ? Color.black : new Color(0, 0, 0, 0);
        public Color GetColor(int id) => GetColor(Shader.NameOfID(id));
        public void SetFloat(string n, float v) => m_floats[n] = v;
        public void SetFloat(int id, float v) => SetFloat(Shader.NameOfID(id), v);
        /// <summary>
        /// An unset float comes from the DefaultFloats table, or 0 if the name is not there, rather
        /// than from the shader's declared default as in Unity.
        /// </summary>
        public float GetFloat(string n) => m_floats.TryGetValue(n, out float v) ? v : DefaultFloats.TryGetValue(n, out v) ? v : 0f;
        public float GetFloat(int id) => GetFloat(Shader.NameOfID(id));
        public void SetInt(string n, int v) => SetFloat(n, v);
        public void SetInt(int id, int v) => SetFloat(id, v);
        public int GetInt(string n) => (int)GetFloat(n);
        public int GetInt(int id) => (int)GetFloat(id);
        public void SetVector(string n, Vector4 v) => m_vectors[n] = v;
        public void SetVector(int id, Vector4 v) => SetVector(Shader.NameOfID(id), v);
        public Vector4 GetVector(string n) => m_vectors.TryGetValue(n, out Vector4 v) ? v : (m_colors.TryGetValue(n, out Color c) ? (Vector4)c : Vector4.zero);
        public Vector4 GetVector(int id) => GetVector(Shader.NameOfID(id));
        public void SetTexture(string n, Texture t) => m_textures[n] = t;
        public void SetTexture(int id, Texture t) => SetTexture(Shader.NameOfID(id), t);
        public Texture GetTexture(string n) => m_textures.TryGetValue(n, out Texture t) ? t : null;
        public Texture GetTexture(int id) => GetTexture(Shader.NameOfID(id));
        /// <summary>
        /// This is true for any declared property name, including colours and floats; Unity's
        /// HasTexture is true only for texture properties.
        /// </summary>
        public bool HasTexture(string n) => HasProperty(n);

        Vector4 ST(string n) => m_texST.TryGetValue(n, out Vector4 st) ? st : new Vector4(1, 1, 0, 0);
        public void SetTextureScale(string n, Vector2 s) { Vector4 st = ST(n); m_texST[n] = new Vector4(s.x, s.y, st.z, st.w); }
        public void SetTextureScale(int id, Vector2 s) => SetTextureScale(Shader.NameOfID(id), s);
        public void SetTextureOffset(string n, Vector2 o) { Vector4 st = ST(n); m_texST[n] = new Vector4(st.x, st.y, o.x, o.y); }
        public void SetTextureOffset(int id, Vector2 o) => SetTextureOffset(Shader.NameOfID(id), o);
        public Vector2 GetTextureScale(string n) { Vector4 st = ST(n); return new Vector2(st.x, st.y); }
        public Vector2 GetTextureScale(int id) => GetTextureScale(Shader.NameOfID(id));
        public Vector2 GetTextureOffset(string n) { Vector4 st = ST(n); return new Vector2(st.z, st.w); }
        public Vector2 GetTextureOffset(int id) => GetTextureOffset(Shader.NameOfID(id));
    }
}
