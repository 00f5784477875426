/*
 * Takes a repair amount and reports success or failure as a bool.
 */
namespace MiraRo
{
    public interface IRepairable
    {
        bool OnRepair(float repairAmount);
    }
}
