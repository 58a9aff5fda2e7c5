// Stand-in for the RemObjects SDK runtime: a client channel that carries requests, their answers and the
// server's events over one TCP connection.
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace RemObjects.SDK;

public interface IClientChannel
{
    void Dispatch(IMessage message);
    IAsyncResult AsyncDispatch(IMessage message, AsyncCallback callback, object userData);
}

public interface IClientAsyncResult : IAsyncResult
{
    IMessage Message { get; }
}

// The error that the server answered a call with.
public class ServerException(string message) : Exception(message);

public class TcpClientChannel : IClientChannel, IDisposable
{
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly BlockingCollection<Message> answers = new();
    readonly object callLock = new();
    Task events = Task.CompletedTask;

    // Connects at once; the connection's events go to an EventReceiver made for this channel.
    public TcpClientChannel(string host, int port)
    {
        client = new TcpClient(host, port) { NoDelay = true };
        stream = client.GetStream();
        new Thread(ReadLoop) { IsBackground = true, Name = "TcpClientChannel" }.Start();
    }

    // Raised in the order the events came, off the channel's reading thread, so a handler may make calls.
    internal event Action<Message> EventReceived;

    // Sends the request and waits for its answer, which then replaces the message's values.
    public void Dispatch(IMessage message)
    {
        var request = (Message)message;
        lock (callLock)
        {
            request.WriteTo(stream);
            if (!answers.TryTake(out var answer, Timeout.Infinite))
                throw new IOException("The connection to the server is closed.");
            request.CopyFrom(answer);
        }
        if (request.Kind == MessageKind.Error)
            throw new ServerException(request.ReadAnsiString("Error"));
    }

    public IAsyncResult AsyncDispatch(IMessage message, AsyncCallback callback, object userData) =>
        new AsyncCall(this, message, callback, userData);

    void ReadLoop()
    {
        try
        {
            var reader = new BinaryReader(stream);
            while (true)
            {
                var message = Message.ReadFrom(reader);
                if (message.Kind == MessageKind.Event)
                    events = events.ContinueWith(_ => EventReceived?.Invoke(message));
                else
                    answers.Add(message);
            }
        }
        catch (Exception)
        {
            // closed by either side
        }
        finally
        {
            answers.CompleteAdding();
            client.Dispose();
        }
    }

    public void Dispose() => client.Dispose();

    // The asynchronous call runs the synchronous one on the thread pool.
    sealed class AsyncCall : IClientAsyncResult
    {
        readonly Task task;
        readonly IMessage message;

        public AsyncCall(IClientChannel channel, IMessage message, AsyncCallback callback, object userData)
        {
            this.message = message;
            AsyncState = userData;
            task = Task.Run(() => channel.Dispatch(message));
            if (callback != null)
                task.ContinueWith(_ => callback(this));
        }

        // Waits for the answer and throws what the call threw.
        public IMessage Message
        {
            get
            {
                task.GetAwaiter().GetResult();
                return message;
            }
        }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle => ((IAsyncResult)task).AsyncWaitHandle;
        public bool CompletedSynchronously => false;
        public bool IsCompleted => task.IsCompleted;
    }
}
