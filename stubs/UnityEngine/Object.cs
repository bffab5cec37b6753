// Stand-in for UnityEngine's object model: Object, GameObject, Component, MonoBehaviour and Transform.
// Instantiate, Destroy, components, coroutines and Invoke follow Unity's rules; Engine.cs drives them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only components are gathered in this stub, so asking for GameObject gives an empty array;
    /// Unity's FindObjectsOfType also returns GameObjects.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool m_destroyed;
        internal bool m_destroyPending;

        /// <summary>
        /// A destroyed object reads as false and compares equal to null, as in Unity.
        /// </summary>
        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aMissing = !a;
            bool bMissing = !b;
            if (aMissing || bMissing)
            {
                return aMissing && bMissing;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj ? this == obj : other == null && !this;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Engine.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Engine.Clone(original, position, rotation);
        }

        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj);
        }

        /// <summary>
        /// Every live component of the type on an active object.
        /// </summary>
        public static T[] FindObjectsOfType<T>()
        {
            List<T> found = new List<T>();
            foreach (GameObject gameObject in Engine.s_objects)
            {
                if (gameObject && gameObject.activeInHierarchy)
                {
                    found.AddRange(gameObject.GetComponents<T>());
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        /// <summary>
        /// Set by the modding libraries' fake prefabs: the template stays inactive, and a copy of it is live.
        /// </summary>
        internal bool m_fakePrefab;
        /// <summary>
        /// Kept when the host starts a new run.
        /// </summary>
        internal bool m_persistent;

        public GameObject(string name)
        {
            this.name = name;
            Transform transform = new Transform();
            transform.m_gameObject = this;
            transform.name = name;
            m_components.Add(transform);
            Engine.s_objects.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)m_components[0]; }
        }

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (!transform.m_parent || transform.m_parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes in this stub; Unity also calls OnEnable or OnDisable on the
        /// object's scripts when its activity changes.
        /// </summary>
        public void SetActive(bool value)
        {
            m_activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// No Awake or OnEnable runs in this stub when a component is added; Unity calls Awake at
        /// once on an active object.
        /// </summary>
        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            component.name = name;
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T found && !component.m_destroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Inactive children are searched too in this stub; Unity's GetComponentInChildren returns
        /// only components on active GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in transform.m_children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        internal List<T> GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in m_components)
            {
                if (component is T match && !component.m_destroyed)
                {
                    found.Add(match);
                }
            }
            return found;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool m_started;

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Invoke(this, methodName, time);
        }
    }

    /// <summary>
    /// World position is the parent's position plus the local one; there is no rotation or scale of children.
    /// </summary>
    public sealed class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Quaternion rotation { get; set; }

        public Vector3 position
        {
            get { return m_parent ? m_parent.position + localPosition : localPosition; }
            set { localPosition = m_parent ? value - m_parent.position : value; }
        }

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                Vector3 world = position;
                if (!ReferenceEquals(m_parent, null))
                {
                    m_parent.m_children.Remove(this);
                }
                m_parent = value;
                if (value)
                {
                    value.m_children.Add(this);
                }
                position = world;
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }
}
