/*
 * Copies every value change of the ValueProvider on the same object into a member reached through
 * a component member path. The conversion is chosen on each change from the member's type: bool
 * takes Bool, int takes Digital, and float takes Analog mapped into analogValueRange.
 */
using MiraRo.Reflection;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class ValueBinding : MonoBehaviour
    {
        [SerializeField] private ComponentMemberPath target;
        
        [SerializeField] private FloatRange analogValueRange = new FloatRange(0, 1);

        private ValueProvider control;

        private void Start()
        {
            control = this.GetRequiredComponent<ValueProvider>();
            control.ValueChanged += OnValueChange;
        }

        private void OnValueChange(ControlValue v)
        {
            var type = target.GetValueType();
            if (type == typeof(bool))
            {
                target.SetValue(v.Bool);
            }
            else if (type == typeof(float))
            {
                // For example, a range of 0 to 100 and an analog value of 0.3 write 30.
                target.SetValue(analogValueRange.Lerp(v.Analog));
            }
            else if (type == typeof(int))
            {
                target.SetValue(v.Digital);
            }
            else
            {
                Debug.LogWarning($"Unsupported target type {type} for value binding on {name}");
            }
        }
    }
}
