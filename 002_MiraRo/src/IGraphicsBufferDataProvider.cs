/*
 * Returns one value of T; the struct constraint allows only value types.
 */
namespace MiraRo
{
    public interface IGraphicsBufferDataProvider<T> where T : struct
    {
        T GetGraphicsBufferData();
    }
}
