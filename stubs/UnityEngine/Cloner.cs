// Stands in for the Unity engine (UnityEngine): what Object.Instantiate copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// What Unity's serializer does to scripts. A new script's serialized fields (public or [SerializeField])
    /// left null are filled as Unity fills them: "" for a string, an empty array or list, a new [Serializable]
    /// class. Clones a GameObject with its children and components as Unity does: a script's public and
    /// [SerializeField] fields are copied (an engine component's fields all), references to objects inside
    /// the cloned hierarchy point at their copies, lists, arrays and [Serializable] classes are copied deep.
    /// A listener (a call wired in the inspector) gets its target and the objects it was given remapped too.
    /// Awake and OnEnable run on the clone after everything is copied.
    /// </summary>
    internal static class Cloner
    {
        static readonly object Skip = new object();
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object asset = (Object) RuntimeHelpers.GetUninitializedObject(original.GetType());
                foreach (Type t in Chain(original.GetType(), typeof(object)))
                    foreach (FieldInfo f in t.GetFields(Fields)) f.SetValue(asset, f.GetValue(original));
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<Object, Object>();
            Engine.Defer();
            try
            {
                GameObject copy = CopyTree(source, null, map);
                copy.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component) pair.Value, map);
            }
            finally
            {
                Engine.Resume();
            }
            return map[original];
        }

        internal static void InitFields(MonoBehaviour script)
        {
            foreach (Type t in Chain(script.GetType(), typeof(MonoBehaviour)))
            {
                if (t.Assembly == typeof(Object).Assembly) continue;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!Serialized(f) || f.GetValue(script) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(script, "");
                    else if (ft.IsArray) f.SetValue(script, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) || ft.IsSerializable && !ft.IsAbstract &&
                             !typeof(Delegate).IsAssignableFrom(ft) && ft.Assembly != typeof(object).Assembly && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(script, Activator.CreateInstance(ft));
                }
            }
        }

        static bool Serialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            go.SetActive(source.activeSelf);
            Transform st = source.transform;
            if (st.GetType() != typeof(Transform)) go.Add(st.GetType());
            Transform tt = go.transform;
            tt.SetParent(parent, false);
            tt.localPosition = st.localPosition;
            tt.rotation = st.rotation;
            tt.localScale = st.localScale;
            if (st is RectTransform sr)
            {
                var tr = (RectTransform) tt;
                tr.offsetMin = sr.offsetMin;
                tr.offsetMax = sr.offsetMax;
            }
            map[source] = go;
            map[st] = tt;
            foreach (Component c in source.components)
                if (!(c is Transform) && c) map[c] = go.Add(c.GetType());
            foreach (Transform child in st.children) CopyTree(child.gameObject, tt, map);
            return go;
        }

        static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour b) ((Behaviour) target).enabled = b.enabled;
            foreach (Type t in Chain(source.GetType(), typeof(MonoBehaviour)))
            {
                if (t == typeof(Behaviour) || t == typeof(Component)) break;
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!engine && !Serialized(f)) continue;
                    object value = Copy(f.GetValue(source), map, engine);
                    if (value != Skip) f.SetValue(target, value);
                }
            }
        }

        static IEnumerable<Type> Chain(Type type, Type stop)
        {
            for (Type t = type; t != null && t != stop; t = t.BaseType) yield return t;
        }

        static object Copy(object value, Dictionary<Object, Object> map, bool engine)
        {
            // A null [Serializable] class field stays null in the clone; Unity's serializer gives
            // it a new instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            Type t = value.GetType();
            if (t.IsValueType || value is string) return value;
            if (value is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, engine), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList) Activator.CreateInstance(t);
                foreach (object item in (IList) value) n.Add(Copy(item, map, engine));
                return n;
            }
            // A cycle of [Serializable] references recurses without end here; Unity stops at a
            // depth of 10 with a warning.
            if (t.IsSerializable && !(value is Delegate) && t.Assembly != typeof(object).Assembly)
            {
                object n = RuntimeHelpers.GetUninitializedObject(t);
                foreach (Type c in Chain(t, typeof(object)))
                    foreach (FieldInfo f in c.GetFields(Fields))
                    {
                        object v = Copy(f.GetValue(value), map, engine);
                        if (v != Skip) f.SetValue(n, v);
                    }
                return n;
            }
            if (engine && value is Delegate d && d.Target != null) return Delegate.CreateDelegate(t, Target(d.Target, map), d.Method);
            return engine ? value : Skip;
        }

        /// <summary>A listener's target: an object of the hierarchy, or a lambda's captures, pointed at the copies.</summary>
        static object Target(object target, Dictionary<Object, Object> map)
        {
            if (target is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (!target.GetType().IsDefined(typeof(CompilerGeneratedAttribute))) return target;
            object n = RuntimeHelpers.GetUninitializedObject(target.GetType());
            foreach (FieldInfo f in target.GetType().GetFields(Fields))
            {
                object v = f.GetValue(target);
                f.SetValue(n, v == null ? null : Target(v, map));
            }
            return n;
        }
    }
}
