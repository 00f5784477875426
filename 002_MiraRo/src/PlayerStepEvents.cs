/*
 * Caches this GameObject's Animator in Awake and provides a handler for animation step events.
 */
using UnityEngine;

namespace MiraRo
{
    public class PlayerStepEvents : MonoBehaviour
    {
        Animator animator;

        void Awake()
        {
            animator = GetComponent<Animator>();
        }

        public void OnStep(AnimationEvent e)
        {

        }
    }
}
