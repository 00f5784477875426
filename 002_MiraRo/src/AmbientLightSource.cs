/*
 * Describes a spherical ambient light volume and passes its settings to
 * AmbientOcclusionVolumeManager as a packed struct. Because of ExecuteAlways, OnEnable and
 * OnDisable also run in edit mode. The component is therefore registered while enabled and removed
 * when disabled, both in the editor and in play. The manager can call GetGraphicsBufferData to
 * read the current transform position along with the serialized values.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    [ExecuteAlways]
    public class AmbientLightSource : MonoBehaviour, IGraphicsBufferDataProvider<AmbientLightSource.LightBufferData>
    {
        [SerializeField, Range(0f, 1f), Tooltip("The intensity of the ambient light source, where 1 means full ambient light")] 
        public float intensity = 1f;

        [SerializeField, Min(0.001f), Tooltip("The radius of the ambient light source's influence")] 
        public float range = 1f;

        [SerializeField, Range(0f, 1f), Tooltip("The radius relative to the range at which the light source's influence starts to fade out")] 
        public float minRangeRatio;

        [SerializeField, Range(0.01f, 10f), Tooltip("How strongly the ambient light source's influence falls off with distance")] 
        public float falloff = 1f;

        [SerializeField, Range(0f, 2f), Tooltip("How much the ambient lighting considers surface normals, making the light more directional")] 
        public float normalStrength;

        /// <summary>
        /// Fields are laid out in declaration order as eight floats (32 bytes): three for position,
        /// two for ranges, then intensity, falloff and normalStrength.
        /// </summary>
        public struct LightBufferData
        {
            public Vector3 position;
            public Vector2 ranges;
            public float intensity;
            public float falloff;
            public float normalStrength;

            public LightBufferData(Vector3 position, Vector2 ranges, float intensity, float falloff, float normalStrength)
            {
                this.position = position;
                this.ranges = ranges;
                this.intensity = intensity;
                this.falloff = falloff;
                this.normalStrength = normalStrength;
            }
        }

        private void OnEnable() => AmbientOcclusionVolumeManager.AddSource(this);
        private void OnDisable() => AmbientOcclusionVolumeManager.RemoveSource(this);

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.darkCyan;
            ExtraGizmos.DrawWireSphere(transform.position, range, 32, true);
        } 

        /// <summary>
        /// ranges.x is the radius where fading starts and ranges.y is the full radius. With range
        /// 10 and minRangeRatio 0.4 this packs (4, 10). Position is read fresh on each call.
        /// </summary>
        public LightBufferData GetGraphicsBufferData() => new(transform.position, new(range * minRangeRatio, range), intensity, falloff, normalStrength);
    }
}
