/*
 * Declares a source object that returns its IK data on request.
 */
namespace MiraRo.Animation.Characters
{
    public interface IIKSource
    {
        IKData GetIKData();
    }
}
