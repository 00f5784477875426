/*
 * Base for features that a WorldMapRenderer runs in stack order each frame: the renderer checks
 * enabled and, in play mode, IsVisible, then calls OnBeforeDraw followed by OnDraw. Subclasses
 * must supply OnDraw; visibility and the pre-draw hook have defaults.
 */
using System;
using System.Collections.Generic;
using UnityEssentials.Collections;
using UnityEngine;

namespace MiraRo.Graphics2D.MapFeatures
{
    [Serializable]
    public abstract class MapFeature : StackComponent
    {
        public enum VisibilityMode
        {
            Always,
            WhenOn,
            WhenOff
        }

        [HideInInspector] public bool enabled = true;

        public VisibilityMode visibility = VisibilityMode.Always;
        [UnityEssentials.ProgressBar(0, 1, true)]
        public float showAfterProgress;

        [SerializeField, UnityEssentials.Separator(true)] private UnityEssentials.Null _;

        public abstract void OnDraw(WorldMapRenderer renderer, MapGraphicsCompositor comp, float deltaTime);
        public virtual bool IsVisible(bool mapIsOn, float startupProgress)
        {
            if (visibility == VisibilityMode.WhenOn && !mapIsOn) return false;
            if (visibility == VisibilityMode.WhenOff && mapIsOn) return false;
            // Progress gating applies only while the map is on: with showAfterProgress 0.6 and
            // progress 0.4, the feature is hidden when on but, under Always or WhenOff, still
            // shown when off.
            if (mapIsOn && startupProgress < showAfterProgress) return false;
            return true;
        }
        public virtual void OnBeforeDraw(WorldMapRenderer renderer, float deltaTime) { }

        /// <summary>
        /// Caches one string per distinct integer, so repeated draws of the same number reuse it
        /// instead of formatting anew.
        /// </summary>
        private static readonly Dictionary<int, string> cachedIntStrings = new();
        public static string IntToString(int value)
        {
            if (!cachedIntStrings.TryGetValue(value, out string result))
            {
                result = value.ToString();
                cachedIntStrings.Add(value, result);
            }

            return result;
        }
    }
}
