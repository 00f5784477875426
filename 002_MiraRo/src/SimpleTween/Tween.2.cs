using System;
using UnityEngine;
using UnityEngine.Events;

namespace SimpleTween {
	/// <summary>
	/// Reads the current value of type T from the owner object.
	/// </summary>
	public delegate T GetterDelegate<T>(UnityEngine.Object owner);

	/// <summary>
	/// Applies a value between startValue and endValue, at the interpolation time t, to the owner object.
	/// </summary>
	public delegate void SetterDelegate<T>(UnityEngine.Object owner, T startValue, T endValue, float t);

	/// <summary>
	/// Interface for tweens used when updating a tween in a list.
	/// </summary>
	public interface ITween {
		bool Completed { get; }

		void Start();
		void Stop();
		void ClearStartValue();
		bool Update(float deltaTime);
		void Skip();
		void Cancel();

		/// <summary>
		/// Setters return ITween so easing, callbacks and Then can be chained in one expression.
		/// </summary>
		ITween SetEase(Ease ease);
		ITween SetEase(EaseType ease);
		ITween Callback(Action a);
		ITween Then(ITween t);
	}

	/// <summary>
	/// The types of easing functions that are provided by default.
	/// </summary>
	public enum EaseType {
		/// <summary>
		/// Linear is 0, so a default EaseType interpolates linearly. Adding new members at the end
		/// keeps the stored values the same.
		/// </summary>
		Linear, EaseIn, EaseOut, EaseInOut,
		SineIn, SineOut, SineInOut,
		CircleIn, CircleOut, CircleInOut
	}
}
