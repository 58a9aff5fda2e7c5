// Stand-in for the RemObjects SDK runtime: named values and the stand-in's own simple wire format for them.
using RemObjects.SDK.Types;

namespace RemObjects.SDK;

// Holds values by name. On the wire a value is a tag byte and then:
// 0 null, 1 string, 2 bool, 3 int, 4 DateTime (Int64), 5 bytes (Int32 count), 6 array (Int32 count, values),
// 7 record (Int32 count, then name and value each). A complex type is a record of its fields, a Binary its bytes.
public class Serializer
{
    internal Dictionary<string, object> Values = new();

    // Values are looked up by name, so the order of writing does not matter.
    public bool RecordStrictOrder => true;

    public void WriteAnsiString(string name, string value) => Values[name] = value;
    public void WriteInt32(string name, int value) => Values[name] = value;
    public void WriteBoolean(string name, bool value) => Values[name] = value;
    public void WriteDateTime(string name, DateTime value) => Values[name] = value;
    /// <summary>
    /// The type and format arguments are ignored in this stub, and only the value's runtime type
    /// picks its encoding, unlike the RemObjects SDK serializer, which streams by the declared type
    /// and format.
    /// </summary>
    public void Write(string name, object value, Type type, StreamingFormat format) => Values[name] = ToWire(value);

    public string ReadAnsiString(string name) => (string)Get(name);
    public int ReadInt32(string name) => (int)Get(name);
    public bool ReadBoolean(string name) => (bool)Get(name);
    public DateTime ReadDateTime(string name) => (DateTime)Get(name);
    public object Read(string name, Type type, StreamingFormat format) => FromWire(Get(name), type);

    public void Clear() => Values.Clear();

    object Get(string name) =>
        Values.TryGetValue(name, out var value) ? value : throw new KeyNotFoundException($"No value named '{name}'.");

    /// <summary>
    /// Only null, string, bool, int, DateTime, Binary, complex types and arrays of these pass in
    /// this stub; any other type, such as long or double, throws NotSupportedException, while the
    /// RemObjects SDK streams such types as well.
    /// </summary>
    static object ToWire(object value) => value switch
    {
        null or string or bool or int or DateTime => value,
        Binary binary => binary.ToArray(),
        ComplexType complex => RecordOf(complex),
        Array array => array.Cast<object>().Select(ToWire).ToArray(),
        _ => throw new NotSupportedException($"Cannot send a {value.GetType().Name}."),
    };

    static Dictionary<string, object> RecordOf(ComplexType complex)
    {
        var serializer = new Serializer();
        complex.WriteComplex(serializer);
        return serializer.Values;
    }

    static object FromWire(object value, Type type)
    {
        if (value == null)
            return null;
        if (type == typeof(Binary))
            return new Binary((byte[])value);
        if (type.IsArray)
        {
            var items = (object[])value;
            var array = Array.CreateInstance(type.GetElementType(), items.Length);
            for (var i = 0; i < items.Length; i++)
                array.SetValue(FromWire(items[i], type.GetElementType()), i);
            return array;
        }
        if (typeof(ComplexType).IsAssignableFrom(type))
        {
            var complex = (ComplexType)Activator.CreateInstance(type);
            complex.ReadComplex(new Serializer { Values = (Dictionary<string, object>)value });
            return complex;
        }
        return value;
    }

    internal static void Put(BinaryWriter writer, object value)
    {
        switch (value)
        {
            case null: writer.Write((byte)0); break;
            case string s: writer.Write((byte)1); writer.Write(s); break;
            case bool b: writer.Write((byte)2); writer.Write(b); break;
            case int i: writer.Write((byte)3); writer.Write(i); break;
            case DateTime d: writer.Write((byte)4); writer.Write(d.ToBinary()); break;
            case byte[] bytes: writer.Write((byte)5); writer.Write(bytes.Length); writer.Write(bytes); break;
            case object[] items:
                writer.Write((byte)6);
                writer.Write(items.Length);
                foreach (var item in items)
                    Put(writer, item);
                break;
            case Dictionary<string, object> record:
                writer.Write((byte)7);
                writer.Write(record.Count);
                foreach (var (name, item) in record)
                {
                    writer.Write(name);
                    Put(writer, item);
                }
                break;
        }
    }

    internal static object Take(BinaryReader reader)
    {
        switch (reader.ReadByte())
        {
            case 0: return null;
            case 1: return reader.ReadString();
            case 2: return reader.ReadBoolean();
            case 3: return reader.ReadInt32();
            case 4: return DateTime.FromBinary(reader.ReadInt64());
            case 5: return reader.ReadBytes(reader.ReadInt32());
            case 6:
                var items = new object[reader.ReadInt32()];
                for (var i = 0; i < items.Length; i++)
                    items[i] = Take(reader);
                return items;
            case 7:
                var record = new Dictionary<string, object>();
                for (var n = reader.ReadInt32(); n > 0; n--)
                {
                    var name = reader.ReadString();
                    record[name] = Take(reader);
                }
                return record;
            default: throw new InvalidDataException("Unknown value on the wire.");
        }
    }

    // For logs: name=value, a Binary as its length.
    internal static string Show(object value) => value switch
    {
        null => "null",
        byte[] bytes => $"{bytes.Length} bytes",
        object[] items => "[" + string.Join("; ", items.Select(Show)) + "]",
        Dictionary<string, object> record => string.Join(", ", record.Select(v => $"{v.Key}={Show(v.Value)}")),
        _ => value.ToString(),
    };
}
