// Stand-in for the Unity player loop: one step runs Start once, then FixedUpdate and Update (found by
// name, private ones too), coroutines, Invoke and the end-of-frame destruction with OnDestroy. It also
// holds Instantiate's copying rules and the list of live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly List<Routine> s_routines = new List<Routine>();
        private static readonly List<Invocation> s_invocations = new List<Invocation>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static int s_frame;

        private class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public float wait;
            public int readyFrame;
            public bool done;
        }

        private class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float remaining;
            public int readyFrame;
        }

        internal static void Step(float deltaTime)
        {
            s_frame++;
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject gameObject in s_objects.ToArray())
            {
                if (gameObject && gameObject.activeInHierarchy)
                {
                    live.AddRange(gameObject.GetComponents<MonoBehaviour>());
                }
            }
            foreach (MonoBehaviour behaviour in live)
            {
                if (!behaviour.m_started && Runs(behaviour))
                {
                    behaviour.m_started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in live)
            {
                if (behaviour.m_started && Runs(behaviour))
                {
                    // FixedUpdate runs exactly once per step whatever deltaTime is, unlike Unity,
                    // which runs it zero or more times per frame on its fixed timestep.
                    Call(behaviour, "FixedUpdate");
                }
            }
            foreach (MonoBehaviour behaviour in live)
            {
                if (behaviour.m_started && Runs(behaviour))
                {
                    Call(behaviour, "Update");
                }
            }
            foreach (Routine routine in s_routines.ToArray())
            {
                if (routine.done || routine.readyFrame > s_frame)
                {
                    continue;
                }
                // Only a destroyed owner ends a routine here, so coroutines on a deactivated
                // GameObject go on running; Unity also stops a behaviour's coroutines when its
                // GameObject is deactivated.
                if (!routine.owner)
                {
                    routine.done = true;
                    continue;
                }
                routine.wait -= deltaTime;
                if (routine.wait <= 1e-5f)
                {
                    Advance(routine);
                }
            }
            s_routines.RemoveAll(routine => routine.done);
            foreach (Invocation invocation in s_invocations.ToArray())
            {
                if (invocation.readyFrame > s_frame)
                {
                    continue;
                }
                invocation.remaining -= deltaTime;
                if (invocation.remaining <= 1e-5f)
                {
                    s_invocations.Remove(invocation);
                    if (invocation.owner)
                    {
                        Call(invocation.owner, invocation.method);
                    }
                }
            }
            FlushDestroyed();
        }

        private static bool Runs(MonoBehaviour behaviour)
        {
            return behaviour && !behaviour.m_destroyPending && !behaviour.m_gameObject.m_destroyPending && behaviour.m_gameObject.activeInHierarchy;
        }

        private static void Call(MonoBehaviour behaviour, string methodName)
        {
            Type type = behaviour.GetType();
            if (!s_methods.TryGetValue((type, methodName), out MethodInfo method))
            {
                for (Type declaring = type; declaring != null && method == null; declaring = declaring.BaseType)
                {
                    method = declaring.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_methods[(type, methodName)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                // The exception escapes Step, so the rest of the frame is skipped: later
                // behaviours, routines, invocations and destruction. Unity instead logs an
                // exception thrown from a message and carries on with the frame.
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }

        /// <summary>
        /// As in Unity, the routine runs at once up to its first yield.
        /// </summary>
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator enumerator)
        {
            // The owner's state is not checked, so a coroutine starts here even on an inactive
            // object; Unity refuses to start it there and logs an error.
            Routine routine = new Routine { owner = owner };
            routine.stack.Push(enumerator);
            s_routines.Add(routine);
            Advance(routine);
        }

        private static void Advance(Routine routine)
        {
            while (routine.stack.Count > 0)
            {
                IEnumerator top = routine.stack.Peek();
                if (!top.MoveNext())
                {
                    routine.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    routine.stack.Push(nested);
                    continue;
                }
                routine.wait = top.Current is WaitForSeconds wait ? wait.m_seconds : 0f;
                routine.readyFrame = s_frame + 1;
                return;
            }
            routine.done = true;
        }

        internal static void Invoke(MonoBehaviour owner, string methodName, float time)
        {
            s_invocations.Add(new Invocation { owner = owner, method = methodName, remaining = time, readyFrame = s_frame + 1 });
        }

        internal static void Destroy(Object obj)
        {
            // Destroying a Transform is silently ignored here; Unity also keeps the Transform but
            // logs an error.
            if (!obj || obj.m_destroyPending || obj is Transform)
            {
                return;
            }
            obj.m_destroyPending = true;
            s_pendingDestroy.Add(obj);
        }

        private static void FlushDestroyed()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object obj = s_pendingDestroy[0];
                s_pendingDestroy.RemoveAt(0);
                if (obj is GameObject gameObject)
                {
                    DestroyTree(gameObject);
                    if (gameObject.transform.m_parent)
                    {
                        gameObject.transform.m_parent.m_children.Remove(gameObject.transform);
                    }
                }
                else if (obj is Component component && component)
                {
                    DestroyComponent(component);
                    component.m_gameObject.m_components.Remove(component);
                }
                else
                {
                    obj.m_destroyed = true;
                }
            }
        }

        private static void DestroyTree(GameObject gameObject)
        {
            if (gameObject.m_destroyed)
            {
                return;
            }
            foreach (Transform child in gameObject.transform.m_children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component component in gameObject.m_components.ToArray())
            {
                DestroyComponent(component);
            }
            gameObject.m_destroyed = true;
            s_objects.Remove(gameObject);
        }

        private static void DestroyComponent(Component component)
        {
            if (component.m_destroyed)
            {
                return;
            }
            if (component is MonoBehaviour behaviour)
            {
                // Only OnDestroy is sent; Unity sends OnDisable first to an active, enabled
                // behaviour it destroys.
                Call(behaviour, "OnDestroy");
            }
            component.m_destroyed = true;
        }

        /// <summary>
        /// Copies a GameObject with its children and components; a component or other object copies the
        /// same way. References inside the copied hierarchy point at the copy.
        /// </summary>
        internal static T Clone<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.m_gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name;
                return (T)copy;
            }
            GameObject clone = CloneTree(source, map);
            foreach (KeyValuePair<object, object> pair in map.ToArray())
            {
                if (pair.Key is Component component && !(component is Transform))
                {
                    CopyFields(component, pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            clone.m_activeSelf = source.m_fakePrefab || source.m_activeSelf;
            clone.transform.localPosition = position ?? source.transform.position;
            clone.transform.rotation = rotation ?? source.transform.rotation;
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject clone = new GameObject(source.name);
            clone.layer = source.layer;
            clone.m_activeSelf = source.m_activeSelf;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.rotation = source.transform.rotation;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.m_components)
            {
                if (!(component is Transform) && !component.m_destroyed)
                {
                    map[component] = clone.AddComponent(component.GetType());
                }
            }
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.m_parent = clone.transform;
                clone.transform.m_children.Add(childClone.transform);
            }
            return clone;
        }

        /// <summary>
        /// Copies every field below the engine's own base classes. Events are not copied.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); type != typeof(object) && type != typeof(Object) && type != typeof(Component) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                // Every instance field is copied, including private and [NonSerialized] ones and
                // property backing fields. Unity's Instantiate copies only serialized fields and
                // leaves the rest at their initial values.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(target, CopyValue(field.GetValue(source), map));
                    }
                }
            }
        }

        /// <summary>
        /// Objects inside the copy are remapped, lists and arrays are rebuilt, and [Serializable] plain
        /// classes are copied deep so that a copy's data is its own; anything else is shared.
        /// </summary>
        internal static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is Delegate)
            {
                return null;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            // Dictionaries are copied entry by entry here; Unity does not serialize dictionaries,
            // so an instantiated copy keeps the field's initial value instead.
            if (value is IDictionary dictionary)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[CopyValue(entry.Key, map)] = CopyValue(entry.Value, map);
                }
                return copy;
            }
            if (!IsSerializable(type))
            {
                // A plain class without [Serializable] is shared between original and copy here;
                // Unity does not serialize such a field, so the copy keeps the field's initial
                // value.
                return value;
            }
            // The map keeps one copy per original instance, so two fields sharing an object still
            // share its copy. Unity's serializer copies each such reference separately unless it
            // is marked [SerializeReference].
            if (!map.TryGetValue(value, out object deep))
            {
                deep = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = deep;
                CopyFields(value, deep, map);
            }
            return deep;
        }

        private static bool IsSerializable(Type type)
        {
            for (; type != null && type.Assembly != typeof(object).Assembly; type = type.BaseType)
            {
                if (type.IsDefined(typeof(SerializableAttribute), false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A fake prefab stays inactive as a template; Instantiate makes live copies of it.
        /// </summary>
        internal static void MarkAsFakePrefab(GameObject gameObject)
        {
            gameObject.m_fakePrefab = true;
            gameObject.m_activeSelf = false;
        }

        /// <summary>
        /// The deep copy Instantiate makes of a [Serializable] plain class, for the libraries that clone
        /// game data.
        /// </summary>
        internal static T DeepCopy<T>(T value)
        {
            return (T)CopyValue(value, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }
    }
}
