// A stand-in for the Unity engine, written from the mod's calls, with a frame loop of its own.
// It draws nothing and plays no sound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Object does not overload ==, so in this stub a destroyed object never compares equal to null,
/// unlike Unity, where it does.
/// </summary>
public class Object
{
    public virtual string name { get; set; }

    /// <summary>A copy with its own lists; a GameObject's children and components point at each other's copies.</summary>
    public static T Instantiate<T>(T original) where T : Object
    {
        // The copy keeps its original's name unchanged, where Unity adds "(Clone)" to it.
        var map = new Dictionary<Object, Object>();
        Gather(original, map);
        foreach (var copy in map.Values) Relink(copy, map);
        if (map[original] is GameObject root)
        {
            root.transform.parent = null;
            GameObject.live.AddRange(map.Values.OfType<GameObject>());
            foreach (var behaviour in map.Values.OfType<MonoBehaviour>().ToList()) behaviour.Call("Awake");
        }
        return (T)map[original];
    }

    private static void Gather(Object original, Dictionary<Object, Object> map)
    {
        map[original] = (Object)original.MemberwiseClone();
        if (original is not GameObject gameObject) return;
        foreach (var component in gameObject.components) map[component] = (Object)component.MemberwiseClone();
        foreach (var child in gameObject.transform.children) Gather(child.gameObject, map);
    }

    private static void Relink(Object copy, Dictionary<Object, Object> map)
    {
        for (var type = copy.GetType(); type != typeof(object); type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
                | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var value = field.GetValue(copy);
                if (value is IList list)
                {
                    var own = list is Array array ? (IList)array.Clone() : (IList)Activator.CreateInstance(list.GetType(), list);
                    for (var i = 0; i < own.Count; i++) own[i] = Swap(own[i], map);
                    field.SetValue(copy, own);
                }
                else field.SetValue(copy, Swap(value, map));
            }
    }

    private static object Swap(object value, Dictionary<Object, Object> map) =>
        value is Object original && map.TryGetValue(original, out var copy) ? copy : value;

    /// <summary>
    /// This stub destroys a GameObject at once and ignores any other target, while Unity also
    /// destroys components and waits until the end of the current frame.
    /// </summary>
    public static void Destroy(Object target)
    {
        if (target is not GameObject gameObject || !GameObject.live.Remove(gameObject)) return;
        gameObject.transform.parent = null;
        foreach (var child in gameObject.transform.children.ToList()) Destroy(child.gameObject);
        foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>()) behaviour.Call("OnDestroy");
    }

    public static void Destroy(Object target, float delay) => Frames.doomed.Add((target, Time.time + delay));

    public static T[] FindObjectsOfType<T>() => GameObject.live.SelectMany(g => g.components.OfType<T>()).ToArray();
}

public class GameObject : Object
{
    internal static readonly List<GameObject> live = new();
    internal List<Component> components = new();

    public GameObject(string name = "")
    {
        this.name = name;
        live.Add(this);
        AddComponent<Transform>();
    }

    public Transform transform => (Transform)components[0];

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        (component as MonoBehaviour)?.Call("Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>() => components.OfType<T>()
        .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    internal List<Transform> children = new();
    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;

    public Transform parent
    {
        get;
        set { field?.children.Remove(this); field = value; value?.children.Add(this); }
    }

    public Vector3 position
    {
        // Only the parents' positions add up here; Unity's world position also applies their
        // rotation and scale.
        get => (parent != null ? parent.position : Vector3.zero) + localPosition;
        set => localPosition = value - (parent != null ? parent.position : Vector3.zero);
    }
}

public class MonoBehaviour : Component
{
    internal void Call(string method) => GetType()
        .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

