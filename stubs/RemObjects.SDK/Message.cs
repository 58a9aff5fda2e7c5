// Stand-in for the RemObjects SDK runtime: a request, an answer or an event, with its named values.
namespace RemObjects.SDK;

public interface IMessage
{
    void InitializeRequestMessage(IClientChannel channel, string libraryName, string interfaceName, string messageName);
    void FinalizeMessage();
    void Clear();
    void WriteInt32(string name, int value);
    void WriteAnsiString(string name, string value);
    void Write(string name, object value, Type type, StreamingFormat format);
    string ReadAnsiString(string name);
    bool ReadBoolean(string name);
    DateTime ReadDateTime(string name);
    object Read(string name, Type type, StreamingFormat format);
}

public enum MessageKind : byte { Request, Answer, Error, Event }

public class Message : Serializer, IMessage
{
    public MessageKind Kind { get; set; }

    // The service's interface (e.g. "KioskService") or, for an event, the sink's (e.g. "KioskEventSink").
    public string InterfaceName { get; set; } = "";

    // The method or event called, e.g. "Login" or "OnMenu".
    public string MessageName { get; set; } = "";

    public void InitializeRequestMessage(IClientChannel channel, string libraryName, string interfaceName, string messageName) =>
        Initialize(MessageKind.Request, interfaceName, messageName);

    public void InitializeEventMessage(string sinkName, string eventName) => Initialize(MessageKind.Event, sinkName, eventName);

    public void Initialize(MessageKind kind, string interfaceName, string messageName)
    {
        Kind = kind;
        InterfaceName = interfaceName;
        MessageName = messageName;
        Clear();
    }

    /// <summary>
    /// Does nothing in this stub, where the values are encoded only when the channel calls WriteTo,
    /// unlike the RemObjects SDK, where this call completes the message's stream before it is
    /// dispatched.
    /// </summary>
    public void FinalizeMessage() { }

    internal void CopyFrom(Message other)
    {
        Kind = other.Kind;
        Values = other.Values;
    }

    internal void WriteTo(Stream stream)
    {
        var buffer = new MemoryStream();
        var writer = new BinaryWriter(buffer);
        writer.Write((byte)Kind);
        writer.Write(InterfaceName);
        writer.Write(MessageName);
        Put(writer, Values);
        stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
    }

    internal static Message ReadFrom(BinaryReader reader) => new()
    {
        Kind = (MessageKind)reader.ReadByte(),
        InterfaceName = reader.ReadString(),
        MessageName = reader.ReadString(),
        Values = (Dictionary<string, object>)Take(reader),
    };

    public override string ToString() => $"{MessageName}({Show(Values)})";
}
