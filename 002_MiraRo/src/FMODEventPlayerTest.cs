/*
 * Test component whose inspector buttons play event1, event2 or the string path event3 through the
 * AudioEmitter on the same GameObject, passing stopPrevious along.
 */
using FMODUnity;
using UnityEssentials;
using UnityEngine;

namespace MiraRo
{
    public class FMODEventPlayerTest : MonoBehaviour
    {
        [SerializeField] private EventReference event1, event2;
        [SerializeField] private string event3;
        [SerializeField] private bool stopPrevious;

        [Button(nameof(PlayEvent1), nameof(PlayEvent2), nameof(PlayEvent3))]
        [SerializeField] private Null _;

        private AudioEmitter emitter;

        private void Awake()
        {
            // Every Play call depends on this lookup, so Awake must have run and an AudioEmitter
            // must be present.
            emitter = GetComponent<AudioEmitter>();
        }

        public void PlayEvent1() => emitter.Play(event1, stopPrevious);
        public void PlayEvent2() => emitter.Play(event2, stopPrevious);
        public void PlayEvent3() => emitter.Play(event3, stopPrevious);
    }
}
