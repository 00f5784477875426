// Stand-in for UnityEngine.Playables' graph types (PlayableGraph, Playable, ScriptPlayable<T>, PlayableBehaviour, PlayableAsset, FrameData): a small tree of behaviours driven by the PlayableDirector.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public enum DirectorWrapMode { Hold, Loop, None }

    public struct FrameData
    {
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public PlayState effectivePlayState { get; internal set; }
    }

    internal sealed class PlayableGraphData
    {
        public PlayableDirector director;
        public GameObject owner;
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
    }

    internal sealed class PlayableNode
    {
        public PlayableGraphData graph;
        public PlayableBehaviour behaviour;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public bool playing;
        public double time;

        public Playable Handle => new Playable { node = this };

        public void SetPlaying(bool on, FrameData info)
        {
            if (playing == on) return;
            playing = on;
            info.effectivePlayState = on ? PlayState.Playing : PlayState.Paused;
            if (on) behaviour?.OnBehaviourPlay(Handle, info);
            else behaviour?.OnBehaviourPause(Handle, info);
        }
    }

    public struct PlayableGraph
    {
        internal PlayableGraphData data;

        /// <summary>
        /// The inputCount argument is ignored and no input ports exist; callers append to the
        /// node's inputs list themselves, unlike Unity, where Create reserves that many input ports
        /// to connect to.
        /// </summary>
        internal PlayableNode AddNode(PlayableBehaviour behaviour, int inputCount)
        {
            var n = new PlayableNode { graph = data, behaviour = behaviour };
            data.nodes.Add(n);
            return n;
        }
    }

    public struct Playable
    {
        internal PlayableNode node;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable { node = graph.AddNode(null, inputCount) };
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        internal PlayableNode node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => new ScriptPlayable<T> { node = graph.AddNode(new T(), inputCount) };

        public T GetBehaviour() => node?.behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable { node = playable.node };
    }

    public abstract class PlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        public virtual double duration => double.PositiveInfinity;
    }
}
