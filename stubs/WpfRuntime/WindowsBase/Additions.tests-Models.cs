// Stand-in for WPF's WindowsBase at run time (see WindowsBase.cs): WeakEventManager, so that the parts that listen to
// an event through it (SystemDefinitionReflector, ...) can load. It subscribes plainly (a strong reference).
using System.Reflection;

namespace System.Windows
{
    /// <summary>Adds and removes a handler of the named event of the source.</summary>
    public class WeakEventManager<TEventSource, TEventArgs> where TEventArgs : EventArgs
    {
        public static void AddHandler(TEventSource source, string eventName, EventHandler<TEventArgs> handler) =>
            Find(source, eventName)?.AddEventHandler(source, Convert(Find(source, eventName), handler));

        public static void RemoveHandler(TEventSource source, string eventName, EventHandler<TEventArgs> handler) =>
            Find(source, eventName)?.RemoveEventHandler(source, Convert(Find(source, eventName), handler));

        private static EventInfo Find(TEventSource source, string eventName) =>
            source?.GetType().GetEvent(eventName) ?? typeof(TEventSource).GetEvent(eventName);

        private static Delegate Convert(EventInfo info, EventHandler<TEventArgs> handler) =>
            Delegate.CreateDelegate(info.EventHandlerType, handler.Target, handler.Method);
    }
}
