// Stand-in for the RemObjects SDK runtime: hands the events that come on a client channel to the handlers
// registered for their event sink interface.
using System.Reflection;

namespace RemObjects.SDK;

public class EventReceiver
{
    readonly Dictionary<Type, List<object>> handlers = new();

    public EventReceiver(TcpClientChannel channel) => channel.EventReceived += Deliver;

    // eventSinkType is the sink interface, e.g. typeof(IKioskEventSink); handler implements it.
    public void RegisterEventHandler(object handler, Type eventSinkType)
    {
        lock (handlers)
        {
            if (!handlers.TryGetValue(eventSinkType, out var list))
                handlers[eventSinkType] = list = new List<object>();
            list.Add(handler);
        }
    }

    // An event of sink "KioskEventSink" named "OnMenu" goes to the handlers registered for IKioskEventSink
    // through the static Invoke_OnMenu of KioskEventSink_EventSinkInvoker in that interface's namespace.
    void Deliver(Message message)
    {
        Type sink;
        HandlerList list;
        lock (handlers)
        {
            sink = handlers.Keys.FirstOrDefault(t => t.Name == "I" + message.InterfaceName);
            if (sink == null)
                return;
            list = new HandlerList(handlers[sink]);
        }
        var invoker = sink.Assembly.GetType($"{sink.Namespace}.{message.InterfaceName}_EventSinkInvoker");
        var invoke = invoker?.GetMethod("Invoke_" + message.MessageName, BindingFlags.Public | BindingFlags.Static);
        try
        {
            if (invoke == null)
                throw new MissingMethodException($"{message.InterfaceName}_EventSinkInvoker.Invoke_{message.MessageName}");
            invoke.Invoke(null, [list, message]);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"EventReceiver: {message} failed: {(e as TargetInvocationException)?.InnerException ?? e}");
        }
    }

    sealed class HandlerList(IEnumerable<object> handlers) : List<object>(handlers), IROEventSinkHandlers;
}
