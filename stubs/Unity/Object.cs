// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour): a plain stand-in, not a rebuild. It keeps the live GameObjects of the scene, calls Awake
// on AddComponent and OnDestroy on Destroy, and makes a destroyed object compare equal to null.
using System.Reflection;

namespace UnityEngine;

public enum HideFlags
{
    None = 0,
    DontSave = 52
}

public class Object
{
    internal bool destroyed;

    public string name { get; set; } = "";

    public HideFlags hideFlags { get; set; }

    private static bool IsAlive(Object? o) => o is not null && !o.destroyed;

    public static bool operator ==(Object? a, Object? b) =>
        IsAlive(a) || IsAlive(b) ? ReferenceEquals(a, b) : true;

    public static bool operator !=(Object? a, Object? b) => !(a == b);

    public static implicit operator bool(Object? o) => IsAlive(o);

    public override bool Equals(object? other) => ReferenceEquals(this, other);

    public override int GetHashCode() => base.GetHashCode();

    /// <summary>The live components of type T in the scene.</summary>
    public static T[] FindObjectsOfType<T>() where T : Component =>
        GameObject.live.SelectMany(o => o.components.OfType<T>()).ToArray();

    /// <summary>Destroys at once (Unity waits for the frame's end): components get OnDestroy, children go too.</summary>
    public static void Destroy(Object obj)
    {
        if (!IsAlive(obj))
            return;

        if (obj is GameObject gameObject)
        {
            foreach (var component in gameObject.components.ToArray())
                Destroy(component);
            foreach (var child in gameObject.transform.children.ToArray())
                Destroy(child.gameObject);
            gameObject.transform.SetParent(null);
            gameObject.transform.destroyed = true;
            GameObject.live.Remove(gameObject);
        }
        else if (obj is Component component)
        {
            if (component is Transform)
                return;
            if (component is MonoBehaviour)
                Engine.Call(component, "OnDestroy");
            component.gameObject.components.Remove(component);
        }

        obj.destroyed = true;
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> live = [];
    internal readonly List<Component> components = [];

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        live.Add(this);
    }

    public Transform transform { get; }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, nonPublic: true)!;
        component.gameObject = this;
        components.Add(component);
        if (component is MonoBehaviour)
            Engine.Call(component, "Awake");
        return component;
    }

    public T? GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;

    public Transform transform => gameObject.transform;

    public T? GetComponent<T>() where T : class => gameObject.GetComponent<T>();

    /// <summary>Fills results with the T components of this object and all its descendants.</summary>
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
    {
        results.Clear();
        Collect(transform, results);

        static void Collect(Transform node, List<T> results)
        {
            results.AddRange(node.gameObject.components.OfType<T>());
            foreach (var child in node.children)
                Collect(child, results);
        }
    }
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour;

/// <summary>The host's side of the engine: runs frames and unloads the scene.</summary>
public static class Engine
{
    private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal static void Call(Component component, string message)
    {
        for (var type = component.GetType(); type != null; type = type.BaseType)
        {
            var method = type.GetMethod(message, AnyInstance | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (method != null)
            {
                method.Invoke(component, null);
                return;
            }
        }
    }

    /// <summary>One frame: Update then LateUpdate on every enabled MonoBehaviour, then the input frame ends.</summary>
    public static void RunFrame(float deltaTime = 1f / 60f)
    {
        Time.deltaTime = deltaTime;
        foreach (var message in new[] { "Update", "LateUpdate" })
        {
            foreach (var gameObject in GameObject.live.ToArray())
            {
                foreach (var component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour { enabled: true } && component)
                        Call(component, message);
                }
            }
        }

        InputSystem.InputSystem.EndFrame();
    }

    /// <summary>Destroys every live GameObject, as loading another scene does.</summary>
    public static void UnloadScene()
    {
        foreach (var gameObject in GameObject.live.ToArray())
            Object.Destroy(gameObject);
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
}
