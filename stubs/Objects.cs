// Stand-in for Unity's engine (not Unity's code): objects, components and the transform hierarchy,
// with only the members that the game's code, its example and its tests call. The host side calls
// Awake, Start, Update and LateUpdate through SendMessage and sets Time, as Unity's player loop would.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        float destroyTime = float.PositiveInfinity;

        internal virtual bool alive => Time.time < destroyTime;

        public static implicit operator bool(Object o) => o != null && o.alive;

        public static void Destroy(Object obj, float t = 0)
        {
            // With t 0 the object counts as gone at once here, where Unity destroys it only after
            // the current Update loop. Its children are not destroyed with it here, unlike in
            // Unity.
            obj.destroyTime = t > 0 ? Time.time + t : float.NegativeInfinity;
        }

        // Copies a prefab object with its components.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // Only the prefab's own components are copied, shallowly and without calling Awake,
            // where Unity copies the whole hierarchy and runs Awake on the copy's scripts.
            GameObject prefab = (GameObject)original;
            GameObject copy = new GameObject(prefab.name + "(Clone)") { tag = prefab.tag, layer = prefab.layer };
            foreach (Component component in prefab.components)
            {
                if (component is Transform || !component) continue;
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        public GameObject gameObject => this;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)components.Find(c => c is T && c);
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform)
            {
                if (found) break;
                found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return all.Find(g => g.tag == tag && g);
        }

        // Calls the named method on each of the object's MonoBehaviours, private ones too.
        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // An object with no such method is skipped silently here, where Unity's
                // SendMessage by default logs an error when nothing receives the message.
                if (component is MonoBehaviour && component && method != null) method.Invoke(component, null);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public Rigidbody rigidbody => GetComponent<Rigidbody>();

        internal override bool alive => base.alive && gameObject.alive;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get { return parent != null ? parent.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parent != null ? parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parent != null ? parent.rotation * localRotation : localRotation; }
            set { localRotation = parent != null ? Quaternion.Inverse(parent.rotation) * value : value; }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion turn = Quaternion.AngleAxis(eulers.y, Vector3.up) * Quaternion.AngleAxis(eulers.x, Vector3.right) * Quaternion.AngleAxis(eulers.z, Vector3.forward);
            if (relativeTo == Space.Self) localRotation = localRotation * turn;
            else rotation = turn * rotation;
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color magenta => new Color { r = 1, b = 1, a = 1 };
    }

    public static class Debug
    {
        // There is no renderer: nothing is drawn.
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public class Camera : Component
    {
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
        public static Camera mainCamera => main;
    }
}
