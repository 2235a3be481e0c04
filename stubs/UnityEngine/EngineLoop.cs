// Stand-in for the engine's player loop: the host steps frames through this class of the stand-in's own.
// It keeps the live objects, sends Awake/OnEnable/Start/Update/LateUpdate/FixedUpdate/OnDisable/OnDestroy,
// runs coroutines and Invoke timers, destroys at the end of the frame, clones hierarchies for Instantiate
// and loads scenes through registered scene builders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        /// <summary>Seconds of game time one stepped frame stands for (before Time.timeScale).</summary>
        public static float FrameTime = 1f / 30f;

        internal static bool BuildingAsset;
        static int _deferDepth;
        static readonly List<MonoBehaviour> _pendingAwake = new List<MonoBehaviour>();
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<ScriptableObject> _scriptables = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<KeyValuePair<string, Action>> _scenes = new List<KeyValuePair<string, Action>>();
        static readonly Dictionary<string, Func<Object>> _assetBuilders = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        static string _pendingScene;
        static AsyncOperation _pendingOperation;

        public static int FrameCount { get; private set; }
        public static bool InFrame { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static int LoadedLevel { get; private set; }
        public static string LoadedLevelName { get; private set; }

        // ---------------------------------------------------------------- host API

        /// <summary>Registers a scene builder under its name; its index is the order of registration.</summary>
        public static void RegisterScene(string name, Action build)
        {
            _scenes.RemoveAll(s => s.Key == name);
            _scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static IEnumerable<string> SceneNames { get { return _scenes.Select(s => s.Key); } }

        /// <summary>Registers a builder for an asset (a prefab GameObject, a ScriptableObject...) that
        /// Resources.Load finds under this path. It is built once, on first use, as an asset.</summary>
        public static void RegisterAsset(string path, Func<Object> build) { _assetBuilders[path] = build; _assets.Remove(path); }

        /// <summary>The asset registered under this path, built on first use; null when none is.</summary>
        public static Object Asset(string path)
        {
            Object asset;
            if (_assets.TryGetValue(path, out asset) && asset != null) return asset;
            Func<Object> build;
            if (!_assetBuilders.TryGetValue(path, out build)) return null;
            asset = BuildAsset(build);
            _assets[path] = asset;
            return asset;
        }

        public static IEnumerable<string> AssetPaths { get { return _assetBuilders.Keys; } }

        /// <summary>Runs a builder whose GameObjects are assets (prefabs): outside the scene, not awoken,
        /// not found by FindObjectOfType, kept across scene loads.</summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            var was = BuildingAsset;
            BuildingAsset = true;
            try { return build(); }
            finally { BuildingAsset = was; }
        }

        /// <summary>Loads a registered scene now (what the host does to boot).</summary>
        public static void LoadScene(string name)
        {
            var index = _scenes.FindIndex(s => s.Key == name);
            if (index < 0) throw new ArgumentException("Scene '" + name + "' is not registered.");
            foreach (var go in SceneObjects().Where(g => g.transform.parent == null && !g._keepOnLoad).ToArray())
                DestroyNow(go);
            _destroyQueue.RemoveAll(d => Object.IsNull(d.Key));
            LoadedLevel = index;
            LoadedLevelName = name;
            Time.OnLevelLoaded();
            Defer(() => _scenes[index].Value());
            foreach (var mb in _behaviours.ToArray())
                if (mb.isActiveAndEnabled) Message(mb, "OnLevelWasLoaded", index, true);
        }

        internal static void RequestLoad(string name, AsyncOperation operation)
        {
            _pendingScene = name;
            _pendingOperation = operation;
        }

        internal static string SceneName(int index) { return _scenes[index].Key; }

        static readonly List<Action> _posted = new List<Action>();

        /// <summary>Runs an action at the start of the next frame, on the loop: how stand-ins of services
        /// and devices deliver their callbacks later, as the real ones do.</summary>
        public static void Post(Action action) { _posted.Add(action); }

        /// <summary>Steps the loop by a number of frames.</summary>
        public static void Step(int frames = 1)
        {
            for (var i = 0; i < frames && !QuitRequested; i++) StepFrame();
        }

        /// <summary>Steps frames until the condition holds, at most maxFrames; true when it held.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames = 3000)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                StepFrame();
            }
            return condition();
        }

        /// <summary>Sends OnApplicationPause to every active behaviour, as the device does on pause/resume.</summary>
        public static void ApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }
        public static void ApplicationFocus(bool focus) { Broadcast("OnApplicationFocus", focus); }
        /// <summary>Quits: sends OnApplicationQuit to every active behaviour and stops the loop.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
            QuitRequested = true;
        }

        /// <summary>Destroys every object and forgets timers and loads: a fresh engine for the next test.</summary>
        public static void Reset()
        {
            foreach (var go in SceneObjects().Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            foreach (var so in _scriptables.ToArray()) so._destroyed = true;
            _objects.Clear(); _scriptables.Clear(); _behaviours.Clear(); _coroutines.Clear(); _invokes.Clear();
            _destroyQueue.Clear(); _pendingAwake.Clear(); _assets.Clear(); _posted.Clear();
            _pendingScene = null; _pendingOperation = null; _deferDepth = 0; BuildingAsset = false;
            QuitRequested = false; FrameCount = 0; LoadedLevel = 0; LoadedLevelName = null;
            Time.ResetClock();
            Input.ResetState();
            Physics.ResetState();
        }

        // ---------------------------------------------------------------- the frame

        static void StepFrame()
        {
            InFrame = true;
            try
            {
                FrameCount++;
                // Game time moves by the fixed FrameTime on every step, whatever the wall clock
                // does, so Time.deltaTime stays the same from frame to frame; Unity measures each
                // frame's real length instead.
                Time.Advance(FrameTime);
                Input.BeginFrame();
                var posted = _posted.ToArray();
                _posted.Clear();
                foreach (var action in posted)
                {
                    try { action(); }
                    catch (Exception e) { Debug.LogException(e); }
                }

                foreach (var mb in _behaviours.ToArray())
                {
                    if (mb._started || !mb._awoken || !mb.isActiveAndEnabled) continue;
                    mb._started = true;
                    var result = Call(mb, "Start");
                    var routine = result as IEnumerator;
                    if (routine != null) StartCoroutine(mb, routine, null);
                }

                Animation.TickAll(Time.deltaTime);
                // FixedUpdate runs exactly once per stepped frame, before Physics.Simulate, even
                // when Time.timeScale is 0; Unity runs it zero or more times per frame on its own
                // fixed timestep, and not at all at a time scale of 0.
                Phase("FixedUpdate");
                Physics.Simulate();
                Phase("Update");
                RunInvokes();
                RunCoroutines(false);
                Phase("LateUpdate");
                RunCoroutines(true);
                Input.EndFrame();
                foreach (var d in _destroyQueue.ToArray())
                {
                    if (d.Value > Time.time) continue;
                    _destroyQueue.Remove(d);
                    DestroyNow(d.Key);
                }
                if (_pendingScene != null)
                {
                    var scene = _pendingScene; var op = _pendingOperation;
                    _pendingScene = null; _pendingOperation = null;
                    LoadScene(scene);
                    if (op != null) op.Complete();
                }
            }
            finally { InFrame = false; }
        }

        static void Phase(string message)
        {
            foreach (var mb in _behaviours.ToArray())
                if (mb._started && mb.isActiveAndEnabled) Call(mb, message);
        }

        static void Broadcast(string message, object arg)
        {
            foreach (var mb in _behaviours.ToArray())
                if (mb.isActiveAndEnabled) Message(mb, message, arg, arg != null);
        }

        // ---------------------------------------------------------------- messages

        static MethodInfo FindMethod(Type type, string name)
        {
            var key = type.AssemblyQualifiedName + ":" + name;
            MethodInfo method;
            if (_methods.TryGetValue(key, out method)) return method;
            for (var t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            _methods[key] = method;
            return method;
        }

        static object Call(Object target, string name) { object result; Invoke(target, name, null, false, out result); return result; }

        /// <summary>Calls a method by name as SendMessage does; false when the object has none.</summary>
        internal static bool Message(Object target, string name, object arg, bool withArg)
        {
            object result;
            return Invoke(target, name, arg, withArg, out result);
        }

        internal static object CallByName(MonoBehaviour target, string name, object arg)
        {
            object result;
            Invoke(target, name, arg, arg != null, out result);
            return result;
        }

        static bool Invoke(Object target, string name, object arg, bool withArg, out object result)
        {
            result = null;
            var method = FindMethod(target.GetType(), name);
            if (method == null) return false;
            var parameters = method.GetParameters();
            object[] args = null;
            if (parameters.Length == 1)
            {
                var p = parameters[0].ParameterType;
                args = new[] { withArg && (arg == null || p.IsInstanceOfType(arg)) ? arg : (p.IsValueType ? Activator.CreateInstance(p) : null) };
                if (withArg && arg != null && !p.IsInstanceOfType(arg))
                    try { args[0] = Convert.ChangeType(arg, p); } catch (Exception) { }
            }
            try { result = method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        // ---------------------------------------------------------------- objects

        internal static void Register(GameObject go) { if (!go._isAsset) _objects.Add(go); }
        internal static void Register(ScriptableObject so) { _scriptables.Add(so); }

        internal static IEnumerable<GameObject> SceneObjects() { return _objects.Where(g => !g._destroyed); }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in _objects.ToArray())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go._components.ToArray())
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (var so in _scriptables.ToArray())
                if (!so._destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name.StartsWith("/") || name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    var t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = go;
            go._components.Add(c);
            FillSerializedDefaults(c);
            var mb = c as MonoBehaviour;
            if (mb != null && !go._isAsset)
            {
                _behaviours.Add(mb);
                if (_deferDepth > 0) _pendingAwake.Add(mb);
                else if (go.activeInHierarchy) AwakeAndEnable(mb);
            }
            return c;
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb._destroyed) return;
            if (!mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            if (mb._enabled && !mb._onEnableCalled && mb.isActiveAndEnabled)
            {
                mb._onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb._onEnableCalled) return;
            mb._onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        /// <summary>Runs a builder with Awake/OnEnable held back until it has set every field, as a
        /// scene or prefab is deserialized whole before its objects wake.</summary>
        public static void Defer(Action build)
        {
            _deferDepth++;
            try { build(); }
            finally
            {
                _deferDepth--;
                if (_deferDepth == 0)
                {
                    var pending = _pendingAwake.ToArray();
                    _pendingAwake.Clear();
                    foreach (var mb in pending)
                        if (!mb._destroyed && mb.gameObject.activeInHierarchy) AwakeAndEnable(mb);
                }
            }
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (go._isAsset || _deferDepth > 0) return;
            var now = go.activeInHierarchy;
            if (now == wasActive) return;
            var behaviours = go.GetComponentsInChildren<MonoBehaviour>(true);
            if (now)
            {
                foreach (var mb in behaviours)
                    if (mb.gameObject.activeInHierarchy && _behaviours.Contains(mb)) AwakeAndEnable(mb);
            }
            else
            {
                foreach (var mb in behaviours)
                {
                    if (!mb._onEnableCalled) continue;
                    Disable(mb);
                    StopCoroutines(mb, c => true);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (mb == null || !mb._awoken || mb.gameObject._isAsset) return;
            if (mb._enabled && mb.gameObject.activeInHierarchy) AwakeAndEnable(mb);
            else if (!mb._enabled) Disable(mb);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            var go = obj as GameObject;
            if (go != null)
            {
                var behaviours = go.GetComponentsInChildren<MonoBehaviour>(true);
                foreach (var mb in behaviours) { if (!go._isAsset) Disable(mb); }
                foreach (var mb in behaviours) { if (mb._awoken) Call(mb, "OnDestroy"); }
                var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                foreach (var g in all)
                {
                    foreach (var c in g._components) Forget(c);
                    g._destroyed = true;
                    _objects.Remove(g);
                }
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                var mb = comp as MonoBehaviour;
                if (mb != null)
                {
                    Disable(mb);
                    if (mb._awoken) Call(mb, "OnDestroy");
                }
                Forget(comp);
                comp.gameObject._components.Remove(comp);
                return;
            }
            var so = obj as ScriptableObject;
            if (so != null)
            {
                Call(so, "OnDisable");
                Call(so, "OnDestroy");
                _scriptables.Remove(so);
            }
            obj._destroyed = true;
        }

        static void Forget(Component c)
        {
            c._destroyed = true;
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            _behaviours.Remove(mb);
            _pendingAwake.Remove(mb);
            StopCoroutines(mb, x => true);
            _invokes.RemoveAll(i => i.Owner == mb);
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var so = original as ScriptableObject;
            if (so != null)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<object, object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            GameObject root = null;
            Defer(() =>
            {
                root = CloneObject(source, map);
                foreach (var pair in map.ToArray())
                {
                    var c = pair.Key as Component;
                    if (c != null && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                }
                root.name = source.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, false);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            });
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, isStatic = source.isStatic };
            go._activeSelf = source._activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                go._components.Add(copy);
                var mb = copy as MonoBehaviour;
                if (mb != null && !go._isAsset) { _behaviours.Add(mb); _pendingAwake.Add(mb); }
                map[c] = copy;
            }
            foreach (var child in source.transform._children)
            {
                if (child._destroyed) continue;
                var childCopy = CloneObject(child.gameObject, map);
                childCopy.transform._parent = go.transform;
                go.transform._children.Add(childCopy.transform);
            }
            return go;
        }

        static readonly Assembly StubAssembly = typeof(EngineLoop).Assembly;

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && f.DeclaringType.Assembly != StubAssembly) continue;
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true) || t.Assembly == StubAssembly)) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    yield return f;
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType
                   && !typeof(IDictionary).IsAssignableFrom(t);
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map, int depth = 0)
        {
            if (source is Behaviour) ((Behaviour)target)._enabled = ((Behaviour)source)._enabled;
            foreach (var f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth));
        }

        static object CopyValue(object value, Type type, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            var uo = value as Object;
            if (uo != null) { object mapped; return map.TryGetValue(uo, out mapped) ? mapped : uo; }
            var vt = value.GetType();
            if (vt.IsValueType || value is string) return value;
            if (depth > 10) return null;
            var array = value as Array;
            if (array != null)
            {
                var copy = Array.CreateInstance(vt.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), vt.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(vt);
                foreach (var item in (IList)value) list.Add(CopyValue(item, vt.GetGenericArguments()[0], map, depth + 1));
                return list;
            }
            var instance = New(vt);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        /// <summary>The engine's serialization defaults: serialized strings, arrays, lists and
        /// [Serializable] class fields are never null.</summary>
        internal static void FillSerializedDefaults(object obj, int depth = 0)
        {
            if (depth > 7 || obj.GetType().Assembly == StubAssembly) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                if (f.GetValue(obj) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(obj, "");
                else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
                else if (!typeof(Object).IsAssignableFrom(t) && t.IsClass && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var value = Activator.CreateInstance(t);
                    FillSerializedDefaults(value, depth + 1);
                    f.SetValue(obj, value);
                }
            }
        }

        // ---------------------------------------------------------------- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
            c.Stack.Push(routine);
            _coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in _coroutines.Where(c => c.Owner == owner && which(c)).ToArray())
            {
                c.Done = true;
                _coroutines.Remove(c);
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.Done)
            {
                var top = c.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    c.Stack.Clear();
                }
                if (!moved)
                {
                    if (c.Stack.Count > 0) c.Stack.Pop();
                    if (c.Stack.Count == 0) { c.Done = true; _coroutines.Remove(c); }
                    continue;
                }
                var current = top.Current;
                var nested = current as IEnumerator;
                if (nested != null) { c.Stack.Push(nested); continue; }
                c.Wait = current;
                c.YieldFrame = FrameCount;
                var seconds = current as WaitForSeconds;
                if (seconds != null) c.ResumeAt = seconds.Realtime ? Time.realtimeSinceStartup + seconds.Seconds : Time.time + seconds.Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var w = c.Wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (c.YieldFrame >= FrameCount) return false;
            if (w == null) return true;
            var seconds = w as WaitForSeconds;
            if (seconds != null) return (seconds.Realtime ? Time.realtimeSinceStartup : Time.time) >= c.ResumeAt;
            var other = w as Coroutine;
            if (other != null) return other.Done;
            var op = w as AsyncOperation;
            if (op != null) return op.isDone;
            var www = w as WWW;
            if (www != null) return www.isDone;
            var custom = w as CustomYieldInstruction;
            if (custom != null) return !custom.keepWaiting;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in _coroutines.ToArray())
            {
                if (c.Done) continue;
                if (c.Owner._destroyed || !c.Owner.gameObject.activeInHierarchy) { c.Done = true; _coroutines.Remove(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }

        class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At, Rate;
            public int Frame;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            _invokes.Add(new InvokeEntry { Owner = owner, Method = method, At = Time.time + time, Rate = rate, Frame = FrameCount });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            _invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return _invokes.Any(i => i.Owner == owner && (method == null || i.Method == method));
        }

        static void RunInvokes()
        {
            foreach (var i in _invokes.ToArray())
            {
                if (i.Frame >= FrameCount || Time.time < i.At || !_invokes.Contains(i)) continue;
                if (i.Rate < 0) _invokes.Remove(i);
                else i.At += Math.Max(i.Rate, FrameTime);
                if (!i.Owner._destroyed) Call(i.Owner, i.Method);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal int YieldFrame;
        internal float ResumeAt;
        internal bool Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        internal bool Realtime;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _until;
        public WaitForSecondsRealtime(float time) { _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until; } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Ready has no case for this type, so a coroutine that yields it resumes in the next frame's
    /// pass after Update, the same as yielding null. Unity resumes it right after the next
    /// FixedUpdate step.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        /// <summary>
        /// Progress stays 0 until Complete sets it straight to 1, with no steps in between.
        /// </summary>
        public float progress { get; private set; }
        /// <summary>
        /// Nothing here reads allowSceneActivation or priority. A requested load finishes at the
        /// end of its frame even when allowSceneActivation is false, while Unity holds the load at
        /// 0.9 progress until it is set true.
        /// </summary>
        public bool allowSceneActivation { get; set; }
        public int priority { get; set; }
        internal void Complete() { isDone = true; progress = 1; }
    }
}
