// Stand-in for the RemObjects SDK runtime: the base classes of the generated service proxies.
namespace RemObjects.SDK;

/// <summary>
/// These are the base classes of the generated proxies. In this stub a URL always opens a
/// TcpClientChannel with a new Message, and calls on one proxy take turns through its single
/// message under a semaphore.
/// </summary>
public interface IRemoteService
{
    IMessage Message { get; }
    IClientChannel ClientChannel { get; }
}

public interface IROService_Async { }

// One call at a time goes through the proxy's message: ___GetMessage waits for it, ___ClearMessage frees it.
public abstract class Proxy
{
    readonly IMessage message;
    readonly SemaphoreSlim busy = new(1, 1);

    protected Proxy(IMessage message, IClientChannel clientChannel) : this(message, clientChannel, null) { }

    protected Proxy(IMessage message, IClientChannel clientChannel, string interfaceName)
    {
        this.message = message;
        ClientChannel = clientChannel;
        ActiveInterfaceName = interfaceName ?? InterfaceName;
    }

    protected Proxy(IRemoteService remoteService) : this(remoteService.Message, remoteService.ClientChannel, null) { }
    protected Proxy(IRemoteService remoteService, string interfaceName) : this(remoteService.Message, remoteService.ClientChannel, interfaceName) { }

    // e.g. tcp://127.0.0.1:8185
    protected Proxy(Uri uri) : this(new Message(), new TcpClientChannel(uri.Host, uri.Port), null) { }
    protected Proxy(string url) : this(new Uri(url)) { }

    public abstract string InterfaceName { get; }
    public string ActiveInterfaceName { get; }
    public IClientChannel ClientChannel { get; }

    protected IMessage ___GetMessage()
    {
        busy.Wait();
        return message;
    }

    protected void ___ClearMessage(IMessage message)
    {
        message.Clear();
        busy.Release();
    }
}

public abstract class AsyncProxy : Proxy, IROService_Async
{
    protected AsyncProxy(IMessage message, IClientChannel clientChannel) : base(message, clientChannel) { }
    protected AsyncProxy(IMessage message, IClientChannel clientChannel, string interfaceName) : base(message, clientChannel, interfaceName) { }
    protected AsyncProxy(IRemoteService remoteService) : base(remoteService) { }
    protected AsyncProxy(IRemoteService remoteService, string interfaceName) : base(remoteService, interfaceName) { }
    protected AsyncProxy(Uri uri) : base(uri) { }
    protected AsyncProxy(string url) : base(url) { }
}
