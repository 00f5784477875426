using MiraRo.Serialization;
using UnityEngine;

namespace MiraRo
{
	/// <summary>
	/// Handles an event when the input value is <see cref="true"/> for boolean inputs or when it's non-zero for numeric inputs.
	/// </summary>
	public abstract class Trigger : MonoBehaviour, ISerializable
	{
		[SerializeField] protected ValueProvider trigger;
		[SerializeField] protected bool once = true;

		[Persistent] protected bool triggered;

		protected abstract void Execute();

		protected virtual void Start()
		{
			if (trigger)
			{
				trigger.ValueChanged += OnTriggerChanged;
				// Checks the current value immediately, so a control already on at start fires
				// without waiting for a change.
				OnTriggerChanged(trigger.ReadValue());
			}
		}

		protected virtual void OnTriggerChanged(ControlValue value)
		{
			if (!value.Bool)
			{
				return;
			}

			if (once && triggered)
			{
				return;
			}

			// Set before Execute, so a change raised during Execute can't refire a once-only
			// trigger.
			triggered = true;
			Execute();
		}

		public void Save(DataContainer data) { }

		public void Load(DataContainer data) { }
	}
}
