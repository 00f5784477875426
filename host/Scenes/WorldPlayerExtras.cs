using UnityEngine;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// The player's extras left of the spawn (x -30..-12, z 3..40): a steep slope, a ledge to climb, a ladder up to a
    /// platform, and an autosave trigger the player walks into.
    /// </summary>
    public static class WorldPlayerExtras
    {
        // A 60° slope rising toward -Z (its top edge at y 4.1, z 4.5); the player slides down it toward +Z.
        public static readonly Vector3 SlopeTop = new Vector3(-20, 2.2f, 5.9f);
        public const float SlopeAngle = 60f;

        // A 1 m ledge whose near face is at z = 15 (climbed from z < 15, facing +Z).
        public static readonly Vector3 LedgeFoot = new Vector3(-20, 0, 14.6f);
        public const float LedgeHeight = 1f;

        // A ladder from the ground (z 31, within reach of its face at z 31.7) to a 3 m platform (top at y 3, z 32..36).
        public static readonly Vector3 LadderBottom = new Vector3(-16, 0, 31);
        public static readonly Vector3 LadderTop = new Vector3(-16, 3, 33);

        // The autosave trigger's area: x -30..-24, z 20..26.
        public static readonly Vector3 AutoSaveCenter = new Vector3(-27, 1, 23);

        public static void Build(Transform world)
        {
            var extras = Object("Player Extras", world);

            var slope = Object("Steep Slope", extras.transform, new Vector3(-20, 1.5f, 6f));
            slope.transform.localRotation = Quaternion.Euler(SlopeAngle - 90, 0, 0);
            slope.isStatic = true;
            Add<BoxCollider>(slope, ("size", new Vector3(4, 6, 0.4f)));

            var ledge = Object("Ledge", extras.transform, new Vector3(-20, LedgeHeight / 2, 16));
            ledge.isStatic = true;
            Add<BoxCollider>(ledge, ("size", new Vector3(4, LedgeHeight, 2)));

            var platform = Object("Ladder Platform", extras.transform, new Vector3(-16, 1.5f, 34));
            platform.isStatic = true;
            Add<BoxCollider>(platform, ("size", new Vector3(4, 3, 4)), ("sharedMaterial", WorldPlayer.Metal));

            // The ladder leans on the platform's face; its end points are in its local space.
            var ladder = Object("Ladder", extras.transform, new Vector3(-16, 0, 31.8f));
            ladder.isStatic = true;
            Add<BoxCollider>(ladder, ("center", new Vector3(0, 1.5f, 0)), ("size", new Vector3(0.8f, 3, 0.2f)));
            var rungs = Object("Rungs", ladder.transform, new Vector3(0, 1.5f, 0));
            rungs.AddComponent<MeshFilter>();
            rungs.AddComponent<MeshRenderer>();
            Add<Ladder>(ladder, ("bottomPosition", LadderBottom - ladder.transform.position), ("topPosition", LadderTop - ladder.transform.position));

            // Entering the area saves once (to slot 0 when no session is open).
            var autoSave = Object("Autosave Area", extras.transform, AutoSaveCenter);
            Add<BoxCollider>(autoSave, ("size", new Vector3(6, 2, 6)), ("isTrigger", true));
            var detector = Add<PlayerDetector>(autoSave);
            Add<AutoSaveTrigger>(autoSave, ("trigger", (ValueProvider)detector), ("saveName", "Autosave"));
        }
    }
}
