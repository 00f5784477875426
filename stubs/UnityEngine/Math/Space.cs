// Stand-in for UnityEngine's Space enum (world or local coordinates).
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }
}
