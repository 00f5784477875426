/*
 * Enums for control value kinds and for how a value is referenced.
 */
namespace MiraRo
{
    public enum ControlValueType
    {
        Bool, Digital, Analog
    }
    public enum ValueRefType
    {
        None, Variable, Constant, ValueProvider, ExposedVariable
    }
}
