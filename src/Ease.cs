using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// Shared easing curves.
    /// </summary>
    public static class Ease
    {
        public static float OutBack(float t, float overshoot = 1.4f)
        {
            t = Mathf.Clamp01(t) - 1f;
            // With the default overshoot of 1.4 the curve goes past 1 before it settles, for
            // example at t 0.8 it gives about 1.05.
            return 1f + (overshoot + 1f) * t * t * t + overshoot * t * t;
        }

        /// <summary>Smoothstep: out and back in, with no sharpness in either.</summary>
        public static float InOut(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

    }
}
