/*
 * Reasons a session ended; Unknown is 0, the default value.
 */
namespace MiraRo
{
    public enum SessionEndCause
    {
        Unknown, Manual, Quit, Death, AFK, Ending
    }
}
