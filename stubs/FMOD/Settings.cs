// Stand-in for FMODUnity's Settings asset (only the options the game reads).
using UnityEngine;

namespace FMODUnity
{
    public class Settings : ScriptableObject
    {
        public bool StopEventsOutsideMaxDistance;

        private static Settings instance;

        /// <summary>The asset registered as resource "FMODStudioSettings", else default settings.</summary>
        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<Settings>("FMODStudioSettings");
                    if (instance == null) instance = CreateInstance<Settings>();
                }
                return instance;
            }
        }

        internal static void ResetInstance() => instance = null;
    }
}
