/*
 * Ties a UI Slider to a float preference found by prefKey. Slider changes write to the preference,
 * and each Update copies the preference back to the slider and redraws the label from textFormat
 * and labelFormat. The key must name a Pref<float>; otherwise the cast yields null and Start
 * throws on the first read.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEssentials;

namespace MiraRo.UI
{
    [RequireComponent(typeof(Slider))]
    public class UserPrefSlider : MonoBehaviour
    {
        [Monospace]
        public string prefKey;
        public string textFormat = "Label: {0}";
        public TMP_Text label;
        public LabelFormat labelFormat;

        private Slider slider;
        private UserPrefs.Pref<float> targetPref;

        void Start()
        {
            slider = GetComponent<Slider>();
            targetPref = UserPrefs.Get(prefKey) as UserPrefs.Pref<float>;
            slider.value = targetPref.value;

            slider.onValueChanged.AddListener(OnValueChanged);
        }

        private void Update()
        {
            // Copying back each frame makes changes to the pref from elsewhere appear; a differing
            // value raises onValueChanged, which writes the same value back.
            slider.value = targetPref.value;
            label.text = string.Format(textFormat, FormatValue(slider.value));
        }

        private void OnValueChanged(float v)
        {
            targetPref.value = v;
        }

        private string FormatValue(float v)
        {
            // Decimal uses the current culture, so 0.5 may show as 0,50; Percentage rounds, so
            // 0.756 shows 76%; other values print invariantly. Decimal is the field's default.
            return labelFormat switch
            {
                LabelFormat.Decimal => v.ToString("F2"),
                LabelFormat.Percentage => $"{Mathf.RoundToInt(v * 100)}%",
                _ => v.ToString(CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// Refreshes the label in the editor when fields change, deferred through EditorDelayCall,
        /// and does nothing if no label is set.
        /// </summary>
        private void OnValidate()
        {
            this.EditorDelayCall(() =>
            {
                if (!slider)
                    slider = GetComponent<Slider>();
                if (label)
                    label.text = string.Format(textFormat, FormatValue(slider.value));
            });
        }

        public enum LabelFormat
        {
            Decimal,
            Percentage
        }
    }

}
