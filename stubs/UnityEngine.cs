// Stand-in for Unity's engine (UnityEngine): only what the plug-in and the start use, in plain C#.
// Nothing is rendered; objects, components and the transform hierarchy are plain objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum HideFlags { None = 0, HideAndDontSave = 61 }

public class Object
{
    public string name = "";
    public HideFlags hideFlags;

    /// <summary>
    /// A copy; a GameObject's copy holds copies of its components and children.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent = null) where T : Object
    {
        // Unlike Unity, the copy keeps the original's name with no "(Clone)" added. Copying a
        // component clones only that component, not its GameObject, and the clone still points at
        // the original GameObject.
        T copy = (T)original.Copy();
        if (copy is GameObject gameObject && parent != null) {
            gameObject.transform.SetParent(parent, false);
        }
        return copy;
    }

    internal virtual Object Copy() => (Object)MemberwiseClone();

    public static void DestroyImmediate(Object obj)
    {
        // Only a component is removed here. A GameObject passed in stays parented and usable, and
        // a destroyed object never compares equal to null, unlike Unity.
        if (obj is Component component) {
            component.gameObject.components.Remove(component);
        }
    }

    public static void DontDestroyOnLoad(Object target) { }
}

public class GameObject : Object
{
    internal List<Component> components = new();
    public int layer;
    public Transform transform;
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name = "")
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public void SetActive(bool value) => activeSelf = value;

    /// <summary>
    /// Runs the new component's Awake, as Unity does.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        // Unlike Unity, Awake runs even on an inactive GameObject, and no OnEnable or Start
        // follows. A private Awake declared on a base class is not found by this lookup either.
        typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(component, null);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>(bool includeInactive = false) =>
        GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    private bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);

    /// <summary>
    /// Without includeInactive, skips objects that are not active in the hierarchy, as Unity does.
    /// </summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
        (includeInactive || activeInHierarchy ? components.OfType<T>() : Enumerable.Empty<T>())
            .Concat(transform.children.SelectMany(
                c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
            .ToArray();

    internal override Object Copy()
    {
        GameObject copy = (GameObject)base.Copy();
        copy.components = new List<Component>();
        foreach (Component component in components) {
            Component c = (Component)component.Copy();
            c.gameObject = copy;
            copy.components.Add(c);
        }
        copy.transform = copy.GetComponent<Transform>();
        copy.transform.parent = null;
        copy.transform.children = new List<Transform>();
        foreach (Transform child in transform.children) {
            Instantiate(child.gameObject, copy.transform);
        }
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component { }

public class ScriptableObject : Object { }

public class Transform : Component
{
    internal List<Transform> children = new();
    public Transform parent { get; internal set; }
    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;
    /// <summary>
    /// A plain field, unlike Unity's world rotation, which follows the parent's. Turning a parent
    /// here does not turn its children.
    /// </summary>
    public Quaternion rotation = Quaternion.identity;

    /// <summary>
    /// Keeps the local position, scale and rotation.
    /// </summary>
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        // worldPositionStays is ignored, whereas Unity with true would change the local values to
        // keep the world pose.
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero => new(0f, 0f, 0f);
    public static Vector3 one => new(1f, 1f, 1f);

    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);

    public static Vector3 Max(Vector3 a, Vector3 b) =>
        new(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Quaternion identity => new(0f, 0f, 0f, 1f);

    /// <summary>
    /// Degrees; turns about z, then x, then y, as Unity does.
    /// </summary>
    public static Quaternion Euler(float x, float y, float z) =>
        Turn(0f, 1f, 0f, y) * Turn(1f, 0f, 0f, x) * Turn(0f, 0f, 1f, z);

    private static Quaternion Turn(float ax, float ay, float az, float degrees)
    {
        float half = degrees * MathF.PI / 360f;
        float s = MathF.Sin(half);
        return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(half));
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public override string ToString() => $"({x:0.000}, {y:0.000}, {z:0.000}, {w:0.000})";
}

public struct Bounds
{
    public Vector3 center;
    public Vector3 size;

    public Bounds(Vector3 center, Vector3 size)
    {
        this.center = center;
        this.size = size;
    }
}

public struct Color
{
    public float r, g, b, a;

    public static Color white => new() { r = 1f, g = 1f, b = 1f, a = 1f };
}

public static class Mathf
{
    public static float Max(params float[] values) => values.Max();
    public static int Max(int a, int b) => Math.Max(a, b);
    public static int RoundToInt(float f) => (int)MathF.Round(f);
    public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
    public static int FloorToInt(float f) => (int)MathF.Floor(f);
}

public class Mesh : Object
{
    public Bounds bounds;
}

public class MeshFilter : Component
{
    public Mesh sharedMesh;
}

public class MeshRenderer : Component
{
    public Material sharedMaterial;
}

/// <summary>
/// Keeps its name and main texture; the shader's other properties are not kept.
/// </summary>
public class Material : Object
{
    public Texture mainTexture;

    public Material() { }

    public Material(Material source)
    {
        name = source.name;
        mainTexture = source.mainTexture;
    }

    /// <summary>
    /// These store nothing. SetTexture on the main texture property does not change mainTexture
    /// here, as it would in Unity.
    /// </summary>
    public void SetColor(string name, Color value) { }
    public void SetTexture(string name, Texture value) { }
    public void SetFloat(string name, float value) { }
    public void DisableKeyword(string keyword) { }
}

public class Texture : Object { }

public class Texture2D : Texture { }

public class AudioClip : Object { }

public class LODGroup : Component { }

public class BoxCollider : Component
{
    public Vector3 center;
    public Vector3 size = Vector3.one;
}

public class Camera : Component { }

/// <summary>
/// Reads the placeholder bundle: one asset a line, "type name", and on a GameObject line its
/// mesh bounds' centre and size.
/// </summary>
public class AssetBundle : Object
{
    private readonly List<Object> assets = new();

    public static AssetBundle LoadFromFile(string path)
    {
        if (!File.Exists(path)) {
            return null;
        }
        AssetBundle bundle = new AssetBundle();
        foreach (string line in File.ReadAllLines(path)) {
            string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 2) {
                continue;
            }
            Object asset = fields[0] switch {
                "GameObject" => Model(fields.Skip(2)
                    .Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray()),
                "Texture2D" => new Texture2D(),
                "AudioClip" => new AudioClip(),
                _ => throw new InvalidDataException($"unknown asset type '{fields[0]}' in {path}"),
            };
            asset.name = fields[1];
            bundle.assets.Add(asset);
        }
        return bundle;
    }

    private static GameObject Model(float[] bounds)
    {
        GameObject model = new GameObject();
        model.AddComponent<MeshFilter>().sharedMesh = new Mesh {
            bounds = new Bounds(new Vector3(bounds[0], bounds[1], bounds[2]),
                new Vector3(bounds[3], bounds[4], bounds[5])),
        };
        return model;
    }

    public T LoadAsset<T>(string name) where T : Object =>
        assets.OfType<T>().FirstOrDefault(a => a.name == name);
}
