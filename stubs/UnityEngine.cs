// Stand-in for the Unity engine (UnityEngine, .UI, .Events, .AddressableAssets): not the engine, only
// the members that the mod calls, plus what the host needs to play the engine's part (Engine.RunFrame,
// Input.held, Application.isFocused, the children of a Transform). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public class Object
    {
        // The live objects, in creation order: Resources.FindObjectsOfTypeAll and the frames read it.
        internal static readonly List<Object> live = new List<Object>();
        bool destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public Object() { live.Add(this); }

        /// <summary>
        /// Destruction here is immediate, unlike Unity, which defers Destroy until the end of the
        /// frame, so the object is gone as soon as this returns.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            obj.destroyed = true;
            live.Remove(obj);
            obj.OnDestroyed();
        }

        // Scenes are never unloaded here, so every object already outlives them.
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void OnDestroyed() { }

        public static implicit operator bool(Object exists) => (object)exists != null && !exists.destroyed;
        public static bool operator ==(Object x, Object y) => (bool)x || (bool)y ? ReferenceEquals(x, y) : true;
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Only Awake is sent. Unlike Unity, OnEnable and Start never run, and Update runs without
        /// Start first.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component component = Attach(type);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal override void OnDestroyed()
        {
            foreach (Transform child in transform.children.ToArray())
                Destroy(child.gameObject);
            foreach (Component component in components.ToArray())
                Destroy(component);
            transform.SetParent(null, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // Calls a message such as Awake, Update or OnDestroy by name, private or not, as the engine
        // does; an exception is logged and does not stop the frame.
        internal void Send(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { method?.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Exception] " + e.InnerException); }
        }

        internal override void OnDestroyed() => Send("OnDestroy");
    }

    /// <summary>Host: the engine's main loop.</summary>
    public static class Engine
    {
        /// <summary>Runs one frame: Update on every live, enabled MonoBehaviour.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in Object.live.OfType<MonoBehaviour>().ToArray())
            {
                if (behaviour && behaviour.enabled)
                    behaviour.Send("Update");
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parent;

        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// worldPositionStays is ignored. Unity adjusts the local position and scale when it is
        /// true; here only the parent changes.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        /// <summary>
        /// The format and mipChain are ignored, and the texture holds no pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Takes the size from the PNG's IHDR chunk; false for bytes that are no PNG.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only a PNG's size is read. Unity also decodes the pixels and accepts JPG data.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature)
                || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
                return false;
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot and pixelsPerUnit are ignored; only the texture and rect are kept.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect };
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", x + 0f, y + 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x + 0f, y + 0f, z + 0f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
            => Byte(color.r) + Byte(color.g) + Byte(color.b);

        static string Byte(float channel) => ((int)Math.Round(Mathf.Clamp01(channel) * 255f)).ToString("X2");
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp01(float value) => Math.Max(0f, Math.Min(1f, value));
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Exp(float power) => (float)Math.Exp(power);
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Input
    {
        /// <summary>Host: the keys held down.</summary>
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
    }

    public static class Application
    {
        /// <summary>Host: whether the game window has the focus.</summary>
        public static bool isFocused { get; set; } = true;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool preserveAspect { get; set; }
        public bool raycastTarget { get; set; } = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReferenceT<TObject> where TObject : Object
    {
        readonly string key;
        internal readonly TObject asset;

        /// <summary>Host: the addressable key and the asset that it stands for.</summary>
        public AssetReferenceT(string key, TObject asset)
        {
            this.key = key;
            this.asset = asset;
        }

        public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(key);
    }
}
