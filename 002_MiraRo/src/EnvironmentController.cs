/*
 * Eases the fog of the Volume on this object toward a distance set by the environment zone closest
 * to the player; Start must first give the Volume a new profile holding one Fog component.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEssentials;

namespace MiraRo
{
	public class EnvironmentController : MonoBehaviour
	{
		[SerializeField, Suffix("m")] private float defaultFogDistance = 50.0f;
		[SerializeField] private float fogLerpSpeed = 1.0f;
		private Volume volume;
		private float smoothFogDistance;

		private void Start()
		{
			volume = GetComponent<Volume>();
			var profile = ScriptableObject.CreateInstance<VolumeProfile>();
			profile.Add(typeof(Fog), false);
			volume.sharedProfile = profile;
		}

		private void LateUpdate()
		{
			var zone = EnvironmentZone.GetClosestZoneInRange(Players.Player.LocalInstance.transform.position);
			float targetFogFactor = zone ? zone.FogDensityFactor : 1.0f;
			// The target is the default distance divided by the zone factor, floored at 0.01: a
			// factor of 2 gives 25 m. The smoothed value starts at 0 and eases out from there.
			smoothFogDistance = Mathf.Lerp(smoothFogDistance, defaultFogDistance / Mathf.Max(targetFogFactor, 0.01f), Time.deltaTime * fogLerpSpeed);
			if (volume.sharedProfile.TryGet<Fog>(out var fog)) fog.meanFreePath.Override(smoothFogDistance);
		}
	}
}
