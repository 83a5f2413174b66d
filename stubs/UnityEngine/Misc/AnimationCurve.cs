// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine): keys sorted by time; Evaluate interpolates
// linearly between neighbouring keys and clamps outside them (tangents are kept but not used).
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] _keys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get => (Keyframe[])_keys.Clone();
            set => _keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
        }

        public int length => _keys.Length;

        public Keyframe this[int index] => _keys[index];

        /// <summary>
        /// Keys (0,0) and (1,10) give 2.5 at time 0.25 here, while Unity follows the flat (zero)
        /// tangents and gives about 1.56.
        /// </summary>
        public float Evaluate(float time)
        {
            var k = _keys;
            if (k.Length == 0)
            {
                return 0f;
            }
            if (time <= k[0].time)
            {
                return k[0].value;
            }
            for (int i = 1; i < k.Length; i++)
            {
                if (time <= k[i].time)
                {
                    float span = k[i].time - k[i - 1].time;
                    float s = span > 0 ? (time - k[i - 1].time) / span : 1f;
                    return k[i - 1].value + (k[i].value - k[i - 1].value) * s;
                }
            }
            return k[k.Length - 1].value;
        }
    }
}
