// Stand-in for the Unity engine (not the real engine): Resources and the loader of the game's assets from JSON files.
//
// Asset format. The files live under Path.Combine(Application.dataPath, "Resources"); one JSON object per file, "<path>.json",
// where <path> is what Resources.Load takes. A file is either
//   a ScriptableObject asset: {"class": "BaseTool", "name": "Pickaxe", "fields": {...}}   (name defaults to the file name), or
//   a prefab: {"prefab": {"name": "Player", "tag": "Player", "layer": "Default", "active": true, "position": [x,y,z],
//              "rotation": [x,y,z] (euler), "scale": [x,y,z],
//              "components": [{"class": "Player", "enabled": true, "fields": {...}}, ...],
//              "children": [ {same shape}, ... ]}}
//   Only "name" is required (defaults: tag "Untagged", layer 0 (name or number), active, local position 0, no rotation, scale 1).
//   A "RectTransform" component entry makes the object's transform a RectTransform (fields: "sizeDelta").
// Component classes are looked up by name in all loaded assemblies: the game's (global namespace) first, then the engine's by
// short name ("Text", "Image", "Button", "Camera", "BoxCollider", "Animator", "EventSystem", ...).
// Field values: JSON numbers/strings/bools for primitives; enum by its name or number; Vector2/3 as [x,y(,z)], Color as
// [r,g,b(,a)], Quaternion as euler [x,y,z]; arrays/lists as JSON arrays; a [Serializable] class as a JSON object of its fields.
// A key also matches an engine field named "m_<key>" (e.g. Toggle "isOn", Slider "value"). DateTime is not written.
// References:
//   {"asset": "Items/Pickaxe"}  a Resources path; for a Component or GameObject field, the prefab's root component/GameObject;
//   {"ref": "Child/Path", "component": "Text"}  an object in the same prefab by child path from the root ("" = the root);
//       "component" is optional (inferred from the field type);
//   art fields (Sprite, Texture, AudioClip, Material, AudioMixer: any type that isn't a Component, GameObject or
//       ScriptableObject) given a plain string get a blank placeholder object of that type named by the string (one per type and name).
// UnityEvent fields (Button "onClick", InputField "onEndEdit", ...) hold persistent listeners:
//   [{"target": "Child/Path", "component": "CanvasController", "method": "OpenInventory", "arg": 3}]
//   ("component" omitted: the GameObject itself; "arg" (number, string, bool or reference) omitted: the event's own argument).
// Animator: "clips": [{"name": "goTop", "trigger": "goTop", "length": 1.0, "events": [{"time": 1.0, "function": "EventMoveDone"}]}]
//   (an event may have an "arg"; a clip whose trigger is a bool parameter replays while that bool is true);
//   "active": [{"path": "Child", "value": false}] shows or hides a child (its path from the animator's object) as the clip starts.
// A key the class doesn't serialize is an error naming the file and the field, so typos show up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => As<T>(AssetLoader.Load(path));

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string root = AssetLoader.Root, dir = Path.Combine(root, path.Trim('/'));
            // A path naming one asset file gives an empty array here, though Unity's LoadAll also
            // takes a file path.
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(root, f).Replace('\\', '/'))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Where(f => AssetLoader.MayBe(f, typeof(T)))
                .Select(f => As<T>(AssetLoader.Load(f.Substring(0, f.Length - 5))))
                .Where(o => o != null).ToArray();
        }

        static T As<T>(Object o) where T : Object =>
            o is GameObject g && typeof(Component).IsAssignableFrom(typeof(T)) ? (T)(object)g.GetComponent(typeof(T)) : o as T;

        internal static void ClearCache() => AssetLoader.cache.Clear();
    }

    internal static class AssetLoader
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string), Object> placeholders = new Dictionary<(Type, string), Object>();
        internal static string Root => Path.Combine(Application.dataPath, "Resources");

        internal static Object Load(string path)
        {
            string key = path.Trim('/');
            // A trailing .json is accepted here, while Unity finds nothing when a Resources path
            // keeps its extension.
            if (key.EndsWith(".json")) key = key.Substring(0, key.Length - 5);
            if (cache.TryGetValue(key, out var hit)) return hit;
            string file = Path.Combine(Root, key + ".json");
            if (!File.Exists(file)) return null;
            var ctx = new Serializer.ReadContext { file = file, strict = true };
            bool wasLoading = EngineHost.loadingAssets;
            EngineHost.loadingAssets = true;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                var j = doc.RootElement;
                if (j.TryGetProperty("prefab", out var p))
                {
                    Keys(j, ctx, "prefab");
                    var comps = new List<(Component, JsonElement)>();
                    var go = Build(p, null, comps, ctx);
                    cache[key] = ctx.root = go;
                    foreach (var (c, fields) in comps) Serializer.ReadFields(c, fields, ctx);
                    foreach (var c in go.GetComponentsInChildren<Component>(true)) Serializer.FillDefaults(c);
                    return go;
                }
                Keys(j, ctx, "class", "name", "fields");
                string cls = j.GetProperty("class").GetString();
                Type t = Serializer.FindType(cls);
                if (t == null || !typeof(Object).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject))
                    throw new FormatException($"{file}: '{cls}' is not an asset class");
                var obj = (Object)Serializer.New(t);
                obj.name = j.TryGetProperty("name", out var n) ? n.GetString() : Path.GetFileName(key);
                cache[key] = obj;
                if (j.TryGetProperty("fields", out var f)) Serializer.ReadFields(obj, f, ctx);
                Serializer.FillDefaults(obj);
                return obj;
            }
            catch { cache.Remove(key); throw; }
            finally { EngineHost.loadingAssets = wasLoading; }
        }

        // Whether the file can hold a T, from its "class" (or being a prefab), without loading it.
        internal static bool MayBe(string file, Type t)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(Root, file)));
            if (doc.RootElement.TryGetProperty("prefab", out _)) return t == typeof(GameObject) || t == typeof(Object) || typeof(Component).IsAssignableFrom(t);
            var cls = doc.RootElement.TryGetProperty("class", out var c) ? Serializer.FindType(c.GetString()) : null;
            return cls == null || t.IsAssignableFrom(cls);
        }

        static void Keys(JsonElement j, Serializer.ReadContext ctx, params string[] allowed)
        {
            foreach (var p in j.EnumerateObject())
                if (!allowed.Contains(p.Name)) throw new FormatException($"{ctx.file}: unknown key '{p.Name}'");
        }

        static GameObject Build(JsonElement j, Transform parent, List<(Component, JsonElement)> comps, Serializer.ReadContext ctx)
        {
            Keys(j, ctx, "name", "tag", "layer", "active", "position", "rotation", "scale", "components", "children");
            var compList = j.TryGetProperty("components", out var cs) ? cs.EnumerateArray().ToList() : new List<JsonElement>();
            bool rect = compList.Any(c => c.GetProperty("class").GetString() == "RectTransform");
            var go = new GameObject(j.GetProperty("name").GetString(), rect);
            if (j.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
            if (j.TryGetProperty("layer", out var layer))
            {
                go.layer = layer.ValueKind == JsonValueKind.Number ? layer.GetInt32() : LayerMask.NameToLayer(layer.GetString());
                if (go.layer < 0) throw new FormatException($"{ctx.file}: unknown layer {layer}");
            }
            if (j.TryGetProperty("active", out var active)) go.activeSelfFlag = active.GetBoolean();
            var t = go.transform;
            if (j.TryGetProperty("position", out var pos)) t.lp = (Vector3)Serializer.Read(pos, typeof(Vector3), ctx);
            if (j.TryGetProperty("rotation", out var rot)) t.lr = (Quaternion)Serializer.Read(rot, typeof(Quaternion), ctx);
            if (j.TryGetProperty("scale", out var scale)) t.ls = (Vector3)Serializer.Read(scale, typeof(Vector3), ctx);
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            foreach (var c in compList)
            {
                Keys(c, ctx, "class", "enabled", "fields");
                string cls = c.GetProperty("class").GetString();
                Type type = Serializer.FindType(cls);
                if (type == null || !typeof(Component).IsAssignableFrom(type)) throw new FormatException($"{ctx.file}: unknown component class '{cls}'");
                Component comp = typeof(Transform).IsAssignableFrom(type) ? t : go.AddComponent(type);
                if (c.TryGetProperty("enabled", out var en))
                    (comp as Behaviour ?? throw new FormatException($"{ctx.file}: {cls} can't be enabled or disabled")).enabled = en.GetBoolean();
                if (c.TryGetProperty("fields", out var fields)) comps.Add((comp, fields));
            }
            if (j.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray()) Build(child, t, comps, ctx);
            return go;
        }

        static Transform FindInPrefab(string path, Serializer.ReadContext ctx)
        {
            if (ctx.root == null) throw new FormatException($"{ctx.file}: {{\"ref\": ...}} works only inside a prefab");
            return (path == "" ? ctx.root.transform : ctx.root.transform.Find(path))
                ?? throw new FormatException($"{ctx.file}: no object at path '{path}' in the prefab");
        }

        static Object Pick(Object found, Type t, string component, string what, Serializer.ReadContext ctx)
        {
            if (found is GameObject go)
            {
                if (component != null) found = go.GetComponent(Serializer.FindType(component) ?? throw new FormatException($"{ctx.file}: unknown class '{component}'"));
                else if (t != typeof(GameObject) && t != typeof(Object)) found = go.GetComponent(t);
            }
            if (found == null || !t.IsInstanceOfType(found)) throw new FormatException($"{ctx.file}: {what} has no {component ?? t.Name}");
            return found;
        }

        internal static Object ReadReference(JsonElement j, Type t, Serializer.ReadContext ctx)
        {
            if (j.ValueKind == JsonValueKind.String)
            {
                if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject) || typeof(ScriptableObject).IsAssignableFrom(t) || t == typeof(Object))
                    throw new FormatException($"{ctx.file}: a {t.Name} reference needs {{\"asset\": ...}} or {{\"ref\": ...}}, not \"{j.GetString()}\"");
                string name = j.GetString();
                if (!placeholders.TryGetValue((t, name), out var ph) || !ph)
                {
                    ph = (Object)Serializer.New(t);
                    ph.name = name;
                    Serializer.FillDefaults(ph);
                    placeholders[(t, name)] = ph;
                }
                return ph;
            }
            string comp = j.TryGetProperty("component", out var c) ? c.GetString() : null;
            if (j.TryGetProperty("asset", out var a))
                return Pick(Load(a.GetString()) ?? throw new FormatException($"{ctx.file}: no asset '{a.GetString()}'"), t, comp, $"asset '{a.GetString()}'", ctx);
            if (j.TryGetProperty("ref", out var r))
                return Pick(FindInPrefab(r.GetString(), ctx).gameObject, t, comp, $"'{r.GetString()}'", ctx);
            throw new FormatException($"{ctx.file}: a reference is {{\"asset\": ...}} or {{\"ref\": ...}}: {j.GetRawText()}");
        }

        internal static UnityEventBase ReadEvent(JsonElement j, Type t, Serializer.ReadContext ctx)
        {
            var ev = (UnityEventBase)Serializer.New(t);
            foreach (var item in j.EnumerateArray())
            {
                Keys(item, ctx, "target", "component", "method", "arg");
                string path = item.TryGetProperty("target", out var tp) ? tp.GetString() : "";
                string comp = item.TryGetProperty("component", out var c) ? c.GetString() : null;
                var target = Pick(FindInPrefab(path, ctx).gameObject, typeof(Object), comp, $"'{path}'", ctx);
                var call = new PersistentCall { target = target, method = item.GetProperty("method").GetString() };
                if (item.TryGetProperty("arg", out var arg))
                {
                    switch (arg.ValueKind)
                    {
                        case JsonValueKind.Number: call.mode = PersistentCall.Number; call.number = arg.GetDouble(); break;
                        case JsonValueKind.String: call.mode = PersistentCall.Text; call.text = arg.GetString(); break;
                        case JsonValueKind.True: case JsonValueKind.False: call.mode = PersistentCall.Bool; call.flag = arg.GetBoolean(); break;
                        default: call.mode = PersistentCall.Reference; call.reference = ReadReference(arg, typeof(Object), ctx); break;
                    }
                }
                if (EngineHost.FindMethod(target.GetType(), call.method, 0) == null && EngineHost.FindMethod(target.GetType(), call.method, 1) == null)
                    throw new FormatException($"{ctx.file}: {target.GetType().Name} has no method '{call.method}'");
                ev.calls.Add(call);
            }
            return ev;
        }
    }
}
