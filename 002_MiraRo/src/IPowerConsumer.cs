/*
 * A consumer reports its power units and grid type through out parameters, and has its powered
 * state read or set.
 */
namespace MiraRo
{
    using UnityEngine;

    public enum PowerGridType
    {
        Master, Lights, Navigation, Heating, Decorations, Functional
    }
    public interface IPowerConsumer
    {
        void GetConsumption(out int powerUnits, out PowerGridType gridType);
        bool HasPower { get; set; }
    }
}
