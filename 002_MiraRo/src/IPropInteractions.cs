/*
 * Primary and secondary input press and release handlers, each returning a bool.
 */
namespace MiraRo
{
    public interface IPropInteractions
    {
        bool enabled { get; }
        bool OnPrimaryInputPressed();
        bool OnPrimaryInputReleased();
        bool OnSecondaryInputPressed();
        bool OnSecondaryInputReleased();
    }
}
