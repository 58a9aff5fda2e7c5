// Stand-in for the RemObjects SDK runtime: a server channel on 127.0.0.1 that answers requests and sends
// events to its clients over TCP.
using System.Net;
using System.Net.Sockets;

namespace RemObjects.SDK;

public class TcpServerChannel : IDisposable
{
    readonly TcpListener listener;
    readonly Action<ServerConnection, Message, Message> handler;
    readonly List<ServerConnection> connections = new();

    // handler(connection, request, answer) reads the request and writes the answer's values;
    // what it throws goes back to the caller as a ServerException. Port 0 takes a free port.
    public TcpServerChannel(int port, Action<ServerConnection, Message, Message> handler)
    {
        this.handler = handler;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(AcceptLoop) { IsBackground = true, Name = "TcpServerChannel" }.Start();
    }

    public int Port { get; }

    public ServerConnection[] Connections
    {
        get
        {
            lock (connections)
                return connections.ToArray();
        }
    }

    void AcceptLoop()
    {
        try
        {
            while (true)
            {
                var connection = new ServerConnection(listener.AcceptTcpClient());
                lock (connections)
                    connections.Add(connection);
                new Thread(() => Serve(connection)) { IsBackground = true }.Start();
            }
        }
        catch (Exception)
        {
            // the listener was stopped
        }
    }

    void Serve(ServerConnection connection)
    {
        try
        {
            var reader = new BinaryReader(connection.Stream);
            while (true)
            {
                var request = Message.ReadFrom(reader);
                var answer = new Message();
                answer.Initialize(MessageKind.Answer, request.InterfaceName, request.MessageName);
                try
                {
                    handler(connection, request, answer);
                }
                catch (Exception e)
                {
                    answer.Initialize(MessageKind.Error, request.InterfaceName, request.MessageName);
                    answer.WriteAnsiString("Error", e.Message);
                }
                connection.Send(answer);
            }
        }
        catch (Exception)
        {
            // the client went away
        }
        finally
        {
            lock (connections)
                connections.Remove(connection);
            connection.Close();
        }
    }

    public void Dispose()
    {
        listener.Stop();
        foreach (var connection in Connections)
            connection.Close();
    }
}

public class ServerConnection
{
    readonly TcpClient client;

    internal ServerConnection(TcpClient client)
    {
        this.client = client;
        Stream = client.GetStream();
    }

    internal NetworkStream Stream { get; }

    // What the server keeps for this client, e.g. the station logged in on it.
    public object Tag { get; set; }

    // Sends an answer or an event (see Message.InitializeEventMessage).
    public void Send(Message message)
    {
        lock (client)
            message.WriteTo(Stream);
    }

    internal void Close() => client.Dispose();
}
