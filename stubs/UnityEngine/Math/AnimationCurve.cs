// Stand-in for the Unity engine: AnimationCurve, a Hermite curve through keys with smooth automatic
// tangents, held at its end values outside the keys. Headless; no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationCurve
    {
        struct Key
        {
            public float time, value, inTangent, outTangent;
        }

        readonly List<Key> keys = new List<Key>();

        public AnimationCurve() { }

        /// <summary>
        /// Adds a key and smooths the tangents. Returns its index, or -1 when a key at that time already exists.
        /// </summary>
        public int AddKey(float time, float value)
        {
            int index = 0;
            while (index < keys.Count && keys[index].time < time) index++;
            if (index < keys.Count && keys[index].time == time) return -1;
            keys.Insert(index, new Key { time = time, value = value });
            SmoothTangents();
            return index;
        }

        // End keys point at their neighbour; inner keys take the mean of the slopes on either side.
        void SmoothTangents()
        {
            int n = keys.Count;
            for (int i = 0; i < n; i++)
            {
                Key k = keys[i];
                float slope;
                if (n < 2) slope = 0f;
                else if (i == 0) slope = Slope(keys[0], keys[1]);
                else if (i == n - 1) slope = Slope(keys[n - 2], keys[n - 1]);
                else slope = 0.5f * (Slope(keys[i - 1], k) + Slope(k, keys[i + 1]));
                k.inTangent = k.outTangent = slope;
                keys[i] = k;
            }
        }

        static float Slope(Key a, Key b) => (b.value - a.value) / (b.time - a.time);

        /// <summary>The curve's value at time (the first or last key's value outside the keys; 0 with no keys).</summary>
        public float Evaluate(float time)
        {
            int n = keys.Count;
            if (n == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[n - 1].time) return keys[n - 1].value;

            int i = 1;
            while (keys[i].time < time) i++;
            Key a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            float s = (time - a.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }
}
