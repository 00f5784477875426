using System;
using UnityEngine.InputSystem;

namespace MiraRo
{
    /// <summary>
    /// One on-screen key hint: the action whose key is shown, and what pressing it does.
    /// </summary>
    [Serializable]
    public struct InputHint
    {
        public InputActionReference action;
        public string text;
    }
}
