using System;

namespace MiraRo
{
    /// <summary>
    /// Represents the names of itemproperties that act differently in the game compared to others.
    /// Currently the visual quality (quality represented in prop visuals, i.e. repair state of a workbase) 
    /// is interpreted differently since it is in [0, 1] unlike all other qualities in [0, MAX_TIER * 100]
    /// </summary>
    public static class ItemPropertyNames
    {
        /// <summary>
        /// These strings are property keys. Changing one breaks lookups of values already stored
        /// under it.
        /// </summary>
        public static readonly String quality = "quality";
        public static readonly String visualQuality = "visualQuality";
        /// <summary>
        /// Shares its key with gadgetCircuitType, so both names address the same property.
        /// </summary>
        public static readonly String circuitType = "circuitType";
        public static readonly String power = "power";
        public static readonly String powerCapacity = "powerCapacity";

        public static readonly String temperature = "temperature";
        public static readonly String fillLevel = "fillLevel";
        public static readonly String initialized = "initialized";
        /// <summary>
        /// The field name differs from the stored key.
        /// </summary>
        public static readonly String gadgetPowerTier = "powerTier";
        public static readonly String gadgetCircuitType = "circuitType";

        public static readonly String missingPartCount = "missingPartCount";

        /// <summary>
        /// A prefix, so the full key is this followed by a part id.
        /// </summary>
        public static readonly String visualPartPrefix = "visualPartID_";
    }
}
