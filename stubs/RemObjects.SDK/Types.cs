// Stand-in for the RemObjects SDK runtime: the attributes and base types that the generated code names.
using System.ComponentModel;

namespace RemObjects.SDK
{
    public enum StreamingFormat { Default, Native, AnsiString, NullTerminated }

    [AttributeUsage(AttributeTargets.Class)]
    public class RemotableAttribute : Attribute
    {
        public Type ActivatorClass { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class StreamAsAttribute(StreamingFormat format) : Attribute
    {
        public StreamingFormat Format { get; } = format;
    }

    public interface ITypeActivator
    {
        object CreateInstance();
    }

    public abstract class EventSinkInvoker { }

    public interface IROEventSinkHandlers
    {
        int Count { get; }
        object this[int index] { get; }
    }

    // Disposes what was added to it that is IDisposable (e.g. a Binary read from an event).
    public sealed class ObjectDisposer(int capacity) : IDisposable
    {
        readonly List<object> items = new(capacity);

        public void Add(object item) => items.Add(item);

        public void Dispose()
        {
            foreach (var item in items)
                (item as IDisposable)?.Dispose();
            items.Clear();
        }
    }
}

namespace RemObjects.SDK.Types
{
    // A record type of the service; it writes and reads its fields by name through a Serializer.
    public abstract class ComplexType : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void TriggerPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public abstract void ReadComplex(Serializer serializer);
        public abstract void WriteComplex(Serializer serializer);
    }

    // Bytes, carried on the wire as they are.
    public class Binary : MemoryStream
    {
        public Binary() { }

        public Binary(byte[] bytes)
        {
            Write(bytes);
            Position = 0;
        }
    }
}
