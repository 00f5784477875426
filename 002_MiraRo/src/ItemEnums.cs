/*
 * Item category, tier and type enums; tiers show as Roman numerals in the Unity inspector.
 */
namespace MiraRo
{
    using UnityEngine;

    public enum ItemCategory
    {
        Ressource = 0,
        Part = 10,
        Tool = 20,
        VehicleModule = 30,
        Decoration = 40,
        Default = 97,
        Debug = 98,
        Other = 99
    }
    public enum ItemTier
    {
        None = 0,
        [InspectorName("I")] Tier1 = 1,
        [InspectorName("II")] Tier2 = 2,
        [InspectorName("III")] Tier3 = 3
    }
    public enum ItemType
    {
        /// <summary>
        /// Shared names keep the same numbers as ItemCategory, and Battery through Datacard (11 to
        /// 14) are numbered inside the Part block.
        /// </summary>
        Ressource = 0,
        Part = 10,
        Battery = 11,
        Gasoline = 12,
        Cable = 13,
        Datacard = 14,
        Tool = 20,
        VehicleModule = 30,
        Decoration = 40,
        MusicDisc = 50,
        Default = 97,
        Debug = 98,
        Other = 99
    }
}
