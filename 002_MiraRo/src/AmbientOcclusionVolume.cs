/*
 * Gathers occlusion volumes into a GPU buffer that shaders read globally. Each volume registers
 * with a static manager when enabled and unregisters when disabled. The manager keeps up to 16
 * volumes and 16 ambient light sources in lists. On every LateUpdate of a persistent updater
 * object, it builds both lists into fixed-capacity shader buffers and uploads them as global
 * parameters. Each volume supplies its element through GetGraphicsBufferData: a box-to-world
 * matrix, its inverse, the blend distance and an effective ambient multiplier.
 */
using UnityEngine;

namespace MiraRo
{
    [ExecuteAlways]
    public class AmbientOcclusionVolume : MonoBehaviour, IGraphicsBufferDataProvider<AmbientOcclusionVolume.VolumeBufferData>
    {
        [Range(0f, 1f), Tooltip("Overall intensity of the occlusion effect, applied on top of the ambient multiplier")]
        public float influence = 1f;
        [Tooltip("Center of the occlusion volume relative to the object position")]
        public Vector3 center;
        [Tooltip("Size of the occlusion volume")]
        public Vector3 size = Vector3.one;
        [Min(0.001f), Tooltip("Fade distance from the edge of the volume, expanding outwards")]
        public float blendDistance = 0.5f;
        [Range(0f, 1f), Tooltip("Intensity of the occlusion volume")]
        public float ambientMultiplier = 0.25f;

        private void OnEnable()
        {
            // When 16 volumes are already registered, AddVolume refuses this one. It is not tried
            // again until the component is enabled again. Removing a volume that was never added
            // does nothing, because List.Remove just returns false.
            AmbientOcclusionVolumeManager.AddVolume(this);
        }

        private void OnDisable()
        {
            AmbientOcclusionVolumeManager.RemoveVolume(this);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.darkRed;
            // Maps the unit cube drawn below, which spans ±0.5 around the origin, to a box of the
            // given size, offset by center, in this object's space.
            Gizmos.matrix = transform.localToWorldMatrix * Matrix4x4.TRS(center, Quaternion.identity, size);
            Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
        }

        public VolumeBufferData GetGraphicsBufferData()
        {
            // Only position and rotation are taken from the object, so the transform's scale does
            // not change the box; size alone sets its extent. Example: center (0,1,0) and size
            // (2,2,2) at the origin with no rotation send the cube corner (0.5,0.5,0.5) to
            // (1,2,1).
            var transform = Matrix4x4.TRS(base.transform.position, base.transform.rotation, Vector3.one) * Matrix4x4.TRS(center, Quaternion.identity, size);
            // Mathf.Lerp clamps influence to 0..1. Influence 0 gives 1, meaning no darkening, and
            // influence 1 gives ambientMultiplier. With a multiplier of 0.25 and influence 0.5,
            // the result is 0.625.
            var influenceData = Mathf.Lerp(1f, ambientMultiplier, influence);
            return new VolumeBufferData(transform, blendDistance, influenceData);
        }

        /// <summary>
        /// Fields are laid out in declaration order: 64 + 64 + 4 + 4 + 8 = 144 bytes. The Vector2
        /// rounds the element up to a multiple of 16 bytes.
        /// </summary>
        public struct VolumeBufferData
        {
            public Matrix4x4 localToWorld;
            public Matrix4x4 worldToLocal;
            public float blendDistance;
            public float ambientMultiplier;
            public Vector2 _pad;

            public VolumeBufferData(Matrix4x4 localToWorld, float blendDistance, float ambientMultiplier)
            {
                this.localToWorld = localToWorld;
                // The inverse is computed once per build on the CPU, so each element carries both
                // directions of the mapping.
                this.worldToLocal = localToWorld.inverse;
                this.blendDistance = blendDistance;
                this.ambientMultiplier = ambientMultiplier;
                this._pad = Vector2.zero;
            }
        }
    }

