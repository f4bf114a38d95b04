// Stand-in for the Unity engine: Object (identity, destroy, instantiate with reference remapping, find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal int id = Interlocked.Increment(ref lastId);
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get { return this is Component c && c.go != null ? c.go.name : objectName; }
            set { if (this is Component c && c.go != null) c.go.name = value; else objectName = value ?? ""; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // Unity's null check: a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return id;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if ((object)obj != null)
                Engine.pendingDestroys.Add((obj, Engine.time + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.go;
            if (go != null)
                go.root.dontDestroy = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        // Objects on active GameObjects of the scene; the array's runtime type is type[] as in Unity.
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            if (type.IsAssignableFrom(typeof(GameObject)))
                foreach (GameObject go in Engine.objects)
                    if (!go.destroyed && go.activeInHierarchy)
                        found.Add(go);
            foreach (Component c in Engine.comps)
                if (type.IsInstanceOfType(c) && !c.destroyed && c.go.activeInHierarchy)
                    found.Add(c);
            Array result = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
            for (int i = 0; i < found.Count; i++)
                result.SetValue(found[i], i);
            return (Object[])result;
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, null);
        }

        internal Object ShallowCopy(string newName)
        {
            var copy = (Object)MemberwiseClone();
            copy.id = Interlocked.Increment(ref lastId);
            copy.name = newName;
            return copy;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.go;
            if (source == null)
                return original.ShallowCopy(original.name + "(Clone)");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CreateClones(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                {
                    var to = (Component)pair.Value;
                    CopyFields(from, to, map, 0);
                    if (from is Behaviour fb)
                        ((Behaviour)to).enabledFlag = fb.enabledFlag;
                }
            clone.name = source.name + "(Clone)";
            Transform st = source.transform, ct = clone.transform;
            ct.position = position ?? st.position;
            ct.rotation = rotation ?? st.rotation;
            ct.localScale = st.localScale;
            clone.Sync();
            return map[original];
        }

        static GameObject CreateClones(GameObject from, Dictionary<Object, Object> map)
        {
            var to = new GameObject(from.name) { tag = from.tag, layer = from.layer, isStatic = from.isStatic };
            to.activeFlag = from.activeFlag;
            map[from] = to;
            map[from.transform] = to.transform;
            foreach (Component c in from.components)
                if (!(c is Transform) && !c.destroyed)
                    map[c] = to.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in from.transform.children)
            {
                Transform ct = CreateClones(child.go, map).transform;
                ct.Link(to.transform);
                ct.localPosition = child.localPosition;
                ct.localRotation = child.localRotation;
                ct.localScale = child.localScale;
            }
            return to;
        }

        // Unity copies serialized state: fields of the script classes (not the engine's own bookkeeping),
        // arrays/lists and [Serializable] class values copied, references into the clone remapped.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            // Every instance field of the script classes is copied, private ones and auto-property
            // backing fields too, unless it is [NonSerialized] or a delegate; Unity copies only
            // the fields it serializes, such as public and [SerializeField] ones.
            for (Type t = from.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType || depth > 10)
                return v;
            if (v is Object o)
                return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (v is Array a)
            {
                var b = (Array)a.Clone();
                if (!t.GetElementType().IsValueType)
                    for (int i = 0; i < a.Length; i++)
                        b.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return b;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                    list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !(v is Delegate))
            {
                object copy = memberwiseClone.Invoke(v, null);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            // Values of any other class, such as a Dictionary, stay shared by reference with the
            // original; Unity leaves such fields of the clone as its constructor and field
            // initializers set them.
            return v;
        }
    }
}
