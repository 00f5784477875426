/*
 * Bit flags choosing which kinds of map elements are drawn; each named kind is its own bit,
 * combinable with |.
 */
namespace MiraRo.Graphics2D
{
    using System;
    using UnityEngine;

    [Flags]
    public enum MapElementLayerMask
    {
        Default = 1 << 0,
        Vehicles = 1 << 1,
        Waypoints = 1 << 2,
        Beacons = 1 << 3,
        Signals = 1 << 4,
        UserMarkers = 1 << 5,
        ProximityMapOnly = 1 << 6,
        OverviewMapOnly = 1 << 7,
        /// <summary>
        /// ~0 sets all 32 bits, so Everything matches any flag, including bits no member names.
        /// </summary>
        Everything = ~0,
    }
}
