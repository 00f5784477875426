// Stand-in for Unity's Timeline package (TimelineAsset, TrackAsset, TimelineClip, TrackClipType): tracks of clips whose playables play while the director's time is inside them.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
    }

    public class TimelineClip
    {
        public double start;
        public double duration;
        public Object asset;
        public string displayName;
        public double end => start + duration;
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => clips;

        // The new clip follows the last one and lasts its asset's duration (5 s when that is unbounded).
        public TimelineClip CreateClip<T>() where T : ScriptableObject, new()
        {
            var asset = ScriptableObject.CreateInstance<T>();
            double d = asset is PlayableAsset pa && !double.IsInfinity(pa.duration) ? pa.duration : 5.0;
            double start = 0;
            foreach (var c in clips) start = Math.Max(start, c.end);
            var clip = new TimelineClip { start = start, duration = d, asset = asset, displayName = typeof(T).Name };
            clips.Add(clip);
            return clip;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        public sealed override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => default;

        public override double duration
        {
            get
            {
                double end = 0;
                foreach (var c in clips) end = Math.Max(end, c.end);
                return end;
            }
        }
    }

    public class PlayableTrack : TrackAsset
    {
    }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks;

        public T CreateTrack<T>(string trackName = null) where T : TrackAsset, new()
        {
            var track = ScriptableObject.CreateInstance<T>();
            track.name = trackName ?? typeof(T).Name;
            tracks.Add(track);
            return track;
        }

        public override double duration
        {
            get
            {
                double end = 0;
                foreach (var t in tracks) end = Math.Max(end, t.duration);
                return end;
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var root = ScriptPlayable<TimelinePlayable>.Create(graph, tracks.Count);
            var tp = root.GetBehaviour();
            foreach (var track in tracks)
            {
                var clipList = new List<TimelineClip>(track.GetClips());
                var rt = new TimelinePlayable.Track { track = track, mixer = track.CreateTrackMixer(graph, owner, clipList.Count).node };
                root.node.inputs.Add(rt.mixer);
                foreach (var clip in clipList)
                {
                    var p = clip.asset is PlayableAsset pa ? pa.CreatePlayable(graph, owner).node : null;
                    if (p == null) continue;
                    rt.mixer.inputs.Add(p);
                    rt.clips.Add((clip, p));
                }
                tp.tracks.Add(rt);
            }
            return root;
        }
    }

    // The timeline's root behaviour: activates each clip's playable while the time is in [start, end)
    // and processes active clips, then the track's mixer, with the track's binding as player data.
    internal sealed class TimelinePlayable : PlayableBehaviour
    {
        internal sealed class Track
        {
            public TrackAsset track;
            public PlayableNode mixer;
            public readonly List<(TimelineClip clip, PlayableNode node)> clips = new List<(TimelineClip, PlayableNode)>();
        }

        internal readonly List<Track> tracks = new List<Track>();

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            foreach (var t in tracks) t.mixer?.SetPlaying(true, info);
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            foreach (var t in tracks)
            {
                foreach (var c in t.clips) c.node.SetPlaying(false, info);
                t.mixer?.SetPlaying(false, info);
            }
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            double time = playable.node.time;
            foreach (var t in tracks)
            {
                if (t.mixer == null) continue;
                t.mixer.time = time;
                t.mixer.behaviour?.PrepareFrame(t.mixer.Handle, info);
                foreach (var (clip, node) in t.clips)
                {
                    bool active = time >= clip.start && time < clip.end;
                    // Clip-local time is just the timeline time minus the clip's start, with no
                    // clip-in offset, time scale or extrapolation, which Unity's TimelineClip
                    // applies when it sets a clip playable's time.
                    node.time = time - clip.start;
                    node.SetPlaying(active, info);
                    if (active) node.behaviour?.PrepareFrame(node.Handle, info);
                }
            }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            var director = playable.node.graph.director;
            foreach (var t in tracks)
            {
                if (t.mixer == null) continue;
                object binding = director != null ? director.GetGenericBinding(t.track) : null;
                foreach (var (clip, node) in t.clips)
                    if (node.playing) node.behaviour?.ProcessFrame(node.Handle, info, binding);
                t.mixer.behaviour?.ProcessFrame(t.mixer.Handle, info, binding);
            }
        }
    }
}
