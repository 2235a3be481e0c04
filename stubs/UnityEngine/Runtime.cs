// Stand-in for UnityEngine's runtime services as the game calls them: Time, Application (scene loading,
// persistentDataPath, version, log events), Screen, Input (state the host sets), the device keyboard, Debug,
// Resources (data files under the game's Resources folder and registered asset builders), WWW over real HTTP
// and file:// with a host map, SystemInfo, the attributes and the small enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Equals deltaTime here, whereas Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        /// <summary>
        /// Reads back deltaTime and drops any set value, whereas Unity keeps a fixed step that
        /// scripts can set.
        /// </summary>
        public static float fixedDeltaTime { get { return deltaTime; } set { } }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Grows only by the frame times given to Advance, not by wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - _levelLoadTime; } }
        public static int frameCount { get { return EngineLoop.FrameCount; } }
        static float _levelLoadTime;

        internal static void Advance(float frameTime)
        {
            unscaledDeltaTime = frameTime;
            deltaTime = frameTime * timeScale;
            time += deltaTime;
            unscaledTime += frameTime;
            realtimeSinceStartup += frameTime;
        }
        internal static void OnLevelLoaded() { _levelLoadTime = time; }
        internal static void ResetClock() { time = unscaledTime = realtimeSinceStartup = deltaTime = unscaledDeltaTime = _levelLoadTime = 0; timeScale = 1; }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { Android = 11, IPhonePlayer = 8, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>Setting: the folder of saves and caches (the device's persistent data folder).</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(EngineLoop.DataPath); return EngineLoop.DataPath; }
        }
        public static string dataPath { get { return EngineLoop.ResourcesPath; } }
        public static string version { get { return EngineLoop.Version; } }
        /// <summary>
        /// The platform, editor and mobile flags are fixed values here, whereas Unity reports the
        /// running device.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return true; } }
        /// <summary>
        /// Always reports a local network, where Unity reflects the device's real connection.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }

        public static int loadedLevel { get { return EngineLoop.LoadedLevel; } }
        public static string loadedLevelName { get { return EngineLoop.LoadedLevelName; } }
        public static void LoadLevel(string name) { EngineLoop.RequestLoad(name, null); }
        public static void LoadLevel(int index) { EngineLoop.RequestLoad(EngineLoop.SceneName(index), null); }
        public static AsyncOperation LoadLevelAsync(string name) { var op = new AsyncOperation(); EngineLoop.RequestLoad(name, op); return op; }
        public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(EngineLoop.SceneName(index)); }

        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// Nothing is opened; the address is only recorded in OpenedUrls and logged.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("[Application] OpenURL " + url); }
        public static void Quit() { EngineLoop.Quit(); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Write(message, LogType.Log, ""); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(message, LogType.Warning, ""); }
        public static void LogError(object message) { Write(message, LogType.Error, Environment.StackTrace); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception e) { Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace ?? ""); }
        /// <summary>
        /// The draw calls do nothing here.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawRay(Vector3 a, Vector3 d) { }
        public static void DrawRay(Vector3 a, Vector3 d, Color c) { }

        static void Write(object message, LogType type, string stackTrace)
        {
            var text = message == null ? "Null" : message.ToString();
            var line = (type == LogType.Log ? "" : "[" + type + "] ") + text;
            EngineLoop.Log.Add(line);
            if (EngineLoop.Log.Count > 5000) EngineLoop.Log.RemoveRange(0, 1000);
            if (EngineLoop.EchoLog) Console.WriteLine(type == LogType.Exception ? line + Environment.NewLine + stackTrace : line);
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
        /// <summary>
        /// A fixed portrait screen size and density, not the real display as in Unity.
        /// </summary>
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
        public static float dpi { get { return 320; } }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "StandIn Device"; } }
        /// <summary>A stable id of this data folder, as a device's id is stable.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(EngineLoop.DataPath)))).Replace("-", "").ToLowerInvariant();
            }
        }
        public static string operatingSystem { get { return "Android OS (stand-in)"; } }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        static readonly Queue<Action> _pending = new Queue<Action>();
        static bool _mouseHeld, _mouseDown, _mouseUp;

        public static Vector3 mousePosition { get; private set; }
        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
        /// <summary>
        /// Only button 0 is modelled, so other buttons always read false, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && _mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && _mouseUp; }
        public static bool anyKeyDown { get { return _down.Count > 0 || _mouseDown; } }
        /// <summary>
        /// Always zero, so drags and taps from the host reach game code only through the mouse
        /// calls.
        /// </summary>
        public static int touchCount { get { return 0; } }

        /// <summary>Host: the key goes down on the next frame and up on the frame after.</summary>
        public static void PressKey(KeyCode key)
        {
            _pending.Enqueue(() => { _held.Add(key); _down.Add(key); });
            _pending.Enqueue(() => { _held.Remove(key); _up.Add(key); });
        }

        /// <summary>Host: a mouse (or finger) drag from one screen point to another over three frames.</summary>
        public static void Drag(Vector2 from, Vector2 to)
        {
            _pending.Enqueue(() => { mousePosition = from; _mouseHeld = true; _mouseDown = true; });
            _pending.Enqueue(() => { mousePosition = (from + to) / 2; });
            _pending.Enqueue(() => { mousePosition = to; _mouseHeld = false; _mouseUp = true; });
        }

        /// <summary>Host: a tap at a screen point (down, then up on the next frame).</summary>
        public static void Tap(Vector2 at) { Drag(at, at); }

        public static bool Busy { get { return _pending.Count > 0; } }

        internal static void BeginFrame() { if (_pending.Count > 0) _pending.Dequeue()(); }
        internal static void EndFrame() { _down.Clear(); _up.Clear(); _mouseDown = _mouseUp = false; }
        internal static void ResetState() { _held.Clear(); _down.Clear(); _up.Clear(); _pending.Clear(); _mouseHeld = _mouseDown = _mouseUp = false; mousePosition = Vector3.zero; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, Mouse0 = 323, Menu = 319
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

    /// <summary>The immediate-mode GUI event; the stand-in never raises one.</summary>
    public class Event
    {
        /// <summary>
        /// A fresh Layout event on each read, whereas Unity gives null outside OnGUI.
        /// </summary>
        public static Event current { get { return new Event(); } }
        public EventType type { get { return EventType.Layout; } }
        public bool isKey { get { return false; } }
        public KeyCode keyCode { get { return KeyCode.None; } }
        public char character { get { return '\0'; } }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    /// <summary>The device keyboard: it opens with the given text and stays open until the host types
    /// (Type), then it is done with that text.</summary>
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard _open;
        public string text { get; set; }
        public bool done { get; private set; }
        public bool active { get; set; }
        public static bool isSupported { get { return true; } }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type = TouchScreenKeyboardType.Default)
        {
            return _open = new TouchScreenKeyboard { text = text ?? "", active = true };
        }

        /// <summary>Host: the player types this text on the open keyboard and presses done; false when none is open.</summary>
        public static bool Type(string text)
        {
            if (_open == null || !_open.active || _open.done) return false;
            _open.text = text;
            _open.done = true;
            return true;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
        public byte[] bytes { get { return _bytes; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] TextExtensions = { ".txt", ".bytes", ".csv", ".json", ".xml", ".html", ".htm", ".yaml" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            var asset = EngineLoop.Asset(path);
            if (asset != null) return type.IsInstanceOfType(asset) ? asset : null;
            var dir = Path.Combine(EngineLoop.ResourcesPath, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
            return file == null ? null : LoadFile(file, path, type);
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type type)
        {
            var found = new List<Object>();
            var prefix = path.TrimEnd('/') + "/";
            foreach (var p in EngineLoop.AssetPaths.Where(p => p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToArray())
            {
                var asset = EngineLoop.Asset(p);
                if (type.IsInstanceOfType(asset)) found.Add(asset);
            }
            var dir = Path.Combine(EngineLoop.ResourcesPath, path);
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f))
                {
                    var rel = Path.GetRelativePath(EngineLoop.ResourcesPath, file).Replace('\\', '/');
                    var o = LoadFile(file, rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), type);
                    if (o != null) found.Add(o);
                }
            }
            return found.ToArray();
        }

        static Object LoadFile(string file, string path, Type type)
        {
            var key = path + "|" + type.FullName;
            Object o;
            if (_loaded.TryGetValue(key, out o) && o != null) return o;
            var ext = Path.GetExtension(file).ToLowerInvariant();
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject) && ext == ".json")
            {
                var so = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(File.ReadAllText(file), so);
                o = so;
            }
            else if ((type == typeof(Object) || type == typeof(TextAsset)) && TextExtensions.Contains(ext))
                o = new TextAsset(File.ReadAllBytes(file));
            // Only JSON for a ScriptableObject subtype, and the listed text extensions for Object
            // or TextAsset, load. Other files, such as images or audio, give null where Unity
            // would load them.
            if (o == null) return null;
            o.name = Path.GetFileName(path);
            _loaded[key] = o;
            return o;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return EngineLoop.FindObjects(typeof(T), true).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfTypeAll(Type type) { return EngineLoop.FindObjects(type, true).ToArray(); }
        /// <summary>
        /// Completes at once and frees nothing; loaded files stay cached in _loaded.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    /// <summary>An HTTP or file:// request, done when it is made (the stand-in's frames are instants).
    /// Hosts listed in EngineLoop.HostMap (or "*") are sent to the address they map to.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        byte[] _bytes = new byte[0];
        Texture2D _texture;

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public Dictionary<string, string> responseHeaders { get; private set; }
        public byte[] bytes { get { return _bytes; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
        public Texture2D texture
        {
            get
            {
                if (_texture == null) { _texture = new Texture2D(2, 2); _texture.LoadImage(_bytes); }
                return _texture;
            }
        }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>();
            try { Fetch(url, postData, headers); }
            catch (Exception e) { error = e is OperationCanceledException ? "Request timeout" : e.Message; }
        }

        void Fetch(string address, byte[] postData, Dictionary<string, string> headers)
        {
            Uri uri;
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri)) { error = "Malformed URL"; return; }
            if (uri.IsFile)
            {
                _bytes = File.ReadAllBytes(uri.LocalPath);
                return;
            }
            var mapped = EngineLoop.MapHost(uri);
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, mapped);
            request.Headers.Host = uri.IsDefaultPort ? uri.Host : uri.Authority;
            HttpContent content = null;
            if (postData != null) content = request.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && content != null)
                    {
                        content.Headers.Remove(h.Key);
                        content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
            using (var response = Client.SendAsync(request).GetAwaiter().GetResult())
            {
                _bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                foreach (var h in response.Headers.Concat(response.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
        }

        public void Dispose() { }
        /// <summary>
        /// Spaces become %20 here, whereas Unity's EscapeURL gives a plus sign.
        /// </summary>
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) { _fields.Add(new KeyValuePair<string, string>(name, value)); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }
        public byte[] data
        {
            get { return System.Text.Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    /// <summary>
    /// These attributes keep none of their arguments, whereas in Unity they shape the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    /// <summary>Java calls on the device: there is no Java here, so each call is logged and answers default.</summary>
    public class AndroidJavaObject : IDisposable
    {
        readonly string _className;
        public AndroidJavaObject(string className, params object[] args) { _className = className; }
        public T Call<T>(string methodName, params object[] args) { Log(methodName, args); return Default<T>(); }
        public void Call(string methodName, params object[] args) { Log(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { Log(methodName, args); return Default<T>(); }
        public void CallStatic(string methodName, params object[] args) { Log(methodName, args); }
        public T Get<T>(string fieldName) { return Default<T>(); }
        public T GetStatic<T>(string fieldName) { return Default<T>(); }
        public void Dispose() { }
        void Log(string method, object[] args)
        {
            Debug.Log("[Java] " + _className + "." + method + "(" + string.Join(", ", args.Select(a => a == null ? "null" : a is AndroidJavaObject ? ((AndroidJavaObject)a)._className : a.ToString())) + ")");
        }
        static T Default<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("result") : default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
