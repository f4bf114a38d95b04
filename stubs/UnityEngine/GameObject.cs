// Stand-in for the Unity engine: GameObject (components, active state, tag/layer, find, messages).
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    /// <summary>
    /// GameObject keeps its components in a list and registers itself and each attached component
    /// with Engine. Adding a component or changing the active flag calls Sync, which runs Awake
    /// once and updates enabled state down the hierarchy. Lookups skip destroyed components, and
    /// Find and tag search skip objects not active in the hierarchy.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool asset, dontDestroy;   // kept on the root: a template outside the scene / survives scene loads
        readonly Transform trans;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Transform transform { get { return trans; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = trans; t != null; t = t.parent)
                    if (!t.go.activeFlag || t.go.asset)
                        return false;
                return !destroyed;
            }
        }

        internal GameObject root { get { Transform t = trans; while (t.parent != null) t = t.parent; return t.go; } }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            trans = (Transform)Attach(new Transform());
            Engine.objects.Add(this);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Engine.comps.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            Sync();
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (c.GetType().Name == type && !c.destroyed)
                    return c;
            return null;
        }

        public Component GetComponentInChildren(Type type)
        {
            var all = new List<Component>();
            Collect(type, all, true);
            return all.Count > 0 ? all[0] : null;
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        public T[] GetComponentsInChildren<T>()
        {
            var all = new List<Component>();
            Collect(typeof(T), all, false);
            var result = new T[all.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = (T)(object)all[i];
            return result;
        }

        // Depth first, self included, skipping inactive objects (Unity's includeInactive = false).
        void Collect(Type type, List<Component> into, bool firstOnly)
        {
            if (!activeFlag || destroyed)
                return;
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    into.Add(c);
                    if (firstOnly)
                        return;
                }
            foreach (Transform child in trans.children)
            {
                child.go.Collect(type, into, firstOnly);
                if (firstOnly && into.Count > 0)
                    return;
            }
        }

        public void SetActive(bool value)
        {
            activeFlag = value;
            Sync();
        }

        // Brings Awake/OnEnable/OnDisable of this hierarchy in line with its active and enabled state.
        internal void Sync()
        {
            if (Engine.building || destroyed)
                return;
            bool active = activeInHierarchy;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    if (active && !mb.awoken)
                    {
                        mb.awoken = true;
                        Engine.Call(mb, "Awake");
                    }
                    mb.SyncEnabled(active);
                }
            foreach (Transform child in trans.children.ToArray())
                child.go.Sync();
        }

        /// <summary>
        /// Every primitive type gets a BoxCollider and a MeshRenderer and no MeshFilter here,
        /// unlike Unity, which adds a MeshFilter and a collider matching the shape, such as a
        /// SphereCollider for a sphere.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<BoxCollider>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        public static GameObject Find(string name)
        {
            bool rootOnly = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.name != parts[0] || !go.activeInHierarchy || (rootOnly && go.trans.parent != null))
                    continue;
                if (parts.Length == 1)
                    return go;
                Transform t = go.trans.FindChild(parts[1]);
                if (t != null && t.go.activeInHierarchy)
                    return t.go;
            }
            return null;
        }

        /// <summary>
        /// A tag that matches nothing gives null here, as there is no list of defined tags, unlike
        /// Unity, which throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.objects)
                if (go.tag == tag && go.activeInHierarchy)
                    return go;
            return null;
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        // Unity's default SendMessageOptions.RequireReceiver: an unanswered message is logged as an error.
        public void SendMessage(string methodName, object value)
        {
            if (activeInHierarchy && !Engine.Deliver(this, methodName, value))
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
