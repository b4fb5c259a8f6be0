// Stand-in for the engine (UnityEngine), not its code: objects, components and their
// messages, written from what HomingRound calls, so the project's code runs without the engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>The live components of active objects, in the order they were added.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject gameObject in GameObject.s_all)
            {
                if (!gameObject.activeInHierarchy)
                    continue;
                foreach (Component component in gameObject.m_components)
                {
                    if (component is T match)
                        found.Add(match);
                }
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>This object first, then each parent in turn.</summary>
        public T GetComponentInParent<T>() where T : class
        {
            T[] found = GetComponentsInParent<T>(true);
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive) where T : class
        {
            List<T> found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                foreach (Component component in t.gameObject.m_components)
                {
                    if (component is T match)
                        found.Add(match);
                }
            }
            return found.ToArray();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private bool m_awake;

        /// <summary>Awake once, then OnEnable: what the engine does when a behaviour goes live.</summary>
        internal void Activate()
        {
            if (!m_awake)
            {
                m_awake = true;
                Send("Awake");
            }
            if (enabled)
                Send("OnEnable");
        }

        /// <summary>Runs the behaviour's own method of that name, private or not, if it has one.</summary>
        internal void Send(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null)
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public sealed class GameObject : Object
    {
        // The scene: every object made so far, active or not.
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;

        public string name;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            m_components.Add(transform);
            s_all.Add(this);
        }

        public Transform transform { get; }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in m_components)
            {
                if (component is T match)
                    return match;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private Component AddComponent(Type type)
        {
            // What the type requires comes first, as in the engine, so its Awake can find it.
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!m_components.Exists(require.requiredType.IsInstanceOfType))
                    AddComponent(require.requiredType);
            }
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            m_components.Add(component);
            // On an inactive object the behaviour wakes when the object is activated.
            if (component is MonoBehaviour behaviour && activeInHierarchy)
                behaviour.Activate();
            return component;
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            if (activeInHierarchy != wasActive)
                Propagate(activeInHierarchy);
        }

        // Down through the children that are themselves active, as the engine does.
        private void Propagate(bool active)
        {
            foreach (Component component in m_components.ToArray())
            {
                if (component is not MonoBehaviour behaviour)
                    continue;
                if (active)
                    behaviour.Activate();
                else if (behaviour.enabled)
                    behaviour.Send("OnDisable");
            }
            foreach (Transform child in transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                    child.gameObject.Propagate(active);
            }
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        // Relative to the parent, or to the world without one. There is no scale.
        private Vector3 m_localPosition;
        private Quaternion m_localRotation = Quaternion.identity;

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get { return parent == null ? m_localPosition : parent.position + parent.rotation * m_localPosition; }
            set { m_localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? m_localRotation : parent.rotation * m_localRotation; }
            set { m_localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0f, 0f, 1f); }
        }

        public Transform root
        {
            get { return parent == null ? this : parent.root; }
        }

        /// <summary>True for the transform itself as well, as in the engine.</summary>
        public bool IsChildOf(Transform ancestor)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == ancestor)
                    return true;
            }
            return false;
        }

        /// <summary>With worldPositionStays false, the current position and rotation become the
        /// offset from the new parent.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.m_children.Remove(this);
            parent = newParent;
            parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }
    }
}
