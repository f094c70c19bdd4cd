// Stand-in for the Unity engine (not the real engine): EngineHost, the frame loop, lifecycle messages, coroutines and the host's input/UI drivers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    // Not Unity API: EngineHost plays the Unity player's part for the host program and the tests.
    //   Reset()            forget every scene object, scene loads, time, input, cached assets and the PlayerPrefs cache.
    //   Frame()            one frame: pending Starts, Updates, coroutines, InvokeRepeating, animators, LateUpdates,
    //                      due Destroys, async scene loads; then Time.time advances by Time.deltaTime (1/30 s).
    //   Run(seconds)       frames for that long.
    //   SendToAll(message, args)  OnApplicationPause/Focus/Quit etc. to every active MonoBehaviour.
    //   SetTouches/ClearTouches, Tap(screenPos, seconds) (Began, Stationary frames, Ended), PointerOverUI (what
    //                      EventSystem.IsPointerOverGameObject answers), QuitRequested (set by Application.Quit).
    //   UI events, delivered like Unity's ExecuteEvents to the first object up the parent chain with an enabled handler:
    //   Click (down, up, click), Hold (down, frames, up; a click too only if held no longer than 0.3 s), Drag (down,
    //   begin-drag, drag, up, drop on the target, end-drag), Type (InputField text + onEndEdit; a Slider's value + onValueChanged). Each returns false
    //   when the object can't take it (inactive, or under a CanvasGroup that doesn't block raycasts).
    //   Exceptions thrown by game code inside engine callbacks are printed and kept in Exceptions, as Unity logs them.
    public static class EngineHost
    {
        internal static bool loadingAssets;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Repeater> repeaters = new List<Repeater>();
        internal static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<AsyncOperation> sceneLoads = new List<AsyncOperation>();
        internal static readonly List<Animator> animators = new List<Animator>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        internal static int frameCount;

        public static bool QuitRequested { get; internal set; }
        public static bool PointerOverUI { get; set; }
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal class Repeater { public MonoBehaviour owner; public string method; public float next, rate; }

        public static void Reset()
        {
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); coroutines.Clear(); repeaters.Clear();
            destroyQueue.Clear(); sceneLoads.Clear(); animators.Clear(); cameras.Clear(); Exceptions.Clear();
            Physics.Clear();
            frameCount = 0; Time.time = 0; Time.timeScale = 1;
            Input.touchList = new Touch[0]; Input.mousePosition = Vector3.zero;
            PointerOverUI = false; QuitRequested = false;
            EventSystem.current = null;
            Resources.ClearCache();
            PlayerPrefs.cache = null;
            Advertisements.Advertisement.initialized = false;
        }

        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / Time.deltaTime - 1e-3);
            for (int i = 0; i < n; i++) Frame();
        }

        public static void Frame()
        {
            frameCount++;
            var starts = pendingStart.ToArray();
            pendingStart.Clear();
            foreach (var mb in starts)
            {
                if (mb.destroyed || mb.started) continue;
                if (!mb.enabled || !mb.go.activeInHierarchy) { mb.startQueued = false; continue; }
                mb.started = true;
                if (Send(mb, "Start") is IEnumerator e) StartCoroutine(mb, e, "Start");
            }
            CallAll("Update");
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.stepFrame == frameCount) continue;
                if (!Alive(c.owner)) { c.done = true; continue; }
                if (Ready(c)) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var r in repeaters.ToArray())
            {
                if (r.owner.destroyed) { repeaters.Remove(r); continue; }
                while (Alive(r.owner) && Time.time >= r.next - 1e-4f)
                {
                    Send(r.owner, r.method);
                    if (r.rate <= 0) { repeaters.Remove(r); break; }
                    r.next += r.rate;
                }
            }
            foreach (var a in animators.ToArray()) if (!a.destroyed && a.enabled && a.gameObject.activeInHierarchy) a.Tick(Time.deltaTime);
            CallAll("LateUpdate");
            Predicate<(Object obj, float time)> isDue = d => d.time < 0 || Time.time >= d.time - 1e-4f;
            var due = destroyQueue.FindAll(isDue);
            destroyQueue.RemoveAll(isDue);
            foreach (var d in due) DestroyNow(d.obj);
            var loads = sceneLoads.ToArray();
            sceneLoads.Clear();
            foreach (var op in loads) SceneManagement.SceneManager.Load(op);
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            animators.RemoveAll(a => a.destroyed);
            Time.time += Time.deltaTime;
        }

        static void CallAll(string message)
        {
            for (int i = 0, n = behaviours.Count; i < n; i++)
            {
                var mb = behaviours[i];
                var m = FindMethod(mb.GetType(), message, 0);
                if (m != null && mb.started && !mb.destroyed && mb.enabled && mb.go.activeInHierarchy) Invoke(mb, m, null);
            }
        }

        public static void SendToAll(string message, params object[] args)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.go.activeInHierarchy) continue;
                var m = FindMethod(mb.GetType(), message, args.Length);
                if (m != null) Invoke(mb, m, args.Length == 0 ? null : args);
            }
        }

        // ---- messages by name (private and inherited private ones too) ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc);
            return methods[(type, name, argc)] = found;
        }

        internal static object Send(object target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name, args.Length);
            return m == null ? null : Invoke(target, m, args.Length == 0 ? null : args);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Console.WriteLine(e);
        }

        // ---- lifecycle ----
        internal static IEnumerable<GameObject> SceneObjects() { for (int i = 0; i < objects.Count; i++) if (!objects[i].destroyed) yield return objects[i]; }

        internal static IEnumerable<Component> FindComponents(Type type) =>
            SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c));

        internal static void Activate(GameObject go)
        {
            if (go.isAsset || go.destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) Activate(mb);
                if (go.destroyed || !go.activeInHierarchy) return;
            }
            foreach (var t in go.transform.children.ToArray()) if (t.gameObject.activeSelfFlag) Activate(t.gameObject);
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.go.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            mb.onEnableCalled = true;
            if (!mb.startQueued) { mb.startQueued = true; pendingStart.Add(mb); }
            Send(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Send(mb, "OnDisable");
        }

        // The object just became inactive in the hierarchy: OnDisable, and its coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) { Disable(mb); mb.StopAllCoroutines(); }
            foreach (var t in go.transform.children.ToArray()) if (t.gameObject.activeSelfFlag) Deactivate(t.gameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                Physics.MarkMoved(go.transform);
                if (!go.isAsset && go.activeInHierarchy) Deactivate(go);
                go.transform.parentT?.children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (obj is Transform) Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) { Disable(mb); if (mb.awoken) Send(mb, "OnDestroy"); }
                c.go.components.Remove(c);
                c.destroyed = true;
                if (c is Collider col) Physics.Removed(col);
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var t in go.transform.children.ToArray()) MarkDestroyed(t.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        // ---- coroutines ----
        static bool Alive(MonoBehaviour mb) => !mb.destroyed && mb.go.activeInHierarchy;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!Alive(owner)) { Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!"); return null; }
            var c = new Coroutine { owner = owner, routine = routine, method = method };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static bool Ready(Coroutine c) => c.wait switch
        {
            WaitForSeconds _ => Time.time >= c.resumeAt - 1e-4f,
            Coroutine child => child.done,
            AsyncOperation op => op.isDone,
            _ => true
        };

        static void Step(Coroutine c)
        {
            c.stepFrame = frameCount;
            c.wait = null;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (c.done) return;
            if (!more)
            {
                c.done = true;
                var w = c.waiter;
                if (w != null && !w.done && w.wait == c && Alive(w.owner)) Step(w);
                return;
            }
            object y = c.routine.Current;
            if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
            if (y is IEnumerator nested) y = StartCoroutine(c.owner, nested, null);
            if (y is Coroutine child) child.waiter = c;
            c.wait = y;
        }

        // ---- input ----
        public static void SetTouches(params Touch[] touches)
        {
            Input.touchList = touches;
            if (touches.Length > 0) Input.mousePosition = touches[0].position;
        }
        public static void ClearTouches() => Input.touchList = new Touch[0];

        public static void Tap(Vector2 screenPos, float seconds)
        {
            SetTouches(new Touch { position = screenPos, phase = TouchPhase.Began });
            Frame();
            for (int i = 0, n = (int)Math.Ceiling(seconds / Time.deltaTime - 1e-3); i < n; i++)
            {
                SetTouches(new Touch { position = screenPos, phase = TouchPhase.Stationary });
                Frame();
            }
            SetTouches(new Touch { position = screenPos, phase = TouchPhase.Ended });
            Frame();
            ClearTouches();
        }

        // ---- UI events ----
        static bool Raycastable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parentT)
            {
                var g = t.gameObject.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.blocksRaycasts) return false;
            }
            return true;
        }

        static PointerEventData Pointer(GameObject go) => new PointerEventData
        {
            position = go.transform.position,
            pointerCurrentRaycast = new RaycastResult { gameObject = go }
        };

        // Delivers to the handlers on the first object up the parent chain that has an active one.
        static GameObject Execute<T>(GameObject start, Action<T> call)
        {
            for (var t = start?.transform; t != null; t = t.parentT)
            {
                var handlers = t.gameObject.components.Where(c => c is T && !c.destroyed && (!(c is Behaviour b) || b.enabled)).ToArray();
                if (handlers.Length == 0) continue;
                foreach (var h in handlers)
                {
                    try { call((T)(object)h); }
                    catch (Exception e) { Report(e); }
                }
                return t.gameObject;
            }
            return null;
        }

        static void Press(GameObject go, TouchPhase phase)
        {
            PointerOverUI = true;
            SetTouches(new Touch { position = go.transform.position, phase = phase });
        }

        /// <summary>
        /// Pointer down, up and click all run at once, with no frame between them and no touch set
        /// in Input, whereas a real Unity press spans frames and shows up as a touch.
        /// </summary>
        public static bool Click(GameObject target)
        {
            if (!Raycastable(target)) return false;
            var ev = Pointer(target);
            ev.clickTime = Time.time;
            var pressed = Execute<IPointerDownHandler>(target, h => h.OnPointerDown(ev)) ?? target;
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(ev));
            return !ReferenceEquals(Execute<IPointerClickHandler>(target, h => h.OnPointerClick(ev)), null);   // the click may destroy its object
        }

        const float ClickSeconds = 0.3f;   // a press held longer than this is no click

        public static bool Hold(GameObject target, float seconds)
        {
            if (!Raycastable(target)) return false;
            bool over = PointerOverUI;
            var ev = Pointer(target);
            Press(target, TouchPhase.Began);
            var pressed = Execute<IPointerDownHandler>(target, h => h.OnPointerDown(ev)) ?? target;
            Frame();
            for (int i = 0, n = (int)Math.Ceiling(seconds / Time.deltaTime - 1e-3); i < n; i++) { Press(target, TouchPhase.Stationary); Frame(); }
            Press(target, TouchPhase.Ended);
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(ev));
            // Unity sends the click on release over the pressed object however long it was held,
            // and only a drag cancels it; here a hold longer than ClickSeconds, such as 0.5 s,
            // gives no click.
            if (seconds <= ClickSeconds) { ev.clickTime = Time.time; Execute<IPointerClickHandler>(target, h => h.OnPointerClick(ev)); }
            Frame();
            ClearTouches();
            PointerOverUI = over;
            return true;
        }

        public static bool Drag(GameObject item, GameObject target)
        {
            if (!Raycastable(item) || target == null) return false;
            bool over = PointerOverUI;
            var ev = Pointer(item);
            Press(item, TouchPhase.Began);
            var pressed = Execute<IPointerDownHandler>(item, h => h.OnPointerDown(ev)) ?? item;
            Frame();
            ev.dragging = true;
            var dragged = Execute<IBeginDragHandler>(item, h => h.OnBeginDrag(ev)) ?? item;
            ev.position = target.transform.position;
            ev.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            Press(target, TouchPhase.Moved);
            // A single OnDrag is sent for the whole move, with no drag threshold, whereas Unity
            // sends OnDrag on every frame the pointer moves once it has passed the threshold.
            Execute<IDragHandler>(dragged, h => h.OnDrag(ev));
            Frame();
            Press(target, TouchPhase.Ended);
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(ev));
            if (Raycastable(target)) Execute<IDropHandler>(target, h => h.OnDrop(ev));
            Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(ev));
            Frame();
            ClearTouches();
            PointerOverUI = over;
            return true;
        }

        public static bool Type(GameObject inputField, string text)
        {
            var slider = inputField != null && inputField.activeInHierarchy ? inputField.GetComponent<Slider>() : null;
            if (slider != null && slider.interactable)
            {
                try { slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture); }
                catch (Exception e) { Report(e); }
                return true;
            }
            var field = inputField != null && inputField.activeInHierarchy ? inputField.GetComponent<InputField>() : null;
            if (field == null || !field.interactable) return false;
            field.text = text;
            try { field.onEndEdit?.Invoke(text); }
            catch (Exception e) { Report(e); }
            return true;
        }
    }
}
