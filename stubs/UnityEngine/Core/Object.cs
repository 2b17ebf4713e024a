// Stand-in for Unity's engine: Object (null rules, Instantiate, Destroy, DontDestroyOnLoad).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and is false as a
    /// bool, while the C# reference itself stays non-null ((object)x != null).
    /// </summary>
    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        internal string m_Name = "";
        internal bool m_Destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;

        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        internal static bool Alive(Object o) => (object)o != null && !o.m_Destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return !Alive(b);
            if ((object)b == null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Copy of every field with a fresh identity (used by Instantiate).</summary>
        internal Object RawCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            copy.m_Destroyed = false;
            return copy;
        }

        // ---- static API ----

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Copy(original, parent, false);

        /// <summary>Destroyed at the end of the frame in which t seconds of clock have passed.</summary>
        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);

        /// <summary>Keeps the object's root (and its whole tree) alive across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if ((object)go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---- Instantiate: deep copy of a GameObject tree ----

        static readonly HashSet<Type> engineTypes = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

        static Object Copy(Object original, Transform parent, bool worldPositionStays, bool deferLife = false)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)source == null)
            {
                Object plain = original.RawCopy();
                plain.name = original.name + "(Clone)";
                return plain;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copies = new List<GameObject>();
            GameObject root = CopyTree(source, map, copies);
            root.m_Name = source.m_Name + "(Clone)";
            foreach (GameObject go in copies)
                foreach (Component c in go.components)
                    RemapFields(c, map);
            if ((object)parent != null) root.transform.Link(parent, worldPositionStays);
            Engine.Register(copies);
            Object result = original is GameObject ? root : (Object)map[original];
            if (!deferLife) Engine.StartLife(result);
            return result;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<GameObject> copies)
        {
            var go = new GameObject(source);
            map[source] = go;
            copies.Add(go);
            foreach (Component c in source.components)
            {
                if (c.m_Destroyed) continue;
                // The copy starts with every field of the original, private and non-serialized
                // ones included, unlike Unity, whose Instantiate copies only serialized fields and
                // leaves the rest at their initial values.
                var copy = (Component)c.RawCopy();
                copy.m_GameObject = go;
                if (copy is Behaviour b) b.awakeCalled = b.enableCalled = b.startCalled = false;
                if (copy is Transform t) { t.m_Parent = null; t.children = new List<Transform>(); }
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map, copies);
                childCopy.transform.m_Parent = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        /// <summary>Re-points the copy's fields (declared below the engine's own classes) at the copied tree.</summary>
        static void RemapFields(Component c, Dictionary<object, object> map)
        {
            for (Type t = c.GetType(); t != null && !engineTypes.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    object copy = RemapValue(value, map);
                    if (!ReferenceEquals(value, copy)) f.SetValue(c, copy);
                }
        }

        static object RemapValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                // The clone keeps every listener, including those added at run time with
                // AddListener, unlike Unity, where only persistent listeners set in the Inspector
                // survive Instantiate.
                case UnityEventBase e: return e.Copy();
                case Delegate _: return null; // C# events are not serialized: the copy starts without listeners
                case Array a:
                    var arr = (Array)a.Clone();
                    if (arr.Rank == 1 && !arr.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < arr.Length; i++) arr.SetValue(RemapElement(arr.GetValue(i), map), i);
                    return arr;
            }
            Type type = value.GetType();
            // Dictionaries, hash sets and other generic collections get copies of their own here,
            // while Unity does not serialize dictionaries or sets, so a Unity clone gets them
            // fresh rather than copied.
            if (type.IsGenericType && type.Namespace == "System.Collections.Generic" && value is IEnumerable)
            {
                // List<T>, Dictionary<K,V>, HashSet<T>...: a copy of the collection of its own.
                ConstructorInfo ctor = type.GetConstructors().FirstOrDefault(k =>
                    k.GetParameters().Length == 1 && k.GetParameters()[0].ParameterType.IsAssignableFrom(type));
                if (ctor == null) return value;
                object copy = ctor.Invoke(new[] { value });
                if (copy is IList list)
                    for (int i = 0; i < list.Count; i++) list[i] = RemapElement(list[i], map);
                return copy;
            }
            return value;
        }

        static object RemapElement(object e, Dictionary<object, object> map) =>
            e is Object o && map.TryGetValue(o, out object mapped) ? mapped : e;
    }
}
