// Stand-in for the Unity engine: Shader, Material, MaterialPropertyBlock. Property values are kept by
// Shader.PropertyToID id (names map to ids) and read back; nothing is compiled or drawn. Headless; no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Property values by id: floats, colours, vectors, textures and float arrays.</summary>
    internal sealed class PropertyValues
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        internal PropertyValues Copy()
        {
            var c = new PropertyValues();
            foreach (var kv in Values) c.Values[kv.Key] = kv.Value is Vector4[] a ? (Vector4[])a.Clone() : kv.Value;
            return c;
        }

        internal void Set(int id, object value) => Values[id] = value;
        internal bool Has(int id) => Values.ContainsKey(id);

        internal float GetFloat(int id) => Values.TryGetValue(id, out var v) && v is float f ? f : 0f;
        internal Color GetColor(int id, Color fallback) =>
            Values.TryGetValue(id, out var v) ? v is Color c ? c : v is Vector4 q ? new Color(q.x, q.y, q.z, q.w) : fallback : fallback;
        internal Vector4 GetVector(int id) =>
            Values.TryGetValue(id, out var v) ? v is Vector4 q ? q : v is Color c ? new Vector4(c.r, c.g, c.b, c.a) : default : default;
        internal Texture GetTexture(int id) => Values.TryGetValue(id, out var v) ? v as Texture : null;
    }

    public class Shader : Object
    {
        // The custom "Platformer/*" shaders are not in this build; they answer HasProperty for every
        // property name the game uses with any material.
        static readonly string[] GameProperties =
        {
            "_Aspect", "_BaseColor", "_BaseMap", "_BaseMap_ST", "_Body", "_BumpMap_ST", "_Centre", "_Charge", "_Color",
            "_CoreColor", "_Damage", "_DeepColor", "_Drape", "_Duration", "_EdgeColor", "_Emission", "_EmissionColor",
            "_EndScale", "_FillBottom", "_FillTop", "_GlowColor", "_Growth", "_Heat", "_Hit", "_Icon", "_IconColor",
            "_IconWeight", "_InstSeed", "_Intensity", "_Life", "_MainTex", "_MainTex_ST", "_Metallic", "_Open", "_Press",
            "_Progress", "_RefractionOn", "_RimColor", "_RingWidth", "_Rise", "_Roll", "_ScaleEase", "_Seed", "_Size",
            "_Smoothness", "_SparkleStrength", "_SpawnTime", "_Speed", "_StartScale", "_Swing", "_Unfurl", "_UseClock", "_Width",
        };

        /// <summary>
        /// Each shader here declares only the names listed, so HasProperty answers false for
        /// properties the real shaders also have, such as _OcclusionMap on Universal Render
        /// Pipeline/Lit.
        /// </summary>
        static readonly Dictionary<string, string[]> Known = new Dictionary<string, string[]>
        {
            ["Universal Render Pipeline/Lit"] = new[] { "_BaseColor", "_BaseMap", "_BaseMap_ST", "_Color", "_MainTex", "_MainTex_ST",
                "_Smoothness", "_Metallic", "_EmissionColor", "_EmissionMap", "_BumpMap", "_BumpMap_ST", "_Cutoff", "_Surface" },
            ["Universal Render Pipeline/Unlit"] = new[] { "_BaseColor", "_BaseMap", "_BaseMap_ST", "_Color", "_MainTex", "_MainTex_ST",
                "_Cutoff", "_Surface" },
            ["Universal Render Pipeline/Particles/Unlit"] = new[] { "_BaseColor", "_BaseMap", "_BaseMap_ST", "_EmissionColor", "_Surface" },
            ["Sprites/Default"] = new[] { "_MainTex", "_Color" },
            ["UI/Default"] = new[] { "_MainTex", "_Color" },
            ["Unlit/Color"] = new[] { "_Color" },
            ["Standard"] = new[] { "_Color", "_MainTex", "_MainTex_ST", "_Glossiness", "_Metallic", "_EmissionColor", "_BumpMap" },
            ["Platformer/DashGhost"] = GameProperties,
            ["Platformer/ElectricAura"] = GameProperties,
            ["Platformer/Fire"] = GameProperties,
            ["Platformer/GoldCoin"] = GameProperties,
            ["Platformer/Soul"] = GameProperties,
            ["Platformer/SparkBillboard"] = GameProperties,
            ["Platformer/SpellScreen"] = GameProperties,
            ["Platformer/TouchButtonUI"] = GameProperties,
        };

        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly PropertyValues globals = new PropertyValues();

        readonly HashSet<int> properties = new HashSet<int>();

        Shader(string name, string[] props)
        {
            this.name = name;
            foreach (var p in props) properties.Add(PropertyToID(p));
        }

        /// <summary>
        /// Every found shader reports supported and a render queue of 2000, whereas in Unity
        /// renderQueue comes from the shader's Queue tag, for example 3000 for a transparent
        /// shader.
        /// </summary>
        public bool isSupported => true;
        public int renderQueue => 2000;

        internal bool Declares(int id) => properties.Contains(id);

        /// <summary>The shader of that name, or a real null when this build has none by that name.</summary>
        public static Shader Find(string name)
        {
            if (name == null || !Known.TryGetValue(name, out var props)) return null;
            if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader(name, props);
            return s;
        }

        /// <summary>A stable id per property name (the same name always gives the same id).</summary>
        public static int PropertyToID(string name)
        {
            if (name == null) name = "";
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static void SetGlobalFloat(int nameID, float value) => globals.Set(nameID, value);
        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static float GetGlobalFloat(int nameID) => globals.GetFloat(nameID);
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) => globals.Set(nameID, values == null ? null : (Vector4[])values.Clone());
        public static void SetGlobalVectorArray(string name, Vector4[] values) => SetGlobalVectorArray(PropertyToID(name), values);
        public static Vector4[] GetGlobalVectorArray(int nameID) =>
            globals.Values.TryGetValue(nameID, out var v) && v is Vector4[] a ? (Vector4[])a.Clone() : null;
        public static Vector4[] GetGlobalVectorArray(string name) => GetGlobalVectorArray(PropertyToID(name));

        internal static void ResetStatics()
        {
            found.Clear();
            globals.Values.Clear();
        }
    }

    public class Material : Object
    {
        PropertyValues values = new PropertyValues();
        readonly HashSet<string> keywords = new HashSet<string>();
        int? queue;

        internal Renderer instanceOwner; // set when a Renderer made this copy through .material

        public Material(Shader shader) { this.shader = shader; name = ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = source.values.Copy();
            keywords.UnionWith(source.keywords);
            queue = source.queue;
            enableInstancing = source.enableInstancing;
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }

        public int renderQueue
        {
            get => queue ?? (shader != null ? shader.renderQueue : 2000);
            set => queue = value < 0 ? (int?)null : value;
        }

        string MainColorName => shader != null && shader.Declares(Shader.PropertyToID("_BaseColor")) ? "_BaseColor" : "_Color";
        string MainTexName => shader != null && shader.Declares(Shader.PropertyToID("_BaseMap")) ? "_BaseMap" : "_MainTex";

        /// <summary>The main colour (_BaseColor on URP shaders, else _Color).</summary>
        public Color color { get => GetColor(MainColorName); set => SetColor(MainColorName, value); }
        public Texture mainTexture { get => GetTexture(MainTexName); set => SetTexture(MainTexName, value); }

        /// <summary>
        /// Also true for any id already set on this material, even one the shader does not declare;
        /// Unity's HasProperty checks only the shader's properties.
        /// </summary>
        public bool HasProperty(int nameID) => (shader != null && shader.Declares(nameID)) || values.Has(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetColor(int nameID, Color value) => values.Set(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        /// <summary>Unset colours read back white for the main colour properties, else clear.</summary>
        public Color GetColor(int nameID) => values.GetColor(nameID,
            nameID == Shader.PropertyToID("_Color") || nameID == Shader.PropertyToID("_BaseColor") ? Color.white : new Color(0f, 0f, 0f, 0f));
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => values.Set(nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        /// <summary>
        /// An unset float reads 0 here, while Unity returns the default value the shader declares
        /// for it.
        /// </summary>
        public float GetFloat(int nameID) => values.GetFloat(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public int GetInt(string name) => (int)GetFloat(name);

        public void SetVector(int nameID, Vector4 value) => values.Set(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int nameID) => values.GetVector(nameID);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetTexture(int nameID, Texture value) => values.Set(nameID, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => values.GetTexture(nameID);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public string[] shaderKeywords
        {
            get { var a = new string[keywords.Count]; keywords.CopyTo(a); return a; }
            set { keywords.Clear(); if (value != null) keywords.UnionWith(value); }
        }

        public void CopyPropertiesFromMaterial(Material mat) { values = mat.values.Copy(); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal PropertyValues values = new PropertyValues();

        public bool isEmpty => values.Values.Count == 0;
        public void Clear() => values.Values.Clear();

        public void SetColor(int nameID, Color value) => values.Set(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => values.GetColor(nameID, new Color(0f, 0f, 0f, 0f));
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => values.Set(nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => values.GetFloat(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetVector(int nameID, Vector4 value) => values.Set(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int nameID) => values.GetVector(nameID);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetTexture(int nameID, Texture value) => values.Set(nameID, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => values.GetTexture(nameID);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public bool HasProperty(int nameID) => values.Has(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
    }
}
