/*
 * Holds three 0-to-1 weights for a hand pose and offers two ways to blend a pair of settings field
 * by field.
 */
using UnityEngine;

namespace MiraRo.Animation.Characters
{
    [System.Serializable]
    public struct HandPoseSettings
    {
        [Range(0, 1)]
        public float poseWeight;
        [Range(0, 1)]
        public float stretchWeight;
        [Range(0, 1)]
        public float pointWeight;

        public static HandPoseSettings Lerp(HandPoseSettings a, HandPoseSettings b, float t)
        {
            return new HandPoseSettings()
            {
                poseWeight = Mathf.Lerp(a.poseWeight, b.poseWeight, t),
                stretchWeight = Mathf.Lerp(a.stretchWeight, b.stretchWeight, t),
                pointWeight = Mathf.Lerp(a.pointWeight, b.pointWeight, t),
            };
        }

        public static HandPoseSettings LerpAdditive(HandPoseSettings a, HandPoseSettings b, float t)
        {
            // Remaps t by both pose weights before lerping. With a at pose 0 and b at pose 1, t of
            // 1 stays 1; with both poses at 1, t of 0.5 stays 0.5. Pose weights below 1 pull t
            // toward 0.5.
            t = (b.poseWeight * t - a.poseWeight * (1 - t)) / 2f + 0.5f;
            return new HandPoseSettings()
            {
                poseWeight = Mathf.Lerp(a.poseWeight, b.poseWeight, t),
                stretchWeight = Mathf.Lerp(a.stretchWeight, b.stretchWeight, t),
                pointWeight = Mathf.Lerp(a.pointWeight, b.pointWeight, t),
            };
        }
    }
}
