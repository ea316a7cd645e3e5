// Stand-in for Unity's UnityEngine.GameObject, Component, Behaviour and MonoBehaviour (headless; called members only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool assetFlag;
        internal bool dontDestroy;
        readonly Transform tr;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            tr = new Transform();
            Attach(tr);
            Engine.RegisterRoot(this);
        }

        internal GameObject(string name, bool asset) : this(name)
        {
            assetFlag = asset;
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfField; } }
        public bool activeInHierarchy { get { return activeSelfField && (tr.parentT == null || tr.parentT.gameObject.activeInHierarchy); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        /// <summary>
        /// Any string is accepted here, whereas Unity throws when a tag that is not defined in the
        /// tag manager is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        internal bool IsAsset { get { return tr.root.gameObject.assetFlag; } }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            // Only the first required type (m_Type0) is added in this stub; Unity also adds the
            // types in m_Type1 and m_Type2.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            Component c = AddRaw(type);
            Engine.RefreshComponent(c);
            return c;
        }

        internal Component AddRaw(Type type)
        {
            Component c = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? (Component)Activator.CreateInstance(type, true)
                : (Component)RuntimeHelpers.GetUninitializedObject(type);
            Attach(c);
            return c;
        }

        void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Engine.RegisterComponent(c);
        }

        internal Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default(T);
        }

        // Depth first, active objects only.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in tr)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = tr; t != null; t = t.parentT)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { Engine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { Engine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, SendMessageOptions options) { Engine.SendMessage(this, methodName, null, false, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.SendMessage(this, methodName, value, true, options); }

        public static GameObject Find(string name) { return Engine.Find(name); }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.transform; } }
        public override string name { get { return go?.name; } set { go.name = value; } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { go.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                Engine.RefreshComponent(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledState;

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartRoutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null, false); }

        public Coroutine StartCoroutine(string methodName, object value) { return StartCoroutine(methodName, value, true); }

        Coroutine StartCoroutine(string methodName, object value, bool hasArg)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, value, hasArg);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return Engine.StartRoutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) { Engine.StopRoutines(this, methodName, null); }

        public void StopCoroutine(IEnumerator routine) { Engine.StopRoutines(this, null, routine); }
    }
}
