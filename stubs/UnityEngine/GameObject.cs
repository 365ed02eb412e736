// Stands in for the Unity engine (UnityEngine): GameObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A named, tagged object holding components; its first component is its Transform.
    /// Find and the tag lookups see active objects only.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep, asset;
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            components.Add(new Transform { gameObject = this });
            Engine.objects.Add(this);
        }

        public string tag { get; set; }
        public Transform transform { get { return (Transform) components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = transform.parent;
                return active && !destroyed && (p == null ? !asset : p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T) AddComponent(typeof(T)); }

        /// <summary>
        /// Adds a component (and the ones its RequireComponent attributes name); a Transform kind replaces the
        /// Transform. Awake and OnEnable run at once on an active object, or after a scene load or clone.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            return Add(type);
        }

        internal Component Add(Type type)
        {
            var c = (Component) Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is Transform t)
            {
                t.TakeOver(transform);
                components[0] = t;
                return t;
            }
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Cloner.InitFields(mb);
                Engine.Added(mb);
            }
            return c;
        }

        public T GetComponent<T>() { return (T) (object) GetComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && c); }

        /// <summary>The first component of the type on this object or an active child, depth first.</summary>
        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeInHierarchy) continue;
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
                return Active().Where(go => go.name == parts[0] && go.transform.parent == null)
                    .Select(go => go.transform.Find(parts[1])).FirstOrDefault(t => t && t.gameObject.activeInHierarchy)?.gameObject;
            }
            return Active().FirstOrDefault(go => go.name == name);
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return Active().FirstOrDefault(go => go.tag == tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Active().Where(go => go.tag == tag).ToArray(); }

        static IEnumerable<GameObject> Active() { return Engine.objects.ToArray().Where(go => go.activeInHierarchy); }
    }
}
