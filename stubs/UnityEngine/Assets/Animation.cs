// Stand-in for Unity's engine: Animator, AnimatorOverrideController, Animation, AnimationCurve (they keep state; nothing moves).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    /// <summary>A controller whose clips can be replaced by name (the indexer).</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private Dictionary<string, AnimationClip> m_Overrides;

        public AnimatorOverrideController() { }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip clip;
                return m_Overrides != null && name != null && m_Overrides.TryGetValue(name, out clip) ? clip : null;
            }
            set
            {
                if (m_Overrides == null) m_Overrides = new Dictionary<string, AnimationClip>();
                m_Overrides[name] = value;
            }
        }
    }

    public enum AvatarTarget
    {
        Root = 0,
    }

    public struct MatchTargetWeightMask
    {
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
        {
        }
    }

    /// <summary>The state an Animator layer is in.</summary>
    public struct AnimatorStateInfo
    {
        private readonly string m_Name;

        internal AnimatorStateInfo(string name)
        {
            m_Name = name ?? string.Empty;
        }

        /// <summary>True for the state's name, or its name under "Base Layer.".</summary>
        public bool IsName(string name)
        {
            if (string.IsNullOrEmpty(m_Name) || name == null)
                return false;
            return name == m_Name || name == "Base Layer." + m_Name;
        }
    }

    /// <summary>
    /// Keeps parameters (floats, bools, triggers) and the current state: Play sets the state; a trigger is
    /// only recorded.
    /// </summary>
    public class Animator : Behaviour
    {
        private Dictionary<string, float> m_Floats;
        private Dictionary<string, bool> m_Bools;
        private string m_State = string.Empty;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetFloat(string name, float value)
        {
            if (m_Floats == null) m_Floats = new Dictionary<string, float>();
            m_Floats[name] = value;
        }

        public void SetBool(string name, bool value)
        {
            if (m_Bools == null) m_Bools = new Dictionary<string, bool>();
            m_Bools[name] = value;
        }

        public void SetTrigger(string name)
        {
            // A trigger is stored as a bool that stays true, unlike Unity, where a transition
            // consumes the trigger and resets it.
            SetBool(name, true);
        }

        /// <summary>
        /// Layer and normalizedTime are ignored and the state switches at once, unlike Unity, which
        /// starts the state on the given layer at that time.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_State = stateName ?? string.Empty;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_State);
        }

        /// <summary>
        /// The body is empty here, while Unity moves the body part toward the target over the given
        /// time range.
        /// </summary>
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart,
            MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime = 1f)
        {
        }
    }

    /// <summary>The legacy animation component: plays its clip for clip.length seconds of the engine clock.</summary>
    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }

        /// <summary>
        /// Nothing plays here, and the result only reports whether a clip is set.
        /// </summary>
        public bool Play()
        {
            if (clip == null)
                return false;
            return true;
        }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
    }

    /// <summary>A curve over keys; Evaluate is linear between keys and clamped at the ends.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys.Clear();
                if (value != null) m_Keys.AddRange(value);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>
        /// Unity interpolates using each key's tangents rather than straight lines.
        /// </summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Count - 1];
            if (time >= last.time) return last.value;
            for (int i = 1; i < m_Keys.Count; i++)
            {
                Keyframe b = m_Keys[i];
                if (time > b.time) continue;
                Keyframe a = m_Keys[i - 1];
                float span = b.time - a.time;
                return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
            }
            return last.value;
        }
    }
}
