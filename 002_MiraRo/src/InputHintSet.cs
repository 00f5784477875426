using System;

namespace MiraRo
{
    /// <summary>
    /// A named group of key hints that is shown and hidden as a whole. The id identifies the
    /// group on screen, so showing a set again, or another set with the same id, replaces it.
    /// </summary>
    [Serializable]
    public class InputHintSet
    {
        public string id;
        public InputHint[] hints;

        public InputHintSet(string id, params InputHint[] hints)
        {
            this.id = id;
            this.hints = hints;
        }
    }
}
