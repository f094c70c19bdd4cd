// Stand-in for the Unity engine (not the real engine): the serializer's rules (which fields are serialized, copying on
// Instantiate, filling null lists/classes), JSON reading shared by the asset loader and JsonUtility, and JsonUtility itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        // ---- class lookup by name: game types (global namespace) first, then engine types by short name ----
        static Dictionary<string, Type> types;
        static int indexedAssemblies;

        internal static Type FindType(string name)
        {
            if (types == null || (!types.ContainsKey(name) && AppDomain.CurrentDomain.GetAssemblies().Length != indexedAssemblies)) Index();
            return types.TryGetValue(name, out var t) ? t : null;
        }

        static void Index()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies().ToArray())
                foreach (var r in a.GetReferencedAssemblies())
                    try { Assembly.Load(r); } catch (Exception) { }
            var all = AppDomain.CurrentDomain.GetAssemblies();
            indexedAssemblies = all.Length;
            types = new Dictionary<string, Type>();
            foreach (var a in all)
            {
                string an = a.GetName().Name;
                if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "mscorlib" || an == "netstandard") continue;
                Type[] ts;
                try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in ts)
                {
                    if (t.IsNested) continue;
                    if (t.Namespace == null) types[t.Name] = t;
                    else
                    {
                        types.TryAdd(t.FullName, t);
                        if (t.Namespace.StartsWith("UnityEngine")) types.TryAdd(t.Name, t);
                    }
                }
            }
        }

        // ---- which fields Unity serializes ----
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> serializableCache = new Dictionary<Type, bool>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var chain = new Stack<Type>();
            for (var b = type; b != null && b != typeof(object); b = b.BaseType) chain.Push(b);
            var list = new List<FieldInfo>();
            foreach (var b in chain)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        internal static FieldInfo Field(Type type, string name) =>
            Fields(type).FirstOrDefault(f => f.Name == name) ?? Fields(type).FirstOrDefault(f => f.Name == "m_" + name);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        internal static bool IsSerializable(Type t)
        {
            if (serializableCache.TryGetValue(t, out bool ok)) return ok;
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) ok = true;
            else if ((t.IsArray && t.GetArrayRank() == 1) || IsList(t))
            {
                var e = ElementType(t);
                ok = !e.IsArray && !IsList(e) && IsSerializable(e);
            }
            else ok = IsSerializableClass(t);
            return serializableCache[t] = ok;
        }

        // A [Serializable] class or struct of the game or the engine (not .NET's own, such as Dictionary or DateTime).
        static bool IsSerializableClass(Type t)
        {
            if ((t.Attributes & TypeAttributes.Serializable) == 0 || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters) return false;
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
            string an = t.Assembly.GetName().Name;
            return !(an.StartsWith("System") || an == "mscorlib" || an == "netstandard" || t.Assembly == typeof(object).Assembly);
        }

        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- copying (Instantiate) ----
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return r;
            }
            if (v is IList l)
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in l) r.Add(CopyValue(e, map, depth));
                return r;
            }
            if (depth > 10) return null;
            var c = New(t);
            foreach (var f in Fields(t)) f.SetValue(c, CopyValue(f.GetValue(v), map, depth + 1));
            return c;
        }

        // Clones GameObject trees (sharing one map so references between them are re-pointed), without activating them.
        internal static List<GameObject> CloneTree(IList<GameObject> sources, Transform parent, Dictionary<object, object> map)
        {
            var pairs = new List<(Component, Component)>();
            var roots = sources.Select(s => CloneObject(s, parent, map, pairs)).ToList();
            foreach (var (s, d) in pairs)
            {
                CopyFields(s, d, map);
                FillDefaults(d);
                d.OnSceneAdd();
            }
            return roots;
        }

        static GameObject CloneObject(GameObject s, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(s.name, s.transform is RectTransform) { tag = s.tag, layer = s.layer };
            g.activeSelfFlag = s.activeSelfFlag;
            Transform st = s.transform, t = g.transform;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            map[s] = g; map[st] = t;
            pairs.Add((st, t));
            foreach (var c in s.components.Skip(1))
            {
                if (c.destroyed) continue;
                var n = (Component)New(c.GetType());
                g.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in st.children.ToArray()) CloneObject(child.gameObject, t, map, pairs);
            return g;
        }

        // Unity's serializer never leaves a serialized string, list, array or [Serializable] class field null.
        internal static void FillDefaults(object o, int depth = 0)
        {
            foreach (var f in Fields(o.GetType()))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(o);
                if (v == null)
                {
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (IsList(ft)) v = Activator.CreateInstance(ft);
                    else if (!typeof(Object).IsAssignableFrom(ft) && depth < 7) { v = New(ft); FillDefaults(v, depth + 1); }
                    else continue;
                    f.SetValue(o, v);
                }
                else if (v is IList list && !(v is Array && ft.GetElementType().IsValueType))
                {
                    var et = ElementType(ft);
                    if (typeof(Object).IsAssignableFrom(et) || et == typeof(string) || et.IsPrimitive || et.IsEnum || depth >= 7) continue;
                    for (int i = 0; i < list.Count; i++)
                        if (list[i] == null) { list[i] = New(et); FillDefaults(list[i], depth + 1); }
                        else if (!et.IsValueType) FillDefaults(list[i], depth + 1);
                }
                else if (!ft.IsValueType && !(v is Object) && !(v is string) && depth < 7) FillDefaults(v, depth + 1);
            }
        }

        // ---- reading JSON values (asset files: strict, vectors as arrays, references; JsonUtility: lenient) ----
        internal class ReadContext
        {
            public string file;
            public bool strict;
            public GameObject root;   // the prefab being loaded, for {"ref": ...}
        }

        internal static object Read(JsonElement j, Type t, ReadContext ctx)
        {
            if (j.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return j.ValueKind == JsonValueKind.String ? j.GetString() : j.GetRawText();
            if (t == typeof(bool)) return j.ValueKind == JsonValueKind.Number ? j.GetDouble() != 0 : j.GetBoolean();
            if (t.IsEnum) return j.ValueKind == JsonValueKind.String ? Enum.Parse(t, j.GetString()) : Enum.ToObject(t, j.GetInt64());
            if (t.IsPrimitive)
                return Convert.ChangeType(j.ValueKind == JsonValueKind.String ? double.Parse(j.GetString(), CultureInfo.InvariantCulture) : j.GetDouble(), t, CultureInfo.InvariantCulture);
            if (j.ValueKind == JsonValueKind.Array && t.IsValueType)
            {
                float[] n = j.EnumerateArray().Select(e => (float)e.GetDouble()).ToArray();
                float N(int i) => i < n.Length ? n[i] : 0;
                if (t == typeof(Vector2)) return new Vector2(N(0), N(1));
                if (t == typeof(Vector3)) return new Vector3(N(0), N(1), N(2));
                if (t == typeof(Quaternion)) return n.Length == 4 ? new Quaternion(N(0), N(1), N(2), N(3)) : Quaternion.Euler(new Vector3(N(0), N(1), N(2)));
                if (t == typeof(Color)) return new Color(N(0), N(1), N(2), n.Length > 3 ? n[3] : 1);
            }
            if (t.IsArray || IsList(t))
            {
                var et = ElementType(t);
                var items = j.EnumerateArray().Select(e => Read(e, et, ctx)).ToList();
                if (IsList(t)) { var l = (IList)Activator.CreateInstance(t); foreach (var i in items) l.Add(i); return l; }
                var a = Array.CreateInstance(et, items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            if (typeof(UnityEventBase).IsAssignableFrom(t))
                return ctx.strict ? AssetLoader.ReadEvent(j, t, ctx) : New(t);
            if (typeof(Object).IsAssignableFrom(t))
                return ctx.strict ? AssetLoader.ReadReference(j, t, ctx) : null;
            var o = New(t);
            ReadFields(o, j, ctx);
            return o;
        }

        internal static void ReadFields(object o, JsonElement j, ReadContext ctx)
        {
            foreach (var p in j.EnumerateObject())
            {
                var f = Field(o.GetType(), p.Name);
                if (f == null)
                {
                    if (ctx.strict) throw new FormatException($"{ctx.file}: {o.GetType().Name} has no serialized field '{p.Name}'");
                    continue;
                }
                try { f.SetValue(o, Read(p.Value, f.FieldType, ctx)); }
                catch (Exception e) when (!(ctx.file != null && e.Message.StartsWith(ctx.file)))
                {
                    throw new FormatException($"{ctx.file}: field '{p.Name}' of {o.GetType().Name}: {e.Message}", e);
                }
            }
        }

        // ---- writing JSON with JsonUtility's rules ----
        internal static string ToJson(object obj, bool pretty)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = pretty, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0, obj is Object);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static void WriteObject(Utf8JsonWriter w, object o, int depth, bool skipEngineFields)
        {
            w.WriteStartObject();
            foreach (var f in Fields(o.GetType()))
            {
                if (skipEngineFields && f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(o), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsFinite(d)) w.WriteRawValue(t == typeof(float) ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture));
                else w.WriteNumberValue(0);
            }
            else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToDecimal(v));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t.IsArray || IsList(t))
            {
                w.WriteStartArray();
                if (v != null) foreach (var e in (IList)v) WriteValue(w, e, ElementType(t), depth);
                w.WriteEndArray();
            }
            else if (depth < 10) WriteObject(w, v ?? New(t), depth + 1, false);
            else w.WriteNullValue();
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => Serializer.ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => Serializer.ToJson(obj, prettyPrint);

        /// <summary>
        /// This builds any T through New, including types derived from UnityEngine.Object, which
        /// Unity's JsonUtility rejects with an exception and leaves to FromJsonOverwrite.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            var o = Serializer.New(typeof(T));
            using (var doc = JsonDocument.Parse(json))
                Serializer.ReadFields(o, doc.RootElement, new Serializer.ReadContext());
            Serializer.FillDefaults(o);
            return (T)o;
        }
    }
}