    public void StartCoroutine(IEnumerator routine) => Frames.Resume(this, routine);
}

public record WaitForSeconds(float seconds);

public static class Time
{
    /// <summary>
    /// deltaTime stays fixed in this stub, where Unity's is measured anew each frame.
    /// </summary>
    public static float time, deltaTime = 1f / 60f;
}

/// <summary>The stand-in's own frame loop, for the example and the tests.</summary>
public static class Frames
{
    private static readonly HashSet<MonoBehaviour> started = new();
    private static readonly List<(MonoBehaviour owner, IEnumerator routine, float due)> routines = new();
    internal static readonly List<(Object target, float due)> doomed = new();

    public static void Run(int count)
    {
        for (var frame = 0; frame < count; frame++)
        {
            Time.time += Time.deltaTime;
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                if (started.Add(behaviour)) behaviour.Call("Start");
            Call("Update");
            foreach (var due in routines.Where(r => r.due <= Time.time).ToList())
            {
                routines.Remove(due);
                if (GameObject.live.Contains(due.owner.gameObject)) Resume(due.owner, due.routine);
            }
            Call("LateUpdate");
            foreach (var due in doomed.Where(d => d.due <= Time.time).ToList())
            {
                doomed.Remove(due);
                Object.Destroy(due.target);
            }
        }
    }

    private static void Call(string method)
    {
        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>()) behaviour.Call(method);
    }

    internal static void Resume(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine.MoveNext())
            routines.Add((owner, routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
    }
}

public class Mesh : Object
{
    private List<Vector3> vertices = new();
    private List<int[]> submeshes = new();

    public int vertexCount => vertices.Count;
    public void SetVertices(List<Vector3> values) => vertices = values.ToList();

    public int subMeshCount
    {
        get => submeshes.Count;
        set => submeshes = Enumerable.Range(0, value).Select(i => i < submeshes.Count ? submeshes[i] : new int[0]).ToList();
    }

    public void SetTriangles(int[] triangles, int submesh) => submeshes[submesh] = triangles.ToArray();
    public int[] GetTriangles(int submesh) => submeshes[submesh].ToArray();

    // These only matter to a renderer, which the stand-in has not.
    public void SetNormals(List<Vector3> values) { }
    public void SetUVs(int channel, List<Vector2> values) { }
    public void SetColors(List<Color> values) { }
    public void RecalculateBounds() { }
    public void RecalculateTangents() { }
}

public class MeshFilter : Component { public Mesh sharedMesh; }
public class MeshRenderer : Component { public Material sharedMaterial; }
public class Material : Object { }
public class Collider : Component { }
public class SphereCollider : Collider { }

public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

public class ParticleSystem : Component
{
    private ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
    public MainModule main => new() { system = this };

    public struct MainModule
    {
        internal ParticleSystem system;
        public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
    }
}

public class AudioSource : Component
{
    public AudioClip clip;
    public object outputAudioMixerGroup;
    public float volume, pitch, spatialBlend, minDistance, maxDistance, dopplerLevel;
    public int rolloffMode, priority;
    public bool isPlaying { get; private set; }
    /// <summary>
    /// isPlaying stays true once set in this stub; in Unity it turns false when the clip has
    /// finished.
    /// </summary>
    public void Play() => isPlaying = true;
}

public class AudioClip : Object { public float length; }

/// <summary>
/// Equality here compares the components exactly, where Unity's == on Vector3 allows a tiny
/// tolerance.
/// </summary>
public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => new(0f, 0f, 0f);
    public static Vector3 one => new(1f, 1f, 1f);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 0f ? this * (1f / magnitude) : zero;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}

public record struct Vector2(float x, float y);
public record struct Color(float r, float g, float b, float a) { public static Color white => new(1f, 1f, 1f, 1f); }
public record struct Quaternion(float x, float y, float z, float w) { public static Quaternion identity => new(0f, 0f, 0f, 1f); }

public static class Mathf
{
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Abs(float value) => Math.Abs(value);
}

public static class Random
{
    private static readonly System.Random random = new();
    public static int Range(int min, int max) => random.Next(min, max);
    public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
}
