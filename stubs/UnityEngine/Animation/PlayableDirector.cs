// Stand-in for UnityEngine.Playables' PlayableDirector: plays its PlayableAsset over game time (after Update each frame) and drives the asset's playables.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.Playables
{
    public class PlayableDirector : MonoBehaviour
    {
        private static readonly List<PlayableDirector> directors = new List<PlayableDirector>();

        [SerializeField] private PlayableAsset m_PlayableAsset;
        public bool playOnAwake = true;
        public DirectorWrapMode extrapolationMode = DirectorWrapMode.None;

        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private PlayableGraphData graph;
        private PlayableNode root;
        private bool pendingPlay;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get => m_PlayableAsset; set => m_PlayableAsset = value; }
        public double time { get; set; }
        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0;
        public PlayState state { get; private set; } = PlayState.Paused;

        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;
        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var v) ? v : null;

        private void Awake()
        {
            directors.Add(this);
            // Played from the first frame's animation step, so the host may still assign the asset after adding the component.
            pendingPlay = playOnAwake;
        }

        private void OnDestroy()
        {
            Stop();
            directors.Remove(this);
        }

        public void Play()
        {
            pendingPlay = false;
            if (m_PlayableAsset == null || state == PlayState.Playing) return;
            if (graph == null)
            {
                graph = new PlayableGraphData { director = this, owner = gameObject };
                root = m_PlayableAsset.CreatePlayable(new PlayableGraph { data = graph }, gameObject).node;
                foreach (var n in graph.nodes.ToArray()) n.behaviour?.OnGraphStart(n.Handle);
            }
            state = PlayState.Playing;
            root?.SetPlaying(true, new FrameData { weight = 1f });
            played?.Invoke(this);
            Evaluate(0f);
        }

        public void Stop()
        {
            pendingPlay = false;
            bool had = graph != null;
            if (had)
            {
                var g = graph;
                var info = new FrameData { weight = 1f };
                foreach (var n in g.nodes.ToArray()) n.SetPlaying(false, info);
                foreach (var n in g.nodes.ToArray()) n.behaviour?.OnGraphStop(n.Handle);
                graph = null;
                root = null;
            }
            state = PlayState.Paused;
            time = 0;
            if (had) stopped?.Invoke(this);
        }

        private void Evaluate(float deltaTime)
        {
            if (root == null) return;
            root.time = time;
            var info = new FrameData { deltaTime = deltaTime, weight = 1f, effectivePlayState = state };
            // Only the root behaviour gets PrepareFrame and ProcessFrame, with null player data,
            // and only the root is set playing in Play; inputs are reached only if that behaviour
            // forwards to them, unlike Unity, whose graph evaluation itself visits the connected
            // inputs.
            root.behaviour?.PrepareFrame(root.Handle, info);
            root.behaviour?.ProcessFrame(root.Handle, info, null);
        }

        private void Advance(float deltaTime)
        {
            time += deltaTime;
            double end = duration;
            if (time >= end)
            {
                if (extrapolationMode == DirectorWrapMode.None) { Stop(); return; }
                time = extrapolationMode == DirectorWrapMode.Loop && end > 0 ? time % end : end;
            }
            Evaluate(deltaTime);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void InitStandIn()
        {
            directors.Clear();
            EngineRuntime.AfterUpdate += () =>
            {
                foreach (var d in directors.ToArray())
                {
                    if (!d || !d.isActiveAndEnabled) continue;
                    if (d.pendingPlay) d.Play();
                    else if (d.state == PlayState.Playing) d.Advance(Time.deltaTime);
                }
            };
        }
    }
}
