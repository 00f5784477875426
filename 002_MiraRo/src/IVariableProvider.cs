/*
 * Fills a control value and its id by ref for a given index.
 */
namespace MiraRo
{
    public interface IVariableProvider
    {
        void GetExposedVariable(int index, ref ControlValue value, ref string id);
    }
}
