/*
 * Passes step calls to the PlayerHeadAnimatorModule on this object or a parent, treating a
 * positive int argument as running.
 */
using MiraRo.Players;

using UnityEngine;

namespace MiraRo.Players
{
    public class HeadAnimationEventHandler : MonoBehaviour
    {
        PlayerHeadAnimatorModule headAnim;

        private void Awake()
        {
            headAnim = GetComponentInParent<PlayerHeadAnimatorModule>();
        }

        public void OnStep(int running)
        {
            if (headAnim)
                headAnim.OnStep(running > 0);
        }
    }
}
