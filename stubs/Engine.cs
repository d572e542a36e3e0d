// Stands in for the Unity engine's core, which no package registry serves: objects, components,
// UI geometry, the frame loop and coroutines, with only the members the game and its start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}

public struct Color
{
    public float r, g, b, a;
}

public static class Random
{
    static readonly System.Random random = new System.Random();

    /// <summary>
    /// An opaque colour of random hue, saturation and value.
    /// </summary>
    public static Color ColorHSV()
    {
        float hue = (float)random.NextDouble() * 6f, saturation = (float)random.NextDouble(), value = (float)random.NextDouble();
        float channel(float n) => value - value * saturation * Math.Clamp(Math.Min((n + hue) % 6f, 4f - (n + hue) % 6f), 0f, 1f);
        return new Color { r = channel(5f), g = channel(3f), b = channel(1f), a = 1f };
    }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public class Object
{
    public string name;

    /// <summary>
    /// Copies the object, each component its own copy, under parent; Awake runs once it is there.
    /// </summary>
    public static GameObject Instantiate(GameObject original, RectTransform parent)
    {
        GameObject copy = new GameObject(original.name, original.components.Select(c => c.Copy()));
        copy.transform.parent = parent;
        copy.components.ForEach(PlayerLoop.Wake);
        return copy;
    }

    /// <summary>
    /// Takes the object out of the scene.
    /// </summary>
    public static void Destroy(Object obj) => ((GameObject)obj).transform.parent = null;
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();

    public bool activeSelf { get; private set; } = true;

    public RectTransform transform => GetComponent<RectTransform>();

    public GameObject(string name) : this(name, new Component[] { new RectTransform() })
    {
    }

    internal GameObject(string name, IEnumerable<Component> components)
    {
        this.name = name;
        foreach (Component component in components)
        {
            component.gameObject = this;
            this.components.Add(component);
        }
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        PlayerLoop.Wake(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public void SetActive(bool value) => activeSelf = value;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    /// <summary>
    /// The first T on this object or on the nearest of its parents that has one.
    /// </summary>
    public T GetComponentInParent<T>()
    {
        RectTransform holder = gameObject.transform;
        while (holder != null && holder.GetComponent<T>() == null)
        {
            holder = holder.parent;
        }
        return holder == null ? default : holder.GetComponent<T>();
    }

    internal virtual Component Copy() => (Component)MemberwiseClone();
}

public class MonoBehaviour : Component
{
    public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(routine);
}

public class Canvas : Component
{
    public float scaleFactor = 1f;
}

public class CanvasGroup : Component
{
}

public class RectTransform : Component
{
    public Vector2 anchoredPosition;
    public Vector2 sizeDelta;
    public List<RectTransform> children = new List<RectTransform>();
    RectTransform parentTransform;

    public RectTransform parent
    {
        get => parentTransform;
        set
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }

    Vector2 worldPosition => parent == null ? anchoredPosition : parent.worldPosition + anchoredPosition;

    /// <summary>
    /// Bottom-left, top-left, top-right and bottom-right, round a centred pivot.
    /// </summary>
    public void GetWorldCorners(Vector3[] corners)
    {
        Vector2 centre = worldPosition;
        float left = centre.x - sizeDelta.x / 2f, right = centre.x + sizeDelta.x / 2f;
        float bottom = centre.y - sizeDelta.y / 2f, top = centre.y + sizeDelta.y / 2f;
        corners[0] = new Vector3(left, bottom);
        corners[1] = new Vector3(left, top);
        corners[2] = new Vector3(right, top);
        corners[3] = new Vector3(right, bottom);
    }

    internal override Component Copy()
    {
        RectTransform copy = (RectTransform)base.Copy();
        copy.parentTransform = null;
        copy.children = new List<RectTransform>();
        return copy;
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

/// <summary>
/// A running routine: after null it waits a frame, after WaitForSeconds that much game time, after
/// a Coroutine until that one has ended.
/// </summary>
public class Coroutine
{
    readonly IEnumerator routine;
    float resumeAt;
    internal bool done;

    internal Coroutine(IEnumerator routine) => this.routine = routine;

    internal bool ready => routine.Current is Coroutine other ? other.done : PlayerLoop.time >= resumeAt;

    /// <summary>
    /// As in the engine, an exception is logged and ends this routine alone.
    /// </summary>
    internal void Resume()
    {
        try
        {
            done = !routine.MoveNext();
        }
        catch (Exception exception)
        {
            Debug.Log(exception);
            done = true;
        }
        resumeAt = PlayerLoop.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
    }
}

/// <summary>
/// The engine's frame loop. Each Step advances game time, calls Start on the behaviours added since
/// the last frame and resumes the coroutines whose wait is over.
/// </summary>
public static class PlayerLoop
{
    public static float time { get; private set; }
    static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
    static readonly List<Coroutine> running = new List<Coroutine>();

    public static void Step(float deltaTime)
    {
        Coroutine[] resuming = running.ToArray();
        MonoBehaviour[] started = starting.ToArray();
        starting.Clear();
        time += deltaTime;

        foreach (MonoBehaviour behaviour in started)
        {
            send(behaviour, "Start");
        }
        foreach (Coroutine coroutine in resuming.Where(c => c.ready))
        {
            coroutine.Resume();
        }
        running.RemoveAll(c => c.done);
    }

    internal static void Wake(Component component)
    {
        if (component is MonoBehaviour behaviour)
        {
            send(behaviour, "Awake");
            starting.Add(behaviour);
        }
    }

    /// <summary>
    /// Runs the routine to its first yield at once.
    /// </summary>
    internal static Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine coroutine = new Coroutine(routine);
        running.Add(coroutine);
        coroutine.Resume();
        return coroutine;
    }

    static void send(MonoBehaviour behaviour, string message) =>
        behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
}
