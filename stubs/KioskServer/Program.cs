// Stand-in for the server that commands the kiosk stations. It serves IKioskService on 127.0.0.1 and prints
// each call; each line typed on its standard input sends one IKioskEventSink event to the logged-in stations.
// Usage: KioskServer [port (8185)] [station ...]
using RemObjects.SDK;
using RemObjects.SDK.Types;
using Unattended;

namespace KioskServer;

/// <summary>
/// Main takes the port (8185 if none) and any further station names, and each request reaches
/// Serve, which keeps the station named at Login in the connection's Tag, lists the given names
/// united with the logged-in ones, answers GetWeight with the last weight event sent, writes a
/// signature to a timestamped PNG in the working folder and throws on unknown calls so the channel
/// answers with an error. Command splits a typed line's arguments on '|' into at most as many parts
/// as its event takes, so the last part keeps any further '|'. It then sends the event to each
/// connection with a Tag, skipping any that throw IOException.
/// </summary>
public class Server : IDisposable
{
    // command -> event and its arguments, typed separated by '|'. Items and Buttons are "Caption=Value[=image file];...",
    // State is 1 or 0, FileName a file whose bytes are sent as Data.
    static readonly Dictionary<string, (string Event, string[] Args)> Commands = new()
    {
        ["menu"] = ("OnMenu", ["Items"]),
        ["string"] = ("OnStringPrompt", ["Caption", "DefaultValue"]),
        ["number"] = ("OnNumberPrompt", ["Caption", "DefaultValue"]),
        ["confirm"] = ("OnConfirm", ["Caption", "Items"]),
        ["gallery"] = ("OnGallery", ["Caption", "Items"]),
        ["list"] = ("OnList", ["Caption", "Items"]),
        ["message"] = ("OnMessageDialog", ["Caption", "Text", "Buttons"]),
        ["signature"] = ("OnSignature", ["Caption"]),
        ["idle"] = ("OnIdle", ["Caption"]),
        ["card"] = ("OnCreditCard", ["Caption"]),
        ["input"] = ("OnGetInput", ["Input"]),
        ["output"] = ("OnSetOutput", ["Output", "State"]),
        ["keys"] = ("OnKeys", ["Keys"]),
        ["print"] = ("OnPrint", ["FileName"]),
        ["version"] = ("OnVersion", ["Version"]),
        ["weight"] = ("OnWeightChange", ["Weight"]),
        ["reset"] = ("OnStationReset", []),
    };

    readonly TcpServerChannel channel;
    readonly string[] stations;
    string weight = "0";

    public Server(int port, params string[] stations)
    {
        this.stations = stations;
        channel = new TcpServerChannel(port, Serve);
    }

    public int Port => channel.Port;

    public void Dispose() => channel.Dispose();

    void Serve(ServerConnection client, Message call, Message answer)
    {
        var station = client.Tag;
        var note = "";
        switch (call.MessageName)
        {
            case "Login":
                client.Tag = call.ReadAnsiString("Station");
                answer.WriteBoolean("Result", true);
                break;
            case "LogOut":
                client.Tag = null;
                break;
            case "Ping":
                answer.WriteBoolean("Result", true);
                break;
            case "GetStationList":
                var loggedIn = channel.Connections.Select(c => c.Tag).OfType<string>();
                answer.Write("Result", stations.Union(loggedIn).ToArray(), typeof(string[]), StreamingFormat.NullTerminated);
                break;
            case "GetWeight":
                answer.WriteAnsiString("Result", weight);
                break;
            case "SaveSignature":
                var file = $"signature-{DateTime.Now:yyyyMMdd-HHmmss-fff}.png";
                File.WriteAllBytes(file, ((Binary)call.Read("Signature", typeof(Binary), StreamingFormat.Native)).ToArray());
                note = " -> " + file;
                break;
            case "CompleteStep" or "Confirmed" or "CardScanned" or "ProcessCreditCard" or "SendKeys" or "Reset":
                break;
            default:
                throw new InvalidOperationException("Unknown call " + call.MessageName);
        }
        Console.WriteLine($"< {station ?? client.Tag ?? "-"}: {call}{note}");
    }

    // Sends the event that a typed line names to the logged-in stations; false if the command is unknown.
    public bool Command(string line)
    {
        var words = line.Trim().Split(' ', 2);
        if (!Commands.TryGetValue(words[0], out var command))
            return false;
        var args = words.Length > 1 ? words[1].Split('|', Math.Max(1, command.Args.Length)) : [];
        var message = new Message();
        message.InitializeEventMessage("KioskEventSink", command.Event);
        for (var i = 0; i < command.Args.Length; i++)
        {
            var name = command.Args[i];
            var text = i < args.Length ? args[i].Trim() : "";
            if (name is "Items" or "Buttons")
                message.Write(name, Items(command.Event, text), null, StreamingFormat.Native);
            else if (name == "State")
                message.WriteBoolean(name, text is "1" or "true" or "on");
            else if (name == "FileName")
            {
                message.Write("Data", new Binary(File.ReadAllBytes(text)), typeof(Binary), StreamingFormat.Native);
                message.WriteAnsiString(name, Path.GetFileName(text));
                message.WriteDateTime("Date", DateTime.Now);
            }
            else
                message.WriteAnsiString(name, text);
        }
        if (command.Event == "OnWeightChange")
            weight = message.ReadAnsiString("Weight");
        var sent = 0;
        foreach (var client in channel.Connections.Where(c => c.Tag != null))
        {
            try
            {
                client.Send(message);
                sent++;
            }
            catch (IOException)
            {
                // that station went away
            }
        }
        Console.WriteLine($"> {message} to {sent} station(s)");
        return true;
    }

    // "Coffee=1=coffee.png;Tea=2" -> items of the type that the event takes.
    static Array Items(string eventName, string text)
    {
        var items = text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(item => item.Split('=', 3)).ToArray();
        string Value(string[] item) => item.Length > 1 ? item[1] : "";
        Binary Image(string[] item) => item.Length > 2 ? new Binary(File.ReadAllBytes(item[2])) : null;
        return eventName switch
        {
            "OnMenu" or "OnMessageDialog" => items.Select(i => new MenuItem { Caption = i[0], Value = Value(i), Image = Image(i) }).ToArray(),
            "OnGallery" => items.Select(i => new GalleryItem { Caption = i[0], Value = Value(i), Image = Image(i) }).ToArray(),
            _ => items.Select(i => new ListItem { Caption = i[0], Value = Value(i) }).ToArray(),
        };
    }

    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 8185;
        using var server = new Server(port, args.Skip(1).ToArray());
        Console.WriteLine($"KioskServer (stand-in) on 127.0.0.1:{server.Port}; type help for the commands.");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "quit")
                return;
            if (line == "help")
            {
                foreach (var (name, (eventName, names)) in Commands)
                    Console.WriteLine($"  {name} {string.Join("|", names)}  ({eventName})");
                Console.WriteLine("  Items/Buttons: Caption=Value[=image file];...  State: 1 or 0  FileName: a file to send");
                Console.WriteLine("  e.g. menu Coffee=1;Tea=2   confirm Total|Item=3;Price=4.50   message Title|Text|OK=1;NO=0");
                Console.WriteLine("  quit ends the server");
                continue;
            }
            try
            {
                if (line != "" && !server.Command(line))
                    Console.WriteLine("Unknown command; type help.");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }
        Thread.Sleep(Timeout.Infinite); // no more input: go on serving until stopped
    }
}
