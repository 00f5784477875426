using MiraRo.Serialization;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// Base of every part of the vehicle that Vehicle.GetModule can return. While enabled, its
    /// PreTickUpdate, TickUpdate, LateTickUpdate and LowTickUpdate run on the TickSystem's events;
    /// it also carries a durability in 0..1 that is saved with the module.
    /// </summary>
    public abstract class VehicleModule : MonoBehaviour, ISerializable
    {
        private const string DurabilityKey = "durability";

        [SerializeField, Range(0, 1)] protected float durability = 1f;

        private Vehicle vehicle;

        /// <summary>
        /// The vehicle this module belongs to: the one above it, or the one its interior belongs
        /// to, otherwise the scene's vehicle instance. Looked up on first use.
        /// </summary>
        protected Vehicle Vehicle
        {
            get
            {
                if (!vehicle)
                    vehicle = Vehicle.FindInHierarchy(transform);
                if (!vehicle)
                    vehicle = Vehicle.Instance;
                return vehicle;
            }
        }

        /// <summary>
        /// 1 is intact and 0 fully broken.
        /// </summary>
        public float Durability => durability;

        protected virtual void OnEnable()
        {
            TickSystem.PreTick += PreTickUpdate;
            TickSystem.Tick += TickUpdate;
            TickSystem.LateTick += LateTickUpdate;
            TickSystem.LowTick += LowTickUpdate;
        }

        protected virtual void OnDisable()
        {
            TickSystem.PreTick -= PreTickUpdate;
            TickSystem.Tick -= TickUpdate;
            TickSystem.LateTick -= LateTickUpdate;
            TickSystem.LowTick -= LowTickUpdate;
        }

        protected virtual void Start()
        {
        }

        protected virtual void PreTickUpdate()
        {
        }

        protected virtual void TickUpdate()
        {
        }

        protected virtual void LateTickUpdate()
        {
        }

        /// <summary>
        /// Runs at the TickSystem's lower rate, for work that need not happen every tick.
        /// </summary>
        protected virtual void LowTickUpdate()
        {
        }

        public virtual void Save(DataContainer data)
        {
            data.Add(DurabilityKey, durability);
        }

        public virtual void Load(DataContainer data)
        {
            // A save without the key leaves the durability as it is.
            if (data.ContainsKey(DurabilityKey))
                durability = data.Get<float>(DurabilityKey);
        }
    }
}
