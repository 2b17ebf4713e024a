// Stand-in for Unity's engine: GameObject (components, activity, Find, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool m_Active = true;
        internal bool isPrefabRoot, dontDestroyOnLoad;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        /// <summary>A new object in the live scene; listing RectTransform makes it a UI object.</summary>
        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            bool ui = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            Engine.constructing = this;
            this.components.Add(ui ? new RectTransform() : new Transform());
            Engine.constructing = null;
            Engine.Register(new List<GameObject> { this });
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        /// <summary>Bare copy of another object's own state (Instantiate adds the components).</summary>
        internal GameObject(GameObject source)
        {
            m_Name = source.m_Name; m_Active = source.m_Active; layer = source.layer; tag = source.tag;
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        public bool activeSelf => m_Active;
        public bool activeInHierarchy
        {
            get { Transform p = transform.m_Parent; return m_Active && ((object)p == null || p.gameObject.activeInHierarchy); }
        }
        /// <summary>Part of a prefab (its root was made by EngineHost.CreatePrefab): never runs, never found.</summary>
        internal bool IsPrefab => transform.root.gameObject.isPrefabRoot;
        internal bool IsLive => !m_Destroyed && !IsPrefab;
        internal bool Running => IsLive && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = Running;
            m_Active = value;
            Engine.RunningChanged(this, was);
        }

        /// <summary>
        /// Compares the strings only, so a tag that was never defined just gives false here, unlike
        /// Unity, which reports an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>Adds the component (and first any [RequireComponent] it lacks); Awake/OnEnable at once when active.</summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (typeof(RectTransform).IsAssignableFrom(type) && !(transform is RectTransform)) MakeRectTransform();
                return transform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
                    if (req != null && !req.IsAbstract && (object)GetComponent(req) == null) AddComponent(req);
            Engine.constructing = this;
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.constructing = null;
            c.m_GameObject = this;
            components.Add(c);
            Engine.Register(c);
            if (Running && c is Behaviour b) Engine.Activate(b);
            return c;
        }

        void MakeRectTransform()
        {
            Transform old = transform;
            Engine.constructing = this;
            var rt = new RectTransform
            {
                m_LocalPosition = old.m_LocalPosition, m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale,
                m_Parent = old.m_Parent, children = old.children
            };
            Engine.constructing = null;
            if ((object)old.m_Parent != null) old.m_Parent.children[old.m_Parent.children.IndexOf(old)] = rt;
            foreach (Transform child in rt.children) child.m_Parent = rt;
            components[0] = rt;
            old.m_Destroyed = true;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => GetComponent(typeof(T)) is T c ? c : default;
        public T[] GetComponents<T>() => components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();

        /// <summary>This object and its descendants in hierarchy order; inactive ones (and below) only when asked.</summary>
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject go in child.gameObject.Tree(includeInactive))
                    yield return go;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>The first active object of the live scene (DontDestroyOnLoad included) with that name.</summary>
        public static GameObject Find(string name) =>
            Engine.objects.ToArray().FirstOrDefault(go => go.name == name && go.IsLive && go.activeInHierarchy);

        // ---- messages ----

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        /// <summary>Calls the method (any access level, with or without the one argument) on every component that has it.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (!c.m_Destroyed && c is MonoBehaviour) received |= Engine.CallMessage(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
