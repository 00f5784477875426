/*
 * Timeline track whose clips take control away from the local player while a clip plays and give
 * it back when the clip pauses or ends.
 */
using System;
using MiraRo.Players;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackClipType(typeof(PlayerLockTimelineClip))]
public class PlayerLockTimelineTrack : TrackAsset
{
}

[Serializable]
public class PlayerLockTimelineClip : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<PlayerLockTimelineBehaviour>.Create(graph);
    }
}

[Serializable]
public class PlayerLockTimelineBehaviour : PlayableBehaviour
{
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        // Skips edit-mode preview, so scrubbing a timeline in the editor leaves the player alone.
        if (!Application.isPlaying) return;

        Player.LocalInstance.canControl = false;
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (!Application.isPlaying) return;

        Player.LocalInstance.canControl = true;
    }
}
