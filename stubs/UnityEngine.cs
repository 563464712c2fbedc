// Stand-in for the Unity engine's core (UnityEngine): only the members that src/, example/ and tests/
// call, run headless by the frame loop in Engine.cs. Not the engine; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Clones the whole hierarchy with its components; references inside it point at the clones.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clones = new Dictionary<object, object>();
            GameObject clone = Copy(original, clones);
            foreach (Component component in clones.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is object value && clones.TryGetValue(value, out object cloned))
                        {
                            field.SetValue(component, cloned);
                        }
                    }
                }
            }
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> clones)
        {
            var copy = new GameObject(original.name) { layer = original.layer };
            copy.SetActive(original.activeSelf);
            clones[original] = copy;
            clones[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Skip(1))
            {
                // Components are copied field by field, so a list or array held in a field is
                // shared by the original and the clone, while Unity's instantiation copies
                // serialized data.
                Component cloned = component.Clone();
                cloned.gameObject = copy;
                copy.components.Add(cloned);
                clones[component] = cloned;
            }
            foreach (Transform child in original.transform.children)
            {
                Transform cloned = Copy(child.gameObject, clones).transform;
                cloned.SetParent(copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Takes the object and its children out of the scene after t seconds, at the end of that frame.
        /// </summary>
        public static void Destroy(GameObject obj, float t = 0f)
        {
            Engine.doomed.Add((obj, Engine.now + t));
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        /// <summary>
        /// Made once a scene is loaded, it lands in that scene; before that it is an asset or prefab.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            if (Engine.loaded)
            {
                Engine.objects.Add(this);
            }
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity would also run OnEnable or OnDisable on the
            // object's scripts.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// The object's own components and those of its active children, depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            return components.OfType<T>().Concat(transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Runs the routine at once up to its first yield; the frame loop resumes it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(this, routine);
        }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Setting the parent keeps the world position and rotation, as the engine does.
        /// </summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                SetParent(value);
                position = p;
                rotation = r;
            }
        }

        internal void SetParent(Transform value)
        {
            _parent?.children.Remove(this);
            _parent = value;
            value?.children.Add(this);
        }

        public Vector3 position
        {
            // World position here adds the parent's rotated local position and ignores scale,
            // while Unity also applies the parents' scale.
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition; }
            set { localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            if (worldPosition != position)
            {
                rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    public class ScriptableObject : Object { }

    public class Sprite : Object { }

    public class Material : Object
    {
        public Color color = new Color(1f, 1f, 1f);
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class Collider : Component { }

    public class Animator : Behaviour
    {
        Dictionary<string, bool> flags = new Dictionary<string, bool>();

        /// <summary>
        /// Any name is stored and read back, unlike Unity, where only parameters defined in the
        /// Animator's controller exist and an unknown name gives a warning.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            flags[name] = value;
        }

        public bool GetBool(string name)
        {
            return flags.TryGetValue(name, out bool value) && value;
        }

        internal override Component Clone()
        {
            var clone = (Animator)base.Clone();
            clone.flags = new Dictionary<string, bool>(flags);
            return clone;
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }

    public static class Physics
    {
        /// <summary>
        /// Colliders of active scene objects on a layer of the mask whose position lies within the radius.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            // Only the object's position is tested against the radius, unlike Unity, which checks
            // whether the collider's shape touches the sphere; only the first Collider of each
            // object is returned.
            return Engine.objects.Where(o => o.activeInHierarchy && (layerMask & (1 << o.layer)) != 0 && Vector3.Distance(o.transform.position, position) <= radius)
                .Select(o => o.GetComponent<Collider>()).Where(c => c != null).ToArray();
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { Escape, R }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>
        /// Stand-in only: the host presses a key for the next frame.
        /// </summary>
        public static void Press(KeyCode key) => pressed.Add(key);

        /// <summary>
        /// Stand-in only: the host holds an axis at a value until it sets another.
        /// </summary>
        public static void Hold(string axisName, float value) => axes[axisName] = value;

        internal static void Release() => pressed.Clear();
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine("error: " + message);
    }

    /// <summary>
    /// Kept in memory for the run, not on disk.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static void SetString(string key, string value) => values[key] = value;

        public static string GetString(string key) => values.TryGetValue(key, out string value) ? value : "";
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);

        /// <summary>
        /// The upper bound is never returned here, since NextDouble stays below 1, while Unity's
        /// float Range can return the maximum.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);

        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class SpaceAttribute : Attribute { }

    public sealed class SerializeField : Attribute { }
}
