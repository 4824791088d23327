// Stand-in for UnityEngine's Material and Shader: materials hold real per-name property values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine;

public sealed class Shader : Object
{
    static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
    static Shader() => EngineHost.Resetting += () => globalMaximumLOD = int.MaxValue;

    public static int globalMaximumLOD { get; set; } = int.MaxValue;
    public int maximumLOD { get; set; } = int.MaxValue;

    static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
    public static Shader Find(string name)
    {
        // An unknown name gives a new shader with that name in this stub, unlike Unity, which
        // returns null when no shader of that name is found.
        lock (found) { if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name }; return s; }
    }

    // Stable for the whole run (src keeps ids in static fields), so never cleared.
    public static int PropertyToID(string name)
    {
        lock (ids)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }
}

public class Material : Object
{
    Dictionary<int, float> floats = new Dictionary<int, float>();
    Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
    Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
    HashSet<string> keywords = new HashSet<string>();
    static readonly int ColorId = Shader.PropertyToID("_Color"), MainTexId = Shader.PropertyToID("_MainTex");

    internal object instanceOwner;
    public Shader shader { get; set; }
    public int renderQueue { get; set; } = 2000;

    public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
    public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }

    internal override Object CloneObject() => new Material(this);

    public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
    public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

    public void CopyPropertiesFromMaterial(Material mat)
    {
        shader = mat.shader;
        renderQueue = mat.renderQueue;
        floats = new Dictionary<int, float>(mat.floats);
        vectors = new Dictionary<int, Vector4>(mat.vectors);
        textures = new Dictionary<int, Texture>(mat.textures);
        keywords = new HashSet<string>(mat.keywords);
    }

    public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
    /// <summary>
    /// True only for properties set on this material in this stub; Unity answers from the
    /// properties the shader declares.
    /// </summary>
    public bool HasProperty(int id) => floats.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id);

    public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
    public void SetFloat(int id, float value) => floats[id] = value;
    public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
    /// <summary>
    /// A property that was never set gives 0 here; Unity gives the shader's default value for it.
    /// </summary>
    public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
    public void SetInt(string name, int value) => SetFloat(name, value);
    public void SetInt(int id, int value) => SetFloat(id, value);
    public int GetInt(string name) => (int)GetFloat(name);
    public int GetInt(int id) => (int)GetFloat(id);

    public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
    public void SetVector(int id, Vector4 value) => vectors[id] = value;
    public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
    public Vector4 GetVector(int id) => vectors.TryGetValue(id, out var v) ? v : default;
    public void SetColor(string name, Color value) => SetVector(name, value);
    public void SetColor(int id, Color value) => SetVector(id, value);
    public Color GetColor(string name) => GetVector(name);
    public Color GetColor(int id) => GetVector(id);

    public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
    public void SetTexture(int id, Texture value) => textures[id] = value;
    public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
    public Texture GetTexture(int id) => textures.TryGetValue(id, out var v) ? v : null;

    public void EnableKeyword(string keyword) => keywords.Add(keyword);
    public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
}
