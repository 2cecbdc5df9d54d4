// Stand-in for the Unity engine: one scene, no rendering, and only the members that the mod, the
// example and the tests call. GUI draws no pixels; each call adds a readable line to Host.Drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: the scene, the shaders it made and this frame's input and
    /// drawn GUI lines.
    /// </summary>
    public static class Host
    {
        public static readonly List<GameObject> Scene = new List<GameObject>();
        public static readonly List<Shader> Shaders = new List<Shader>();
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static readonly List<string> Drawn = new List<string>();
        public static float Scroll;
        public static bool ToggleClicked;
        public static float? SliderDraggedTo;

        public static void ClearFrame()
        {
            KeysDown.Clear();
            Drawn.Clear();
            Scroll = 0f;
            ToggleClicked = false;
            SliderDraggedTo = null;
        }

        public static void Reset()
        {
            ClearFrame();
            Scene.Clear();
            Shaders.Clear();
            GUI.color = Color.white;
        }

        internal static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
    }

    public class Object
    {
        public string name;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.Scene.Add(this);
        }

        /// <summary>
        /// Returns the first object in creation order whose name matches exactly, or null; Unity
        /// also skips inactive objects and treats a name containing '/' as a hierarchy path.
        /// </summary>
        public static GameObject Find(string name) => Host.Scene.FirstOrDefault(go => go.name == name);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>() =>
            GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// A plain field here, so moving a parent leaves its children in place, whereas Unity's
        /// Transform.position moves the whole hierarchy.
        /// </summary>
        public Vector3 position;
        public Vector3 forward = new Vector3(0f, 0f, 1f);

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

    public class Camera : Component
    {
        /// <summary>
        /// Gives the first camera in scene order, whatever its tag; Unity's Camera.main returns an
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Host.Scene.SelectMany(go => go.GetComponents<Camera>()).FirstOrDefault();

        // Only the screen centre, the one point the mod asks for, is modelled.
        public Ray ViewportPointToRay(Vector3 viewportPoint) => new Ray(transform.position, transform.forward);
    }

    public class Collider : Component
    {
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => SphereCastAll(ray, 0f, maxDistance);

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (var sphere in Host.Scene.SelectMany(go => go.GetComponents<SphereCollider>()))
            {
                // Where the ray, widened by radius, first touches the sphere.
                Vector3 toCentre = sphere.transform.position - ray.origin;
                float along = Vector3.Dot(toCentre, ray.direction);
                float reach = sphere.radius + radius;
                float offSquared = Vector3.Dot(toCentre, toCentre) - along * along;
                if (offSquared > reach * reach) continue;
                float distance = along - (float)Math.Sqrt(reach * reach - offSquared);
                // An origin already inside the widened sphere gives a negative distance and no
                // hit, while Unity's SphereCastAll reports colliders that overlap at the start
                // with distance 0. Only SphereColliders are tested here, and hits come in scene
                // order.
                if (distance >= 0f && distance <= maxDistance)
                    hits.Add(new RaycastHit { collider = sphere, distance = distance });
            }
            return hits.ToArray();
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

        public Vector3 normalized
        {
            get
            {
                float length = (float)Math.Sqrt(Dot(this, this));
                return length > 0f ? new Vector3(x / length, y / length, z / length) : this;
            }
        }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public enum KeyCode
    {
        Alpha1,
        Alpha2,
        F5
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Host.KeysDown.Contains(key);

        /// <summary>
        /// Any axis other than Mouse ScrollWheel reads 0 here; Unity throws an ArgumentException
        /// for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? Host.Scroll : 0f;
    }

    public class Shader : Object
    {
        public Shader(string name)
        {
            this.name = name;
            Host.Shaders.Add(this);
        }

        public static Shader Find(string name) => Host.Shaders.FirstOrDefault(s => s.name == name);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Shader shader;
        public int renderQueue;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>
        /// True only for colours set through SetColor on this material; Unity checks whether the
        /// shader declares the property.
        /// </summary>
        public bool HasProperty(string propertyName) => colors.ContainsKey(propertyName);
        public Color GetColor(string propertyName) => colors[propertyName];
        public void SetColor(string propertyName, Color color) => colors[propertyName] = color;
    }

    public class Renderer : Component
    {
        public Material[] materials { get; set; } = new Material[0];
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Round(float f) => MathF.Round(f, MidpointRounding.ToEven);
        public static int RoundToInt(float f) => (int)Round(f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color white => new Color(1f, 1f, 1f, 1f);

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"({Host.F(r)}, {Host.F(g)}, {Host.F(b)}, {Host.F(a)})";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public override string ToString() => $"({Host.F(x)}, {Host.F(y)}, {Host.F(width)}x{Host.F(height)})";
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920x1080; Unity reports the current screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public Font font;
        public FontStyle fontStyle;
        public int fontSize = 13;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontStyle = other.fontStyle;
            fontSize = other.fontSize;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Box(Rect position, string text) => Host.Drawn.Add($"box {position} \"{text}\"");

        public static void Label(Rect position, string text, GUIStyle style) =>
            Host.Drawn.Add($"label \"{text}\" at {position} size {style.fontSize} {style.fontStyle} colour {style.normal.textColor} tint {color}");
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) => Host.Drawn.Add($"area {screenRect}");
        public static void EndArea() { }
        public static void Label(string text) => Host.Drawn.Add($"  label \"{text}\"");
        public static void Space(float pixels) => Host.Drawn.Add($"  space {Host.F(pixels)}");

        public static bool Toggle(bool value, string text)
        {
            Host.Drawn.Add($"  toggle [{(value ? "x" : " ")}] \"{text}\"");
            return Host.ToggleClicked ? !value : value;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue)
        {
            Host.Drawn.Add($"  slider {Host.F(value)} ({Host.F(leftValue)}..{Host.F(rightValue)})");
            return Host.SliderDraggedTo.HasValue ? Math.Clamp(Host.SliderDraggedTo.Value, leftValue, rightValue) : value;
        }
    }
}
