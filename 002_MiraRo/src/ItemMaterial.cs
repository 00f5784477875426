/*
 * Project asset holding per-material tuning for heating, overheating, cooling, burning,
 * cold-processing quality loss and glow. These values are exposed as read-only properties over the
 * serialized fields, and materials sort by asset name.
 */
using System;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    [CreateAssetMenu(menuName = "Item Material", order = 100)]
    public class ItemMaterial : ScriptableObject, IComparable
    {
        [Tooltip("The temperature at which point the item can be used in machines like the press."), Suffix("�C")]
        public float workableTemperature = 1000;

        [Tooltip("The time in seconds in the oven during which the item goes from being at the normal workableTemperature" +
            "to the sparkling state or gets destroyed."), Suffix("sec")]
        public float timeUntilOverheat = 10;

        [Tooltip("The time in seconds where the player will be made aware that an item is overheating. " +
            "After this timer,the item will be destroyed."), Suffix("sec")]
        public float overheatTime = 5;

        [Tooltip("The time in seconds until the item is cool again."), Suffix("sec")]
        public float coolingTime = 30;

        [Tooltip("If true, this item will catch fire and is destroyed when heated above its maximum temperature")]
        public bool flammable = false;

        /// <summary>
        /// Stored as a fraction from 0 to 1 by the progress bar, so 0.5 means half.
        /// </summary>
        [ProgressBar(0, 1)]
        [Tooltip("The percentage of quality to lose when the item is processed in a machine while in its cool state. " +
            "Does not apply to items where workableTemperature is 0.")]
        public float coolProcessingQualityLoss = 0.5f;

        [Tooltip("How much this item glows when heated."), Min(0)]
        public float heatGlowStrength = 1.0f;

        /// <summary>
        /// Read-only views of the serialized values for use outside the inspector.
        /// </summary>
        public float WorkableTemperature => workableTemperature;
        public float TimeUntilOverheat => timeUntilOverheat;
        public float OverheatTime => overheatTime;
        public float CoolingTime => coolingTime;
        public bool Flammable => flammable;
        public float CoolProcessingQualityLoss => coolProcessingQualityLoss;
        public float HeatGlowStrength => heatGlowStrength;

        /// <summary>
        /// Orders materials by asset name with ordinal comparison, so character codes decide; for
        /// example, 'B' sorts before 'a'. Any object that is not an ItemMaterial, including null,
        /// compares as -1, which places this material first.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ItemMaterial b)
                return string.Compare(this.name, b.name, StringComparison.Ordinal);
            return -1;
        }
    }
}
