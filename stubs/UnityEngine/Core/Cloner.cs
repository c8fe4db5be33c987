// Stand-in for Unity's Instantiate copying (Unity engine, absent here): deep copy of a hierarchy with references remapped to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 7;
        private static readonly Assembly stubAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<(Type, Type), FieldInfo[]> fieldCache = new Dictionary<(Type, Type), FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject;
            if ((object)src == null && original is Component) src = ((Component)original).gameObject;
            if ((object)src == null) return CloneObject(original);

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(src, map, pairs);
            foreach (var p in pairs) CopyComponent(p.Key, p.Value, map);
            clone.name = src.name + "(Clone)";

            Transform ct = clone.transform, st = src.transform;
            if (position.HasValue)
            {
                if ((object)parent != null) ct.SetParent(parent, false);
                ct.position = position.Value;
                ct.rotation = rotation.Value;
            }
            else if ((object)parent != null)
            {
                if (worldStays)
                {
                    ct.m_LocalPosition = st.position;
                    ct.m_LocalRotation = st.rotation;
                    ct.m_LocalScale = st.lossyScale;
                }
                ct.SetParent(parent, worldStays);
            }
            else
            {
                ct.m_LocalPosition = st.position;
                ct.m_LocalRotation = st.rotation;
            }
            Engine.Instantiated(clone);
            return map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            Transform st = src.transform;
            var go = new GameObject(src.name, st.GetType());
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelfFlag = src.activeSelfFlag;
            Transform t = go.transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            map[src] = go;
            map[st] = t;
            if (st.GetType() != typeof(Transform)) pairs.Add(new KeyValuePair<Component, Component>(st, t));
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component nc = go.AddComponentInternal(c.GetType());
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cg = CloneTree(child.gameObject, map, pairs);
                cg.transform.m_Parent = t;
                t.m_Children.Add(cg.transform);
            }
            return go;
        }

        private static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour) ((Behaviour)dst).enabledFlag = ((Behaviour)src).enabledFlag;
            Type stop = src is MonoBehaviour ? typeof(MonoBehaviour) : src is Behaviour ? typeof(Behaviour) : src is Transform ? typeof(Transform) : typeof(Component);
            CopyFields(src, dst, src.GetType(), stop, map, 0);
        }

        private static Object CloneObject(Object original)
        {
            var none = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Type type = original.GetType();
            if (original is ScriptableObject)
            {
                var so = (ScriptableObject)NewInstance(type);
                CopyFields(original, so, type, typeof(ScriptableObject), none, 0);
                so.name = original.name + "(Clone)";
                Engine.ScriptableObjectCreated(so);
                return so;
            }
            Object clone = original.ShallowCopy();
            CopyFields(original, clone, type, typeof(Object), none, 0);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        // Fields declared in the stand-in's own types are engine state: all copied. The app's fields: only those Unity serializes.
        private static void CopyFields(object src, object dst, Type type, Type stop, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(type, stop))
            {
                bool stub = f.DeclaringType.Assembly == stubAssembly;
                if (!stub && !IsSerialized(f)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, stub, map, depth));
            }
        }

        private static FieldInfo[] Fields(Type type, Type stop)
        {
            lock (fieldCache)
            {
                FieldInfo[] result;
                if (fieldCache.TryGetValue((type, stop), out result)) return result;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                result = list.ToArray();
                fieldCache[(type, stop)] = result;
                return result;
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            Type e = ElementType(t);
            if (e != null) return ElementType(e) == null && IsSerializableType(e);
            if (t.Assembly == stubAssembly) return true;
            if (t.IsInterface || t.IsAbstract || t.Assembly == typeof(object).Assembly) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : typeof(void);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        private static object CopyValue(object v, Type declared, bool stub, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return stub ? null : SerializedDefault(declared, depth);
            Object o = v as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            Delegate d = v as Delegate;
            if (d != null) return stub ? RemapDelegate(d, map) : d;
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var a = (Array)v;
                Type e = t.GetElementType();
                if (e.IsPrimitive || e.IsEnum || (e.IsValueType && e.Assembly == stubAssembly)) return a.Clone();
                Array n = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), e, stub, map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type e = t.GetGenericArguments()[0];
                var n = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) n.Add(CopyValue(item, e, stub, map, depth + 1));
                return n;
            }
            // A struct, including an app's [Serializable] one, comes back as the same boxed value,
            // so any list, array or class object inside it stays shared between the original and
            // the clone. Unity's Instantiate gives the clone its own copies of a struct's
            // serialized parts.
            if (t.IsValueType) return v;
            if (depth >= MaxDepth) return stub ? v : null;
            if (stub)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                    return Activator.CreateInstance(t, v, t.GetProperty("Comparer").GetValue(v));
                if (t.Assembly != stubAssembly && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
                if (t.Assembly == typeof(object).Assembly) return v;
                return CopyObject(v, t, map, depth);
            }
            // Unity serializes by the declared type (no polymorphism).
            Type ct = declared != null && declared != typeof(object) && !declared.IsAbstract && !declared.IsInterface && declared.IsAssignableFrom(t) ? declared : t;
            return CopyObject(v, ct, map, depth);
        }

        private static object CopyObject(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            object n = NewInstance(type);
            CopyFields(v, n, type, typeof(object), map, depth + 1);
            return n;
        }

        private static object SerializedDefault(Type declared, int depth)
        {
            if (declared == typeof(string)) return "";
            if (declared.IsArray) return Array.CreateInstance(declared.GetElementType(), 0);
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(declared);
            if (typeof(Object).IsAssignableFrom(declared) || !declared.IsClass || declared.IsAbstract || depth >= MaxDepth) return null;
            return NewInstance(declared);
        }

        private static object NewInstance(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        // Listeners wired on the original (Unity's persistent calls) follow to the clone: targets inside the copied hierarchy are remapped.
        private static Delegate RemapDelegate(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate np = part;
                Object target = part.Target as Object;
                Object mapped;
                if ((object)target != null && map.TryGetValue(target, out mapped)) np = Delegate.CreateDelegate(part.GetType(), mapped, part.Method);
                result = Delegate.Combine(result, np);
            }
            return result;
        }
    }
}
