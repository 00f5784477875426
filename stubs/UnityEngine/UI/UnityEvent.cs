// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction): listeners added at run time, invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract int GetListenerCount();
        public abstract void RemoveAllListeners();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();

        private List<UnityAction> Listeners => listeners ??= new List<UnityAction>();

        public void AddListener(UnityAction call) => Listeners.Add(call);
        /// <summary>
        /// Removes only the first matching entry; Unity removes every runtime listener with that
        /// target and method.
        /// </summary>
        public void RemoveListener(UnityAction call) => Listeners.Remove(call);
        public override void RemoveAllListeners() => Listeners.Clear();
        public override int GetListenerCount() => Listeners.Count;

        public void Invoke()
        {
            foreach (var call in Listeners.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        private List<UnityAction<T0>> Listeners => listeners ??= new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);
        public override void RemoveAllListeners() => Listeners.Clear();
        public override int GetListenerCount() => Listeners.Count;

        public void Invoke(T0 arg0)
        {
            foreach (var call in Listeners.ToArray()) call(arg0);
        }
    }
}
