// Stand-in for the Unity engine's player loop: messages by reflection, Start/Update order, coroutines, deferred Destroy, Instantiate, world reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float FrameStep = 0.02f;
        public static event Action Resetting;
        public static event Action<float> PhysicsStep;
        public static event Action FrameUpdate;
        public static Assembly GameAssembly { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static bool HasQuit { get; private set; }
        internal static bool BuildingPrefab;
        // The host part's thread, which boots or resets the world and runs its frames.
        static System.Threading.Thread frameThread;
        internal static bool OnFrameThread => System.Threading.Thread.CurrentThread == frameThread;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // ---- host part ----
        public static void Boot(Assembly game)
        {
            GameAssembly = game;
            frameThread = System.Threading.Thread.CurrentThread;
            copiedFields.Clear();
            // Unity gives no order among these methods; this host takes the assembly's types last to first.
            var methods = game.GetTypes().Reverse().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null).ToList();
            // Unity runs each load type at its own point of start-up: SubsystemRegistration, then
            // AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad, the first scene load,
            // and AfterSceneLoad. Here all but AfterSceneLoad run together in reversed type order,
            // with no scene loaded between them, and the AfterSceneLoad methods follow.
            foreach (var x in methods.Where(x => x.a.loadType != RuntimeInitializeLoadType.AfterSceneLoad).Concat(methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)))
                Call(() => x.m.Invoke(null, null));
        }

        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            BuildingPrefab = true;
            try { return build(); } finally { BuildingPrefab = false; }
        }

        public static void RegisterResource(string path, Object asset) => resources[path] = asset;
        internal static Object LoadResource(string path) => resources.TryGetValue(path, out var o) ? o : null;

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !HasQuit; i++) Frame();
        }

        public static void RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames && !condition() && !HasQuit; i++) Frame();
        }

        public static void Reset(Assembly game = null)
        {
            if (game != null) { GameAssembly = game; copiedFields.Clear(); }
            frameThread = System.Threading.Thread.CurrentThread;
            foreach (var g in SceneRoots()) Call(() => DestroyNow(g));
            foreach (var g in gameObjects.ToArray()) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            gameObjects.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); resources.Clear();
            Time.ResetClock(); Input.ResetKeys(); PlayerPrefs.Forget(); Application.platform = RuntimePlatform.LinuxPlayer;
            QuitRequested = HasQuit = false;
            Resetting?.Invoke();
            if (GameAssembly != null) ResetStatics(GameAssembly);
        }

        // The game's static fields go back to their first values between tests: collections get their first content back.
        static Dictionary<FieldInfo, (Type, object)> staticSnapshot;

        static object CopyOf(object v) =>
            v is Array a ? a.Clone()
            : v is IDictionary d ? new Hashtable(d)
            : v is IList l ? new ArrayList(l)
            : v;

        static void ResetStatics(Assembly asm)
        {
            var fields = asm.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral);
            if (staticSnapshot == null)
            {
                staticSnapshot = new Dictionary<FieldInfo, (Type, object)>();
                foreach (var f in fields)
                {
                    Call(() => RuntimeHelpers.RunClassConstructor(f.DeclaringType.TypeHandle));
                    var v = f.GetValue(null);
                    staticSnapshot[f] = (v?.GetType(), CopyOf(v));
                }
                return;
            }
            foreach (var kv in staticSnapshot)
            {
                var f = kv.Key; var (type, first) = kv.Value;
                var now = f.GetValue(null);
                if (first is Array a) { if (f.IsInitOnly) Array.Copy(a, (Array)now, a.Length); else f.SetValue(null, a.Clone()); }
                else if (first is Hashtable h)
                {
                    var d = f.IsInitOnly ? (IDictionary)now : (IDictionary)Activator.CreateInstance(type);
                    d.Clear();
                    foreach (DictionaryEntry e in h) d.Add(e.Key, e.Value);
                    if (!f.IsInitOnly) f.SetValue(null, d);
                }
                else if (first is ArrayList al)
                {
                    var l = f.IsInitOnly ? (IList)now : (IList)Activator.CreateInstance(type);
                    l.Clear();
                    foreach (var e in al) l.Add(e);
                    if (!f.IsInitOnly) f.SetValue(null, l);
                }
                else if (!f.IsInitOnly) f.SetValue(null, first);
            }
        }

        // ---- the frame ----
        static bool inFixed;
        internal static bool InFixedStep => inFixed;

        static void Frame()
        {
            Time.BeginFrame(FrameStep);
            Input.BeginFrame();
            RunStarts();
            int steps = 0;
            // Unity bounds catch-up fixed steps through Time.maximumDeltaTime. Here the counter
            // allows at most ten FixedUpdate passes in one frame, however much fixed time is owed.
            while (Time.ConsumeFixedStep() && steps++ < 10)
            {
                inFixed = true;
                foreach (var b in Live()) Invoke(b, "FixedUpdate");
                PhysicsStep?.Invoke(Time.fixedDeltaTime);
                inFixed = false;
                ResumeCoroutines(Phase.Fixed);
                RunStarts();
            }
            foreach (var b in Live()) Invoke(b, "Update");
            ResumeCoroutines(Phase.Update);
            FrameUpdate?.Invoke();
            foreach (var b in Live()) Invoke(b, "LateUpdate");
            // Unity calls OnGUI at least twice a frame, once for each GUI event such as layout and
            // repaint. Here it is called once, with no event behind it.
            foreach (var b in Live()) Invoke(b, "OnGUI");
            ResumeCoroutines(Phase.EndOfFrame);
            // Unity destroys objects after the Update loop but before rendering, and so before
            // WaitForEndOfFrame coroutines resume. Here those coroutines run first and still see
            // objects destroyed this frame.
            ProcessDestroyQueue();
            if (QuitRequested && !HasQuit)
            {
                foreach (var b in behaviours.ToArray()) if (b.awoken && !b.destroyed) Invoke(b, "OnApplicationQuit");
                HasQuit = true;
            }
        }

        static IEnumerable<MonoBehaviour> Live() => behaviours.ToArray().Where(b => b.started && !b.destroyed && b.isActiveAndEnabled);

        static void RunStarts()
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started || !b.awoken || b.destroyed || !b.isActiveAndEnabled) continue;
                b.started = true;
                var m = FindMethod(b.GetType(), "Start");
                if (m == null) continue;
                object r = null;
                Call(() => r = m.Invoke(b, null));
                if (r is IEnumerator e) StartCoroutine(b, e);
            }
        }

        // ---- messages ----
        public static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (methodCache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(AnyInstance).Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methodCache[key] = m;
        }

        internal static void Invoke(object target, string message, object arg = null)
        {
            var m = FindMethod(target.GetType(), message);
            if (m == null) return;
            var ps = m.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return;
            Call(() =>
            {
                var r = m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            });
        }

        static void Call(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Dispatch(GameObject go, string message, object arg)
        {
            if (go == null) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken) Invoke(mb, message, arg);
        }

        // ---- object registry and life cycle ----
        internal static void Register(GameObject go) => gameObjects.Add(go);
        internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(g => !g.destroyed && !g.isAsset).ToArray();
        internal static List<GameObject> SceneRoots() => gameObjects.Where(g => !g.destroyed && !g.isAsset && g.transform.parent == null).ToList();

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var g in AllGameObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            if (includeInactive) foreach (var r in resources.Values) if (type.IsInstanceOfType(r)) yield return r;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type != go.transform.GetType()) go.ReplaceTransform((Transform)Activator.CreateInstance(type, true));
                return go.transform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
            var c = AttachNew(go, type);
            if (c is MonoBehaviour mb && go.activeInHierarchy) Activate(mb);
            return c;
        }

        static Component AttachNew(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            if (IsGameType(type)) FillSerializedFields(c, 0);
            c.owner = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            return c;
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Invoke(mb, "Awake"); }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.onEnabled = true; Invoke(mb, "OnEnable"); }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            StopCoroutines(mb, c => true);
            if (mb.onEnabled) { mb.onEnabled = false; Invoke(mb, "OnDisable"); }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) { if (nowActive) { if (go.activeInHierarchy) Activate(mb); } else Deactivate(mb); }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.destroyed || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled && !mb.onEnabled) { mb.onEnabled = true; Invoke(mb, "OnEnable"); }
            else if (!mb.enabled && mb.onEnabled) { mb.onEnabled = false; Invoke(mb, "OnDisable"); }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (destroyQueue.Any(p => ReferenceEquals(p.Key, obj))) return;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroyQueue()
        {
            var due = destroyQueue.Where(p => p.Value <= Time.time || p.Key.destroyed).ToList();
            destroyQueue.RemoveAll(p => due.Contains(p));
            foreach (var p in due) if (!p.Key.destroyed) DestroyNow(p.Key);
        }

        /// <summary>
        /// Unity refuses to destroy a Transform and logs an error. Here a Transform takes its whole
        /// GameObject, children included, with it.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
                go.transform.destroyed = true;
                go.destroyed = true;
                gameObjects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb);
                if (mb.awoken) Invoke(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            c.owner?.components.Remove(c);
        }

        // ---- coroutines ----
        internal enum Phase { Update, Fixed, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
            co.Stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => ReferenceEquals(c.Owner, owner) && !c.Done && which(c)).ToList()) { c.Done = true; coroutines.Remove(c); }
        }

        internal static bool HasCoroutine(MonoBehaviour owner, string methodName) => coroutines.Any(c => ReferenceEquals(c.Owner, owner) && !c.Done && c.MethodName == methodName);

        static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                var top = co.Stack.Peek();
                bool more = false;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.Done) return;
                if (!more)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.Stack.Push(nested); continue; }
                co.Wait = y;
                co.WaitStart = Time.time;
                co.WaitFrame = Time.frameCount;
                return;
            }
        }

        // A coroutine waiting on this one resumes at once, as in Unity.
        static void Finish(Coroutine co)
        {
            co.Done = true;
            coroutines.Remove(co);
            foreach (var waiter in coroutines.Where(c => ReferenceEquals(c.Wait, co) && !c.Done).ToList())
                if (!waiter.Owner.destroyed && waiter.Owner.gameObject.activeInHierarchy) Advance(waiter);
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            switch (co.Wait)
            {
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForSeconds w: return phase == Phase.Update && Time.time >= co.WaitStart + w.seconds;
                case CustomYieldInstruction c: return phase == Phase.Update && !c.keepWaiting;
                case Coroutine other: return other.Done;
                default: return phase == Phase.Update && Time.frameCount > co.WaitFrame;
            }
        }

        static void ResumeCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.Done) continue;
                if (co.Owner.destroyed || !co.Owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        internal static IEnumerator InvokeLater(MonoBehaviour mb, string method, float time, float repeat)
        {
            yield return new WaitForSeconds(time);
            do
            {
                Invoke(mb, method);
                if (repeat < 0f) yield break;
                yield return new WaitForSeconds(repeat);
            } while (true);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcRoot = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CopyTree(srcRoot, map, pairs);
            root.name = srcRoot.name + "(Clone)";
            root.activeSelfValue = false;
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            var rt = root.transform;
            if (parent != null) rt.SetParent(parent, worldPositionStays);
            if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
            else if (parent == null || !worldPositionStays) { rt.localPosition = srcRoot.transform.localPosition; rt.localRotation = srcRoot.transform.localRotation; }
            rt.localScale = srcRoot.transform.localScale;
            root.SetActive(srcRoot.activeSelf);
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, isStatic = src.isStatic };
            go.activeSelfValue = src.activeSelf;
            map[src] = go;
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                Component d;
                if (c is Transform)
                {
                    if (c.GetType() != typeof(Transform)) go.ReplaceTransform((Transform)Activator.CreateInstance(c.GetType(), true));
                    d = go.transform;
                    d.transform.localPosition = c.transform.localPosition; d.transform.localRotation = c.transform.localRotation; d.transform.localScale = c.transform.localScale;
                }
                else d = AttachNew(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)d).SetEnabledSilently(b.enabled);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (Transform child in src.transform)
            {
                var cc = CopyTree(child.gameObject, map, pairs);
                cc.transform.parentValue = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static readonly HashSet<Type> baseTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

        static bool IsGameType(Type t) => t.Assembly == GameAssembly;

        // The fields Instantiate copies, worked out once per type (they depend on GameAssembly).
        static readonly Dictionary<Type, FieldInfo[]> copiedFields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] CopiedFields(Type type)
        {
            if (!copiedFields.TryGetValue(type, out var fields)) copiedFields[type] = fields = SerializedFields(type).ToArray();
            return fields;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && !baseTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(AnyInstance))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!IsGameType(t)) { yield return f; continue; }
                    if (f.IsInitOnly) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType.IsInterface || f.FieldType == typeof(object)) continue;
                    if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() != typeof(List<>)) continue;
                    yield return f;
                }
        }

        // Unity's serializer never leaves a serialized array, list or [Serializable] class field null.
        static void FillSerializedFields(object o, int depth)
        {
            // Nesting stops after seven levels here (depth 0 to 6), while Unity's serializer goes
            // down ten levels.
            if (depth > 6) return;
            foreach (var f in CopiedFields(o.GetType()))
            {
                if (!IsGameType(f.DeclaringType) || f.GetValue(o) != null) continue;
                var t = f.FieldType;
                if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType) f.SetValue(o, Activator.CreateInstance(t));
                else if (t.IsClass && t.IsSerializable && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var v = Activator.CreateInstance(t);
                    FillSerializedFields(v, depth + 1);
                    f.SetValue(o, v);
                }
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in CopiedFields(src.GetType())) f.SetValue(dst, CloneValue(f.GetValue(src), map));
        }

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsValueType)
            {
                if (!CopiedFields(t).Any(f => !f.FieldType.IsPrimitive)) return v;
                var boxed = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, boxed, map);
                return boxed;
            }
            // Looking up the map keeps two fields that point at one plain object sharing a single
            // copy, and it ends cycles. Unity's serializer, short of SerializeReference, gives
            // each reference its own copy and breaks cycles only at its depth limit.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in (IList)v) nl.Add(CloneValue(e, map));
                return nl;
            }
            // Here a class not marked [Serializable], or a delegate, is shared by reference with
            // the original. Unity's Instantiate copies only serialized data, so such a field in
            // the clone keeps what its constructor set.
            if (!t.IsSerializable || typeof(Delegate).IsAssignableFrom(t)) return v;
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
