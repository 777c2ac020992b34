// A plain stand-in for the Unity engine, which cannot run here: only the types and members that ValtaVio.cs
// and the other stand-ins use, as plain state, and PlayerLoop.Frame, the call that plays one frame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public record struct Vector2(float x, float y);
    public record struct Vector3(float x, float y, float z);
    public struct Quaternion { }
    public record struct Rect(float x, float y, float width, float height);

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color black => new Color(0f, 0f, 0f, 1f);
    }

    public enum KeyCode { F10 }
    public enum CursorLockMode { None, Locked }
    public enum TextAnchor { MiddleLeft, MiddleCenter }

    public class Object
    {
        bool destroyed;

        public static implicit operator bool(Object exists) => exists != null && !exists.destroyed;

        /// <summary>
        /// Only GameObjects can be copied here and the rotation is ignored, whereas Unity copies
        /// any Object and applies the rotation.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Copy((GameObject)original, position, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Copy((GameObject)original, position, parent);

        static GameObject Copy(GameObject original, Vector3 position, Transform parent)
        {
            var copy = new GameObject();
            copy.transform.position = position;
            copy.transform.parent = parent;
            foreach (var component in original.GetComponents<Component>().Where(c => c is not Transform))
                copy.Add((Component)component.MemberwiseClone());
            foreach (var child in original.transform.children.ToList())
                Copy(child.gameObject, child.position, copy.transform);
            return copy;
        }

        /// <summary>
        /// The object counts as gone at once here, while Unity destroys it only after the current
        /// frame's update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
                foreach (var component in gameObject.GetComponentsInChildren<Component>())
                    component.destroyed = component.gameObject.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = (Transform)Add(new Transform());
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only activeSelf changes here, so frames skip just this object's own behaviours and not
        /// its children's, whereas in Unity an inactive parent stops its whole hierarchy.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                PlayerLoop.behaviours.Add(behaviour);
                // Awake is sent here even on an inactive GameObject, unlike Unity, and Start is
                // never sent, though Unity sends it before the first Update.
                behaviour.Send("Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Inactive children are searched too, unlike Unity's GetComponentsInChildren, which skips
        /// them unless includeInactive is passed.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => GetComponents<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 position { get; set; }
        public bool hasChanged { get; set; }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class ParticleSystem : Component { }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                coroutines.Add(routine);
        }

        public void StopAllCoroutines() => coroutines.Clear();

        internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class WaitForSeconds
    {
        /// <summary>
        /// The seconds are ignored: a coroutine that yields this resumes at the next Frame, not
        /// after that time as in Unity.
        /// </summary>
        public WaitForSeconds(float seconds) { }
    }

    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static KeyCode[] keysDown = new KeyCode[0];
        internal static int click = -1, buttons;

        // What the windows, buttons and labels drew in the last frame.
        public static List<string> Drawn { get; } = new List<string>();

        // One frame: the messages of the live, enabled behaviours, then one step of each running coroutine.
        // keysDown are pressed in this frame, and the click-th button drawn (from 0) is clicked.
        public static void Frame(int click = -1, params KeyCode[] keysDown)
        {
            (PlayerLoop.click, PlayerLoop.keysDown, buttons) = (click, keysDown, 0);
            Drawn.Clear();
            behaviours.RemoveAll(b => !b);
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate", "OnGUI" })
                foreach (var behaviour in behaviours.Where(b => b && b.enabled && b.gameObject.activeSelf).ToList())
                    behaviour.Send(message);
            foreach (var behaviour in behaviours.Where(b => b).ToList())
                behaviour.coroutines.RemoveAll(c => !c.MoveNext());
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => PlayerLoop.keysDown.Contains(key);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            (fontSize, alignment, fixedHeight, fixedWidth) = (other.fontSize, other.alignment, other.fixedHeight, other.fixedWidth);
        }

        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public float fixedHeight { get; set; }
        public float fixedWidth { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; } = new GUISkin();
        public static Color backgroundColor { get; set; }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            PlayerLoop.Drawn.Add(text);
            func(id);
            return clientRect;
        }
    }

    public static class GUILayout
    {
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }

        public static bool Button(string text, GUIStyle style)
        {
            PlayerLoop.Drawn.Add(text);
            return PlayerLoop.buttons++ == PlayerLoop.click;
        }

        public static void Label(string text, GUIStyle style) => PlayerLoop.Drawn.Add(text);
    }
}
