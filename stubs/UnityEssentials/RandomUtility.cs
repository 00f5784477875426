// Stand-in for UnityEssentials' RandomUtility.
using UnityEngine;

namespace UnityEssentials
{
    public static class RandomUtility
    {
        /// True with the given probability (0..1).
        public static bool Probability(float probability) => Random.value < probability;

        /// An index picked in proportion to its weight; weights at or below zero are never picked
        /// unless all are.
        public static int PickRandomWeighted(float[] weights)
        {
            float total = 0;
            foreach (var w in weights)
                if (w > 0) total += w;
            if (total <= 0)
                return Random.Range(0, weights.Length);

            float pick = Random.value * total;
            for (int i = 0; i < weights.Length; i++)
            {
                if (weights[i] <= 0) continue;
                pick -= weights[i];
                if (pick < 0) return i;
            }
            for (int i = weights.Length - 1; i >= 0; i--)
                if (weights[i] > 0) return i;
            return 0;
        }
    }
}
