namespace MiraRo
{
    public interface IRepairable
    {
        bool OnRepair(float repairAmount);
    }
}
