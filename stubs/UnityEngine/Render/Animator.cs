// Stand-in for the Unity engine: Animator. Parameters are kept and read back; Play/CrossFade record the
// state per layer. No animation is evaluated. Headless; no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What an Animator layer was last told to play.</summary>
    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float normalized;
        public int shortNameHash => hash;
        public int fullPathHash => hash;
        public float normalizedTime => normalized;
        public bool IsName(string name) => Animator.StringToHash(name) == hash;
    }

    public class Animator : Behaviour
    {
        // Replaced on every change (never edited in place), so a copied component does not share edits.
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, int> ints = new Dictionary<int, int>();
        Dictionary<int, bool> bools = new Dictionary<int, bool>(); // bools and triggers
        Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        /// <summary>CRC-32 of the name (stable across runs).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        static Dictionary<int, T> With<T>(Dictionary<int, T> d, int id, T value) => new Dictionary<int, T>(d) { [id] = value };

        public void SetFloat(int id, float value) => floats = With(floats, id, value);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);

        /// <summary>Moves the value toward the target by deltaTime/dampTime of the gap (all of it when dampTime is 0).</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float cur = GetFloat(id);
            float k = dampTime <= 0f ? 1f : System.Math.Clamp(deltaTime / dampTime, 0f, 1f);
            SetFloat(id, cur + (value - cur) * k);
        }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));

        public void SetInteger(int id, int value) => ints = With(ints, id, value);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public int GetInteger(int id) => ints.TryGetValue(id, out var v) ? v : 0;
        public int GetInteger(string name) => GetInteger(StringToHash(name));

        public void SetBool(int id, bool value) => bools = With(bools, id, value);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
        public bool GetBool(string name) => GetBool(StringToHash(name));

        /// <summary>A trigger stays set (GetBool reads it) until ResetTrigger; nothing consumes it here.</summary>
        public void SetTrigger(int id) => SetBool(id, true);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => SetBool(id, false);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            float t = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            states = With(states, layer < 0 ? 0 : layer, new AnimatorStateInfo { hash = stateNameHash, normalized = t });
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration) => CrossFade(StringToHash(stateName), normalizedTransitionDuration, -1);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => CrossFade(StringToHash(stateName), normalizedTransitionDuration, layer);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) => CrossFade(stateHashName, normalizedTransitionDuration, -1);
        /// <summary>Recorded at once as the layer's state (no blend is simulated).</summary>
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer) => Play(stateHashName, layer, 0f);

        /// <summary>The state last given to Play/CrossFade on that layer (hash 0 if none).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            states.TryGetValue(layerIndex, out var s) ? s : default;
    }
}