    public static class AmbientOcclusionVolumeManager
    {
        /// <summary>
        /// The limit applies to volumes and sources separately. It matches the buffer capacity,
        /// which cannot grow.
        /// </summary>
        public const int MAX_INSTANCE_COUNT = 16;

        private static readonly System.Collections.Generic.List<AmbientOcclusionVolume> VolumeInstances = new();
        private static readonly ShaderBufferBuilder<AmbientOcclusionVolume.VolumeBufferData> volumeBuffer = new(
            itemsCount: MAX_INSTANCE_COUNT,
            bufferName: "_AmbientOcclusionVolumeData",
            countName: "_AmbientOcclusionVolumeCount",
            canGrow: false);

        private static readonly System.Collections.Generic.List<AmbientLightSource> SourceInstances = new();
        private static readonly ShaderBufferBuilder<AmbientLightSource.LightBufferData> sourceBuffer = new(
            itemsCount: MAX_INSTANCE_COUNT,
            bufferName: "_AmbientLightSourceData",
            countName: "_AmbientLightSourceCount",
            canGrow: false);

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Initialize()
        {
            // Reading Instance creates the persistent updater object if it is missing. The
            // immediate upload sets the global buffers and counts before the first LateUpdate
            // fires.
            AmbientOcclusionVolumeUpdater.Instance.Update += UpdateShaderData;
            UpdateShaderData();
        }

        public static void AddVolume(AmbientOcclusionVolume volume)
        {
            if (VolumeInstances.Count >= MAX_INSTANCE_COUNT)
            {
                Debug.LogWarning($"Maximum number of active occlusion volumes ({MAX_INSTANCE_COUNT}) reached.");
                return;
            }

            VolumeInstances.Add(volume);
        }

        public static void RemoveVolume(AmbientOcclusionVolume volume)
        {
            VolumeInstances.Remove(volume);
        }

        public static void AddSource(AmbientLightSource source)
        {
            if (SourceInstances.Count >= MAX_INSTANCE_COUNT)
            {
                Debug.LogWarning($"Maximum number of active ambient light sources ({MAX_INSTANCE_COUNT}) reached.");
                return;
            }

            SourceInstances.Add(source);
        }

        public static void RemoveSource(AmbientLightSource source)
        {
            SourceInstances.Remove(source);
        }

        /// <summary>
        /// Each buffer is built from its list as it stands at that moment and then uploaded.
        /// Volumes added earlier in the frame are therefore included in the same frame.
        /// </summary>
        private static void UpdateShaderData()
        {
            volumeBuffer.Build(VolumeInstances);
            volumeBuffer.UploadGlobalParameters();

            sourceBuffer.Build(SourceInstances);
            sourceBuffer.UploadGlobalParameters();
        }
    }

    /// <summary>
    /// An execution order of 1000 runs this LateUpdate after components with a lower order. Volumes
    /// moved in their own LateUpdate are then captured in the same frame.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public class AmbientOcclusionVolumeUpdater : MonoBehaviour
    {
        private static AmbientOcclusionVolumeUpdater instance;
        public static AmbientOcclusionVolumeUpdater Instance
        {
            get
            {
                // Unity's null comparison also treats a destroyed updater as null, so a new one is
                // created. DontDestroyOnLoad keeps it across scene loads.
                if (instance == null)
                {
                    var gameObject = new GameObject("AmbientOcclusionVolumeUpdater");
                    instance = gameObject.AddComponent<AmbientOcclusionVolumeUpdater>();
                    DontDestroyOnLoad(gameObject);
                }
                return instance;
            }
        }
        /// <summary>
        /// The getter's result is discarded; reading it is only done to force the updater into
        /// existence.
        /// </summary>
        public static void EnsureExists() => _ = Instance;

        public event System.Action Update;
        private void LateUpdate() => Update?.Invoke();
    }
}
