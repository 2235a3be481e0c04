// Stand-in for the engine's rendering, audio and animation types: they keep the state the game sets and
// reads (materials and shader globals, textures, camera projection, audio volume and play state,
// animation clips with a length and normalizedTime); nothing is drawn or heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool _enabled = true;
        public Material[] sharedMaterials = new Material[0];
        bool _instanced;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        /// <summary>
        /// Visibility here is only the enabled flag plus the object being active in the hierarchy,
        /// unlike Unity, where isVisible is true only while some camera actually renders the
        /// renderer.
        /// </summary>
        public bool isVisible { get { return _enabled && gameObject.activeInHierarchy; } }
        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { sharedMaterial = value; _instanced = true; }
        }
        /// <summary>Per-renderer copies of the shared materials, made on first access, as the engine does.</summary>
        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray();
                    _instanced = true;
                }
                return sharedMaterials;
            }
            set { sharedMaterials = value; _instanced = true; }
        }
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
            }
        }
        public int sortingOrder { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Mesh : Object
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) return;
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, object> _globals = new Dictionary<string, object>();
        /// <summary>
        /// A new Shader carrying the requested name is returned for any name, unlike Unity, which
        /// returns null when no shader of that name is found.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalFloat(string name, float value) { _globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { _globals[name] = value; }
        public static void SetGlobalColor(string name, Color value) { _globals[name] = value; }
        public static float GetGlobalFloat(string name) { object v; return _globals.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public static Vector4 GetGlobalVector(string name) { object v; return _globals.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }
        /// <summary>
        /// The ID is the name string's hash code, unlike Unity, which assigns IDs from its own
        /// property-name table.
        /// </summary>
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var v in source._values) _values[v.Key] = v.Value;
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string name, Color value) { _values[name] = value; }
        public Color GetColor(string name) { object v; return _values.TryGetValue(name, out v) && v is Color ? (Color)v : Color.white; }
        public void SetFloat(string name, float value) { _values[name] = value; }
        public float GetFloat(string name) { object v; return _values.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public void SetVector(string name, Vector4 value) { _values[name] = value; }
        public Vector4 GetVector(string name) { object v; return _values.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }
        public void SetTexture(string name, Texture value) { _values[name] = value; }
        public Texture GetTexture(string name) { object v; return _values.TryGetValue(name, out v) ? v as Texture : null; }
        /// <summary>
        /// Every name counts as a property here, unlike Unity, which answers according to the
        /// properties the material's shader declares.
        /// </summary>
        public bool HasProperty(string name) { return true; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    /// <summary>A texture keeps the encoded image it was loaded from and its size (read from a PNG or
    /// JPEG header); it is never decoded into pixels.</summary>
    public class Texture2D : Texture
    {
        byte[] _encoded = new byte[0];
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            _encoded = data;
            if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (var i = 2; i + 8 < data.Length; )
                {
                    if (data[i] != 0xFF) return false;
                    var marker = data[i + 1];
                    var len = data[i + 2] << 8 | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC2)
                    {
                        height = data[i + 5] << 8 | data[i + 6];
                        width = data[i + 7] << 8 | data[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
        /// <summary>
        /// The bytes given to LoadImage come back unchanged, even when they were a JPEG, unlike
        /// Unity, which encodes the texture's pixels as a new PNG.
        /// </summary>
        public byte[] EncodeToPNG() { return _encoded; }
        public void Apply() { }
        /// <summary>
        /// Pixels are neither stored nor uploaded: SetPixel and Apply do nothing and GetPixel
        /// always gives white, unlike Unity, where written pixels can be read back.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { }
        public Color GetPixel(int x, int y) { return Color.white; }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>A camera with a projection, so the screen/world conversions the game makes are consistent.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public float depth;

        public static Camera main
        {
            get
            {
                var cams = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                // When no enabled camera is tagged MainCamera, this falls back to the first
                // enabled camera, unlike Unity, which then returns null.
                return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : distance * Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var h = HalfHeightAt(p.z);
            var x = (p.x / Screen.width * 2 - 1) * h * aspect;
            var y = (p.y / Screen.height * 2 - 1) * h;
            return transform.TransformPoint(new Vector3(x, y, p.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = transform.InverseTransformPoint(world);
            var h = HalfHeightAt(local.z);
            if (Math.Abs(h) < 1e-6f) return new Vector3(Screen.width / 2f, Screen.height / 2f, local.z);
            return new Vector3((local.x / (h * aspect) + 1) / 2 * Screen.width, (local.y / h + 1) / 2 * Screen.height, local.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            var s = WorldToScreenPoint(world);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            if (orthographic)
            {
                var o = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
                return new Ray(o, transform.forward);
            }
            var far = ScreenToWorldPoint(new Vector3(p.x, p.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
    }

    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / Math.Max(frequency, 1) };
        }
    }

    /// <summary>An audio source keeps its clip, volume and play state; a clip that is not looping stops
    /// playing once its length has passed.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        float _startedAt = -1, _pausedAt = -1;
        public static readonly List<string> Played = new List<string>();

        public bool isPlaying
        {
            get
            {
                if (_startedAt < 0 || _pausedAt >= 0) return false;
                return loop || clip == null || time < clip.length;
            }
        }
        public float time
        {
            get { return _startedAt < 0 ? 0 : ((_pausedAt >= 0 ? _pausedAt : Time.realtimeSinceStartup) - _startedAt) * pitch; }
            set { _startedAt = Time.realtimeSinceStartup - value; }
        }
        public void Play() { _startedAt = Time.realtimeSinceStartup; _pausedAt = -1; if (clip != null) Played.Add(clip.name); }
        /// <summary>
        /// The delay is ignored and playback starts at once, unlike Unity, which begins playing
        /// only after the delay has passed.
        /// </summary>
        public void PlayDelayed(float delay) { Play(); }
        public void Stop() { _startedAt = -1; _pausedAt = -1; }
        public void Pause() { if (_startedAt >= 0 && _pausedAt < 0) _pausedAt = Time.realtimeSinceStartup; }
        public void UnPause() { if (_pausedAt >= 0) { _startedAt += Time.realtimeSinceStartup - _pausedAt; _pausedAt = -1; } }
        public void PlayOneShot(AudioClip c) { if (c != null) Played.Add(c.name); }
        public void PlayOneShot(AudioClip c, float volumeScale) { PlayOneShot(c); }
        /// <summary>No sound is made, so the spectrum is silent.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
        public bool legacy = true;
        public float frameRate = 30;
    }

    public class AnimationState
    {
        internal Animation Owner;
        internal bool Playing;
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float time;
        public float speed = 1f;
        public float weight = 1f;
        public bool enabled { get { return Playing; } set { Playing = value; } }
        public WrapMode wrapMode = WrapMode.Default;
        public int layer;
        public float length { get { return clip == null ? 0 : clip.length; } }
        public float normalizedTime
        {
            get { return length > 0 ? time / length : 0; }
            set { time = value * length; }
        }

        internal void Tick(float dt)
        {
            if (!Playing) return;
            time += dt * speed;
            var mode = wrapMode == WrapMode.Default ? (clip == null ? WrapMode.Once : clip.wrapMode) : wrapMode;
            if (length <= 0) { Playing = mode == WrapMode.Loop || mode == WrapMode.ClampForever; return; }
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong) return;
            if (time >= length || time < 0)
            {
                time = Mathf.Clamp(time, 0, length);
                if (mode != WrapMode.ClampForever) Playing = false;
            }
        }
    }

    /// <summary>Legacy animation: clips by name with a length; playing states advance with the frames.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public AnimationClip[] clips = new AnimationClip[0];
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        internal static readonly List<AnimationState> Running = new List<AnimationState>();

        AnimationState State(string n)
        {
            AnimationState s;
            if (_states.TryGetValue(n, out s)) return s;
            var c = n == (clip == null ? null : clip.name) ? clip : clips.FirstOrDefault(x => x != null && x.name == n);
            if (c == null) return null;
            s = new AnimationState { Owner = this, clip = c, name = n };
            _states[n] = s;
            return s;
        }

        public AnimationState this[string name] { get { return State(name); } }
        public int GetClipCount() { return clips.Length; }
        public AnimationClip GetClip(string name) { var s = State(name); return s == null ? null : s.clip; }
        public void AddClip(AnimationClip c, string newName)
        {
            var copy = c;
            if (c.name != newName) { copy = new AnimationClip { name = newName, length = c.length, wrapMode = c.wrapMode }; }
            clips = clips.Concat(new[] { copy }).ToArray();
            _states.Remove(newName);
        }
        public void RemoveClip(string name) { clips = clips.Where(c => c.name != name).ToArray(); _states.Remove(name); }

        public bool isPlaying { get { return clips.Concat(new[] { clip }).Where(c => c != null).Select(c => State(c.name)).Any(s => s != null && s.Playing); } }
        public bool IsPlaying(string name) { var s = State(name); return s != null && s.Playing; }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
        public bool Play(string name, PlayMode mode)
        {
            var s = State(name);
            if (s == null) return false;
            // Every other state of this Animation is stopped, whatever the layer or the PlayMode
            // argument, unlike Unity, where StopSameLayer leaves states on other layers playing.
            foreach (var other in _states.Values) if (other != s) other.Playing = false;
            if (!s.Playing) s.time = s.speed < 0 ? s.length : 0;
            if (s.time >= s.length && s.speed > 0) s.time = 0;
            s.Playing = true;
            if (!Running.Contains(s)) Running.Add(s);
            return true;
        }
        /// <summary>
        /// No blending is done: both overloads switch straight to the named state, and the fade
        /// length is ignored, unlike Unity, which crossfades over that time.
        /// </summary>
        public void CrossFade(string name) { Play(name); }
        public void CrossFade(string name, float fadeLength) { Play(name); }
        /// <summary>
        /// The animation plays immediately and its own state is returned, unlike Unity, which waits
        /// for the current animations to finish and returns a separate queued copy of the state.
        /// </summary>
        public AnimationState PlayQueued(string name) { Play(name); return State(name); }
        public void Stop() { foreach (var s in _states.Values) { s.Playing = false; s.time = 0; } }
        public void Stop(string name) { var s = State(name); if (s != null) { s.Playing = false; s.time = 0; } }
        public void Rewind() { foreach (var s in _states.Values) s.time = 0; }
        public void Rewind(string name) { var s = State(name); if (s != null) s.time = 0; }
        public void Sample() { }
        public IEnumerator GetEnumerator()
        {
            return clips.Concat(new[] { clip }).Where(c => c != null).Select(c => c.name).Distinct().Select(State).ToList().GetEnumerator();
        }

        /// <summary>Advances every playing state by a frame (called by the loop).</summary>
        internal static void TickAll(float dt)
        {
            foreach (var s in Running.ToArray())
            {
                if (s.Owner._destroyed || !s.Playing) { Running.Remove(s); continue; }
                if (!s.Owner.isActiveAndEnabled) continue;
                s.Tick(dt);
            }
        }
    }

    public class Animator : Behaviour
    {
        public string CurrentState { get; private set; }
        public float speed = 1f;
        /// <summary>
        /// The layer argument is ignored, and SetTrigger, SetBool and SetFloat keep no parameter
        /// values, unlike Unity's Animator, which stores them for its state machine.
        /// </summary>
        public void Play(string stateName) { CurrentState = stateName; }
        public void Play(string stateName, int layer) { CurrentState = stateName; }
        public void SetTrigger(string name) { }
        public void SetBool(string name, bool value) { }
        public void SetFloat(string name, float value) { }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>A curve of keys evaluated with Hermite interpolation between them, clamped at the ends.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
        public int length { get { return keys.Length; } }
        public Keyframe this[int index] { get { return keys[index]; } }
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        public int AddKey(Keyframe key)
        {
            keys = keys.Concat(new[] { key }).OrderBy(k => k.time).ToArray();
            return Array.IndexOf(keys, key);
        }

        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            var last = keys[keys.Length - 1];
            if (t >= last.time) return last.value;
            for (var i = 0; i < keys.Length - 1; i++)
            {
                Keyframe a = keys[i], b = keys[i + 1];
                if (t > b.time) continue;
                var dt = b.time - a.time;
                if (dt <= 0) return b.value;
                var s = (t - a.time) / dt;
                float s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                       + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return last.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            var tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }

    public class Font : Object { }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer keeps its exposed parameters.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        /// <summary>
        /// Any parameter name is accepted, and true is always returned, unlike Unity, which returns
        /// false for a parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return _values.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return _values.Remove(name); }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}

namespace UnityEngine.UI
{
    /// <summary>A UI image keeps its colour (read and tweened through its `color` property).</summary>
    public class Image : MonoBehaviour
    {
        [SerializeField] Color _color = Color.white;
        public Color color { get { return _color; } set { _color = value; } }
    }
}
