/*
 * Shows the gauge's value as text in a TextMeshPro object, refreshed on a repeat timer driven by
 * LateTick. Each refresh formats the value by its runtime type, appends " / max" when a max value
 * is available, and inserts the result into textFormat, optionally in upper case. Floats get
 * configurable digit counts, and values too large for the integer digits are replaced by a run of
 * nines. Errors during a refresh are logged, not thrown.
 */
using MiraRo.Serialization;
using TMPro;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    [SelectionBase]
    public class TextGauge : Gauge
    {
        [Space(20)]
        [SerializeField]
        [Required]
        private TMP_Text textObject;
        [SerializeField, Multiline(3)]
        private string textFormat = "{0}";
        [SerializeField, NullableRange(0, 4)]
        private NullableInt decimalPlaces = new NullableInt(true, 2);
        [SerializeField, NullableRange(1, 5)]
        private NullableInt preDecimalPlaces = new NullableInt(false, 3);
        [SerializeField]
        private bool forceUppercase;

        [SerializeField, Suffix("sec"), Min(0.05f)]
        private float updateInterval = 0.1f;

        /// <summary>
        /// Created in OnEnable, so a changed updateInterval takes effect on the next enable.
        /// </summary>
        private RepeatTimer updateTimer;
        private void UpdateText()
        {
            if (!enabled) return;
            try
            {
                if (!textObject) return;
                
                var v = value.Get();
                // Floats and ControlValues get the digit formatting; any other value uses
                // ToString, and null shows as null.
                var stringValue = v switch
                {
                    float f => FormatFloat(f),
                    ControlValue cv => FormatControlValue(cv),
                    _ => v?.ToString() ?? "null"
                };
                var maxValueString = maxValue.GetAsFloat() is { } maxF ? FormatFloat(maxF) : null;
                // The whole combined string fills {0}: with a max of 50, value 12 and format {0}
                // the result is 12 / 50 (digits as configured).
                var s = string.Format(textFormat, maxValueString is null ? stringValue : stringValue + " / " + maxValueString);

                if (forceUppercase)
                    s = s.ToUpper();

                
                textObject.text = s;
            } catch (System.Exception ex)
            {
                Debug.LogWarning("Failed to update ValueTextDisplay '" + name + "': " + ex, this);
            }
        }

        private string FormatFloat(float f)
        {
            if (preDecimalPlaces.HasValue)
            {
                // With 3 integer digits the limit is 1000; 1234.5 with 2 decimals becomes 999.99,
                // -2000 becomes -999.99, and exactly 1000 is not over the limit and is formatted
                // normally.
                var maxValue = (int)Mathf.Pow(10, preDecimalPlaces.Value);
                if (f > maxValue || f < -maxValue)
                {
                    var charFillValue = maxValue - 1;
                    var signText = f < 0 ? "-" : "";
                    
                    if (decimalPlaces.HasValue)
                    {
                        return signText + charFillValue + "." + new string('9', decimalPlaces.Value);
                    } else 
                    {
                        return signText + charFillValue;
                    }
                }
                
            }

            var formatString = GetFormatter();
            return f.ToString(formatString);
        }
        /// <summary>
        /// Analog values share the float formatting. An unknown type throws, and UpdateText catches
        /// and logs it.
        /// </summary>
        private string FormatControlValue(ControlValue cv)
        {
            return cv.PreferredValueType switch
            {
                ControlValueType.Bool => cv.Bool.ToString(),
                ControlValueType.Analog => FormatFloat(cv.Analog),
                ControlValueType.Digital => cv.Digital.ToString(),
                _ => throw new System.ArgumentOutOfRangeException()
            };
        }        
        private void LateTickUpdate()
        {
            // Advances the timer by the tick delta and refreshes only when an interval has
            // elapsed.
            if (updateTimer.Update(TickSystem.TickDelta))
            {
                UpdateText();
            }
        }

        private void OnValidate()
        {
            try
            {
                // Refreshes the preview in the editor only when the scene is loaded, and ignores
                // errors.
                if (gameObject.scene.isLoaded) UpdateText();
            } catch {/* Ignore */}
        }

        private void OnEnable()
        {
            TickSystem.LateTick += LateTickUpdate;
            updateTimer = RepeatTimer.Create(updateInterval);
        }

        private void OnDisable()
        {
            TickSystem.LateTick -= LateTickUpdate;
        }

        /// <summary>
        /// Picks a format from whichever digit counts are set: 3 and 2 give 000.00, so 7.5 shows as
        /// 007.50; decimals alone give F2, so 7.5 shows as 7.50. With neither set, the default
        /// float formatting is used.
        /// </summary>
        private string GetFormatter()
        {
            if (decimalPlaces && preDecimalPlaces) return new string('0', preDecimalPlaces.Value) + "." + new string('0', decimalPlaces.Value);
            if (decimalPlaces) return $"F" + decimalPlaces.Value;
            if (preDecimalPlaces) return new string('0', preDecimalPlaces.Value) + ".";
            return string.Empty;
        }

    }
}
