// Stand-in for the HOTween tweening library (Holoville.HOTween): HOTween.To moves named fields and properties of
// a target from their values at the tween's start to the given ones over the engine's frames, with delay, ease
// and start/update/complete callbacks, driven by one hidden HOTween component.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Plugins.Core;

namespace Holoville.HOTween
{
    public enum EaseType
    {
        EaseOutQuad,
        EaseOutCubic,
        EaseOutQuint,
        EaseInBack,
        EaseOutBack
    }

    public class TweenDelegate
    {
        public delegate void TweenCallback();
    }

    /// <summary>What a tween does: the properties to move and their end values, ease, delay and callbacks.</summary>
    public class TweenParms
    {
        internal readonly List<KeyValuePair<string, object>> Props = new List<KeyValuePair<string, object>>();
        internal EaseType EaseType = EaseType.EaseOutQuad;
        internal float DelaySeconds;
        internal TweenDelegate.TweenCallback StartCallback, UpdateCallback, CompleteCallback;

        /// <summary>A field or property of the target and the value it goes to (a value or a PlugFloat).</summary>
        public TweenParms Prop(string p_propName, object p_endVal)
        {
            Props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
            return this;
        }

        public TweenParms Ease(EaseType p_easeType) { EaseType = p_easeType; return this; }
        public TweenParms Delay(float p_delay) { DelaySeconds = p_delay; return this; }
        public TweenParms OnStart(TweenDelegate.TweenCallback p_function) { StartCallback = p_function; return this; }
        public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function) { UpdateCallback = p_function; return this; }
        public TweenParms OnComplete(TweenDelegate.TweenCallback p_function) { CompleteCallback = p_function; return this; }
    }

    /// <summary>A running tween.</summary>
    public class Tweener
    {
        class Channel
        {
            public string Name;
            public FieldInfo Field;
            public PropertyInfo Property;
            public Type Type;
            public object Start, End;
        }

        readonly object _target;
        readonly float _duration;
        readonly TweenParms _parms;
        readonly List<Channel> _channels = new List<Channel>();
        float _elapsed;
        /// <summary>
        /// Once set, _paused is never cleared here, so a paused tween stays frozen until it is
        /// killed or completed. HOTween's own Tweener can resume with Play.
        /// </summary>
        bool _started, _paused;
        internal bool Done;

        internal Tweener(object target, float duration, TweenParms parms)
        {
            _target = target;
            _duration = duration;
            _parms = parms;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var prop in parms.Props)
            {
                var c = new Channel { Name = prop.Key };
                c.Property = target.GetType().GetProperty(prop.Key, flags);
                if (c.Property == null || !c.Property.CanRead || !c.Property.CanWrite)
                {
                    c.Property = null;
                    c.Field = target.GetType().GetField(prop.Key, flags);
                }
                c.Type = c.Property != null ? c.Property.PropertyType : c.Field != null ? c.Field.FieldType : null;
                var end = prop.Value is PlugFloat ? ((PlugFloat)prop.Value).EndValue : prop.Value;
                if (c.Type == null || !Interpolable(c.Type))
                {
                    Debug.LogWarning("HOTween: " + target.GetType().Name + " has no tweenable field or property '" + prop.Key + "'");
                    continue;
                }
                try { c.End = Convert(end, c.Type); }
                catch (Exception)
                {
                    Debug.LogWarning("HOTween: the end value of '" + prop.Key + "' is not a " + c.Type.Name);
                    continue;
                }
                _channels.Add(c);
            }
        }

        /// <summary>Stops the tween where it is, until it is played again.</summary>
        public void Pause() { _paused = true; }

        /// <summary>Ends the tween where it is, with no more callbacks.</summary>
        public void Kill() { Done = true; }

        /// <summary>Moves the tween to its end now and raises its completion.</summary>
        public void Complete()
        {
            if (Done || TargetGone()) { Done = true; return; }
            if (!_started) Begin();
            _elapsed = _parms.DelaySeconds + _duration;
            Apply(1f);
            Finish();
        }

        bool TargetGone()
        {
            var uo = _target as UnityEngine.Object;
            return !ReferenceEquals(uo, null) && uo == null;
        }

        internal void Advance(float deltaTime)
        {
            if (Done || _paused) return;
            if (TargetGone()) { Done = true; return; }
            _elapsed += deltaTime;
            if (_elapsed < _parms.DelaySeconds) return;
            if (!_started) Begin();
            if (Done) return;
            var t = _duration <= 0 ? 1f : Math.Min(1f, (_elapsed - _parms.DelaySeconds) / _duration);
            Apply(Ease(_parms.EaseType, t));
            Call(_parms.UpdateCallback);
            if (t >= 1f && !Done) Finish();
        }

        void Begin()
        {
            _started = true;
            Call(_parms.StartCallback);
            foreach (var c in _channels) c.Start = Get(c);
        }

        void Finish()
        {
            Done = true;
            Call(_parms.CompleteCallback);
        }

        void Apply(float k)
        {
            if (TargetGone()) { Done = true; return; }
            foreach (var c in _channels)
            {
                try
                {
                    var value = Interpolate(c.Type, c.Start, c.End, k);
                    if (c.Property != null) c.Property.SetValue(_target, value, null);
                    else c.Field.SetValue(_target, value);
                }
                catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
            }
        }

        object Get(Channel c)
        {
            try { return c.Property != null ? c.Property.GetValue(_target, null) : c.Field.GetValue(_target); }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return c.End;
            }
        }

        static void Call(TweenDelegate.TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static bool Interpolable(Type t)
        {
            return t == typeof(float) || t == typeof(double) || t == typeof(int) || t == typeof(Vector2) || t == typeof(Vector3)
                   || t == typeof(Vector4) || t == typeof(Color) || t == typeof(Quaternion);
        }

        static object Convert(object value, Type type)
        {
            if (value != null && value.GetType() == type) return value;
            if (type == typeof(float) || type == typeof(double) || type == typeof(int))
            {
                var d = System.Convert.ToDouble(value);
                if (type == typeof(float)) return (float)d;
                if (type == typeof(int)) return (int)Math.Round(d);
                return d;
            }
            throw new InvalidCastException();
        }

        static float Lerp(float a, float b, float k) { return a + (b - a) * k; }

        static object Interpolate(Type type, object start, object end, float k)
        {
            if (type == typeof(float)) return Lerp((float)start, (float)end, k);
            if (type == typeof(double)) { double a = (double)start, b = (double)end; return a + (b - a) * k; }
            if (type == typeof(int)) { int a = (int)start, b = (int)end; return (int)Math.Round(a + (b - a) * (double)k); }
            if (type == typeof(Vector2)) { Vector2 a = (Vector2)start, b = (Vector2)end; return new Vector2(Lerp(a.x, b.x, k), Lerp(a.y, b.y, k)); }
            if (type == typeof(Vector3)) { Vector3 a = (Vector3)start, b = (Vector3)end; return new Vector3(Lerp(a.x, b.x, k), Lerp(a.y, b.y, k), Lerp(a.z, b.z, k)); }
            if (type == typeof(Vector4)) { Vector4 a = (Vector4)start, b = (Vector4)end; return new Vector4(Lerp(a.x, b.x, k), Lerp(a.y, b.y, k), Lerp(a.z, b.z, k), Lerp(a.w, b.w, k)); }
            if (type == typeof(Color)) { Color a = (Color)start, b = (Color)end; return new Color(Lerp(a.r, b.r, k), Lerp(a.g, b.g, k), Lerp(a.b, b.b, k), Lerp(a.a, b.a, k)); }
            return Quaternion.SlerpUnclamped((Quaternion)start, (Quaternion)end, k);
        }

        static float Ease(EaseType ease, float t)
        {
            const float s = 1.70158f;
            float u;
            switch (ease)
            {
                case EaseType.EaseOutCubic: u = t - 1; return u * u * u + 1;
                case EaseType.EaseOutQuint: u = t - 1; return u * u * u * u * u + 1;
                case EaseType.EaseInBack: return t * t * ((s + 1) * t - s);
                case EaseType.EaseOutBack: u = t - 1; return u * u * ((s + 1) * u + s) + 1;
                default: return -t * (t - 2);
            }
        }
    }

    /// <summary>The tween engine: HOTween.To starts a tween; one hidden HOTween object (made on first use, kept
    /// across scene loads) advances every tween each frame by Time.deltaTime.</summary>
    public class HOTween : MonoBehaviour
    {
        static HOTween _driver;
        readonly List<Tweener> _tweens = new List<Tweener>();

        /// <summary>Starts a tween that moves the target's named fields/properties to the given values in
        /// duration seconds (after the delay). A tween whose target is destroyed ends quietly.</summary>
        public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
        {
            var tweener = new Tweener(p_target, p_duration, p_parms);
            Driver._tweens.Add(tweener);
            return tweener;
        }

        static HOTween Driver
        {
            get
            {
                if (_driver == null)
                {
                    var go = new GameObject("HOTween") { hideFlags = HideFlags.HideAndDontSave };
                    DontDestroyOnLoad(go);
                    _driver = go.AddComponent<HOTween>();
                }
                return _driver;
            }
        }

        void Update()
        {
            foreach (var tweener in _tweens.ToArray()) tweener.Advance(Time.deltaTime);
            _tweens.RemoveAll(t => t.Done);
        }
    }
}
