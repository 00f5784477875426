/*
 * Holds project-wide annotation options as one shared asset. The first read of Instance calls
 * CreateSettingsAsset and caches the result in a static field, and later reads return that cached
 * object.
 */
using System;
using UnityEssentials;
using UnityEngine;

namespace EditorAnnotations.Runtime
{
    public class AnnotationsProjectSettings : ProjectSettingsAsset
    {
        private static AnnotationsProjectSettings instance;

        public override string ProjectAssetName => "AnnotationSettings";

        public static AnnotationsProjectSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = CreateSettingsAsset<AnnotationsProjectSettings>();
                }
                return instance;
            }
        }

        public bool preventBuildsWithCriticalAnnotations = true;
        public bool logAnnotationsInConsole = true;
        /// <summary>
        /// The inspector clamps this value to the range 0 to 1.
        /// </summary>
        [Range(0f, 1f)]
        public float completedAnnotationOpacity = .2f;
    }
}
