// Stand-in for Unity's UnityEngine.Object, Instantiate's copying and the field attributes (headless; called members only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Engine.QueueDestroy(obj, 0f); }

        public static void Destroy(Object obj, float t) { Engine.QueueDestroy(obj, t); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.dontDestroy = true;
        }

        /// <summary>
        /// A null original throws NullReferenceException here rather than Unity's
        /// ArgumentException. An object that is neither a GameObject nor a Component gets only a
        /// shallow member-wise copy, whereas Unity clones it through serialization.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return Copier.CopyTree(go, new Dictionary<Object, Object>());
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>();
                Copier.CopyTree(c.gameObject, map);
                return map[c];
            }
            var clone = (Object)original.MemberwiseClone();
            clone.name = original.name + "(Clone)";
            return clone;
        }
    }

    // Instantiate: deep copy of a GameObject hierarchy; component fields copied by reflection, references into the copy remapped.
    static class Copier
    {
        internal static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject root = CopyObject(src, null, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
            }
            Engine.Refresh(root);
            return root;
        }

        static GameObject CopyObject(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(src.name);
            copy.activeSelfField = src.activeSelf;
            copy.tag = src.tag;
            Transform st = src.transform, ct = copy.transform;
            if (parent != null) ct.SetParent(parent, false);
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            map[src] = copy;
            map[st] = ct;
            foreach (var c in src.components.ToArray())
            {
                if (c is Transform) continue;
                var cc = copy.AddRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).enabledField = b.enabledField;
                map[c] = cc;
            }
            foreach (Transform child in st) CopyObject(child.gameObject, ct, map);
            return copy;
        }

        /// <summary>
        /// This stub copies every instance field, private and non-serialized ones included, and
        /// leaves only delegate fields at their defaults; Unity copies serialized fields only.
        /// Class instances held in fields, other than Unity objects, arrays and List&lt;T&gt;, stay
        /// shared between the original and the copy, whereas Unity deep-copies serializable
        /// classes.
        /// </summary>
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) copy.Add(Remap(e, map));
                return copy;
            }
            return v;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
