using MiraRo.Serialization;
using UnityEngine;
using UnityEngine.Playables;
using UnityEssentials;

namespace MiraRo
{
    public class SerializedPlayableDirector : MonoBehaviour, ISerializable
    {
        private PlayableDirector director;
        private bool hasPlayed;

        private void Awake()
        {
            director = this.GetRequiredComponent<PlayableDirector>();
            // This flags a Play call even before time moves; Update covers time advanced any other
            // way.
            director.played += _ => hasPlayed = true;
        }

        private void Update()
        {
            // If the timeline has advanced past its start we consider it has played
            if (director.time > 0)
                hasPlayed = true;
        }

        public void Save(DataContainer data)
        {
            data.Add("hasPlayed", hasPlayed);
            // Playback time is narrowed from double to float, so reloaded positions can shift
            // slightly on long timelines.
            data.Add("time", (float)director.time);
        }

        public void Load(DataContainer data)
        {
            data.TryGet("hasPlayed", out hasPlayed);
            director.time = data.Get<float>("time");

            // A timeline that has played but sits at its start is kept stopped
            if (hasPlayed && director.time <= 0)
                director.Stop();
        }
    }
}
