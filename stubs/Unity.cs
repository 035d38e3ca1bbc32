// Stand-in for the Unity engine: objects, components, vectors, the frame loop the host drives, box raycasts. No rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !a && !b;
    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>
    /// Takes effect at once and calls OnDestroy now, whereas Unity waits until the end of the
    /// frame. Child objects are not destroyed with their parent here.
    /// </summary>
    public static void Destroy(Object o)
    {
        o.destroyed = true;
        if (o is GameObject go && GameObject.s_all.Remove(go))
            foreach (var component in go.m_components)
                Destroy(component);
        (o as MonoBehaviour)?.Call("OnDestroy");
    }

    // Copies the components; what they reference stays shared.
    public static GameObject Instantiate(GameObject original)
    {
        // Unlike Unity, children are not copied, the copy's transform starts at the origin instead
        // of the original's place, and no Awake runs on the cloned behaviours.
        var copy = new GameObject(original.name + "(Clone)");
        foreach (var c in original.m_components.Where(c => c is not Transform))
        {
            var clone = (Component)c.MemberwiseClone();
            clone.gameObject = copy;
            copy.m_components.Add(clone);
        }
        return copy;
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> s_all = new();
    internal readonly List<Component> m_components = new();
    public Transform transform { get; }

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = AddComponent<Transform>();
        s_all.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        m_components.Add(component);
        (component as MonoBehaviour)?.Call("Awake");
        return component;
    }

    public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>() =>
        s_all.Where(g => g.transform.IsChildOf(transform)).SelectMany(g => g.m_components.OfType<T>()).ToArray();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>()
    {
        for (var t = transform; t; t = t.parent)
            if (t.GetComponent<T>() is { } found)
                return found;
        return default;
    }
}

// Children hold their own position.
public class Transform : Component
{
    public Transform parent;
    public Vector3 position, forward = Vector3.forward;

    public bool IsChildOf(Transform other) => this == other || parent && parent.IsChildOf(other);
}

public class MonoBehaviour : Component
{
    internal void Call(string method) =>
        GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public static class Time
{
    public static float time;
    public static float deltaTime;

    // The engine's loop, driven by the host: one fixed step and one frame for every live behaviour.
    public static void Step(float dt)
    {
        time += dt;
        deltaTime = dt;
        var behaviours = GameObject.s_all.ToArray().SelectMany(g => g.m_components.OfType<MonoBehaviour>().ToArray()).ToArray();
        foreach (var method in new[] { "FixedUpdate", "Update" })
            foreach (var behaviour in behaviours.Where(b => b))
                behaviour.Call(method);
    }
}

public struct Vector2(float x, float y);

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 down => new(0, -1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public float magnitude => (float)Math.Sqrt(Dot(this, this));
    public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal) => v - normal * (Dot(v, normal) / Dot(normal, normal));
}

public struct Rect(float x, float y, float width, float height)
{
    public float width = width;
}

public struct Color(float r, float g, float b)
{
    public float r = r, g = g, b = b;
}

public class Texture2D(int width, int height) : Object
{
    public int width = width, height = height;
}

public class Sprite : Object
{
    public Texture2D texture;
    public Rect rect;

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect };
}

public class Material : Object
{
    public Color color = new(1, 1, 1);

    public Material() { }
    public Material(Material source) => (name, color) = (source.name, source.color);
}

public class Renderer : Component
{
    public Material[] sharedMaterials;
}

// An axis-aligned box around the transform's position.
public class Collider : Component
{
    public Vector3 center, size = new(1, 1, 1);
}

public struct RaycastHit
{
    public Collider collider;
    public float distance;
}

public enum QueryTriggerInteraction { Ignore }

public static class Physics
{
    /// <summary>
    /// The layer mask and trigger option are ignored, so every collider is tested, unlike Unity's
    /// filtering.
    /// </summary>
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
    {
        var hits = new List<RaycastHit>();
        var ray = direction.normalized;
        foreach (var collider in GameObject.s_all.SelectMany(g => g.m_components.OfType<Collider>()))
        {
            var from = origin - (collider.transform.position + collider.center);
            float near = 0f, far = maxDistance;
            for (var i = 0; i < 3; i++)
            {
                var half = collider.size[i] / 2f;
                float a = (-half - from[i]) / ray[i], b = (half - from[i]) / ray[i];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            // A ray that starts inside a box hits it at distance 0 here, whereas Unity reports no
            // hit for such a collider.
            if (near <= far)
                hits.Add(new RaycastHit { collider = collider, distance = near });
        }
        return hits.ToArray();
    }
}
