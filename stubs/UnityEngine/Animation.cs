// Stand-in for UnityEngine's legacy animation (Unity 4 engine): Animation, AnimationState, AnimationClip keep clips and play state; clip time runs with Time.time (a non-looping clip ends after its length), nothing is posed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>
        /// Every clip lasts one second here; Unity reports the clip's own length.
        /// </summary>
        public float length { get; } = 1f;
        public WrapMode wrapMode { get; }
    }


    public sealed class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip, Animation owner) { this.name = name; this.clip = clip; m_Owner = owner; }
        readonly Animation m_Owner;
        bool m_Enabled;
        float m_Time, m_Since, m_Speed = 1f;   // time = m_Time + (Time.time - m_Since) * speed while enabled
        public string name { get; set; }
        public AnimationClip clip { get; }
        public float weight { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        bool Loops
        {
            get
            {
                WrapMode w = wrapMode != WrapMode.Default ? wrapMode : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : m_Owner.wrapMode;
                return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever;
            }
        }
        internal bool Finished => m_Enabled && !enabled;
        float Raw => m_Enabled ? m_Time + (Time.time - m_Since) * m_Speed : m_Time;
        public bool enabled
        {
            get => m_Enabled && (Loops || m_Speed == 0f || (m_Speed > 0f ? Raw < length : Raw > 0f));
            set { m_Time = time; m_Since = Time.time; m_Enabled = value; }
        }
        public float time
        {
            get { float t = Raw; return Loops ? t : Mathf.Clamp(t, 0f, length); }
            set { m_Time = value; m_Since = Time.time; }
        }
        public float speed { get => m_Speed; set { m_Time = Raw; m_Since = Time.time; m_Speed = value; } }
        public float length => clip != null ? clip.length : 0f;
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
        public float normalizedSpeed { get => length > 0f ? speed / length : 0f; set => speed = value * length; }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; }

        public AnimationState this[string name] => m_States.Find(s => s.name == name);
        public bool isPlaying => m_States.Exists(s => s.enabled);
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_States.Add(new AnimationState(newName, clip, this));
        }
        public void RemoveClip(string clipName) => m_States.RemoveAll(s => s.name == clipName);
        public void RemoveClip(AnimationClip clip) => m_States.RemoveAll(s => s.clip == clip);
        public AnimationClip GetClip(string name) => this[name]?.clip;

        AnimationState StateFor(string name)
        {
            if (name == null) return clip != null ? (this[clip.name] ?? AddDefault()) : null;
            return this[name];
        }
        AnimationState AddDefault() { var s = new AnimationState(clip.name, clip, this); m_States.Add(s); return s; }

        public bool Play() => Play(null, PlayMode.StopSameLayer);
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = StateFor(animation);
            if (s == null) return false;
            foreach (AnimationState o in m_States) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.enabled = false;
            if (s.Finished) s.time = s.speed < 0f ? s.length : 0f;   // a clip that ran out starts again; a playing one goes on
            s.enabled = true; s.weight = 1f;
            return true;
        }
        public void CrossFade(string animation) => Play(animation);
        /// <summary>
        /// The fade length is ignored: play starts at once at full weight, where Unity fades in
        /// over that time.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            AnimationState s = this[animation];
            if (s != null) { s.enabled = true; s.weight = targetWeight; }
        }
        public void Stop() { foreach (AnimationState s in m_States) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (AnimationState s in m_States) s.time = 0f; }
        /// <summary>
        /// Poses nothing, where Unity applies the current state of every enabled clip at once.
        /// </summary>
        public void Sample() { }

        public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();
    }
}
