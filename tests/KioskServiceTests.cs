/*
 * Runs the generated kiosk client against a local KioskServer. Each test gets its own server, a
 * TCP channel to the server's port, and the service proxy on that channel. An event receiver on
 * the same channel hands each server event to a Recorder proxy. Calls return their results
 * directly. Events arrive on another thread and are queued, so Next waits for the oldest one and
 * checks its name. Tests must therefore read events in the order the server sends them.
 */
using System.Collections.Concurrent;
using System.Reflection;
using RemObjects.SDK;
using Unattended;
using Xunit;

namespace Aurora.Tests;

// The generated kiosk client (CoKioskService, KioskEventSink_EventSinkInvoker) against the KioskServer stand-in on 127.0.0.1.
public class KioskServiceTests : IDisposable
{
    /// <summary>
    /// The station list checked below begins with the name given here.
    /// </summary>
    readonly KioskServer.Server server = new(0, "Lane1");
    readonly TcpClientChannel channel;
    readonly IKioskService service;
    readonly BlockingCollection<(string Name, object?[] Args)> events = new();

    public KioskServiceTests()
    {
        channel = new TcpClientChannel("127.0.0.1", server.Port);
        service = CoKioskService.Create(new Message(), channel);
        // DispatchProxy.Create builds an IKioskEventSink whose every call lands in
        // Recorder.Invoke; the cast through object gives it the shared queue before it is
        // registered.
        var sink = DispatchProxy.Create<IKioskEventSink, Recorder>();
        ((Recorder)(object)sink).Events = events;
        new EventReceiver(channel).RegisterEventHandler(sink, typeof(IKioskEventSink));
    }

    public void Dispose()
    {
        channel.Dispose();
        server.Dispose();
    }

    [Fact]
    public void CallReachesServerAndResultComesBack()
    {
        Assert.True(service.Login("Kiosk7"));
        Assert.Equal(["Lane1", "Kiosk7"], service.GetStationList());
    }

    [Fact]
    public void EventReachesHandlerWithItsArguments()
    {
        var image = Path.GetTempFileName();
        File.WriteAllBytes(image, [1, 2, 3]);
        service.Login("Kiosk7");

        // Coffee gets value 1 and the temp file as its image, Tea gets value 2 and no image, so
        // only the first menu item carries the bytes.
        server.Command($"menu Coffee=1={image};Tea=2");
        var menu = (MenuItem[])Next("OnMenu")[0];
        Assert.Equal(["Coffee/1", "Tea/2"], menu.Select(i => $"{i.Caption}/{i.Value}"));
        Assert.Equal([1, 2, 3], menu[0].Image.ToArray());
        Assert.Null(menu[1].Image);

        server.Command("confirm Total|Item=3;Price=4.50");
        var confirm = Next("OnConfirm");
        Assert.Equal("Total", confirm[0]);
        Assert.Equal(["Item/3", "Price/4.50"], ((ListItem[])confirm[1]).Select(i => $"{i.Caption}/{i.Value}"));
        File.Delete(image);
    }

    object?[] Next(string name)
    {
        // Waits at most 5000 ms; an event with another name fails the test instead of being
        // skipped.
        Assert.True(events.TryTake(out var e, 5000), "no event came");
        Assert.Equal(name, e.Name);
        return e.Args;
    }

    // An IKioskEventSink that records each event called on it.
    public class Recorder : DispatchProxy
    {
        public BlockingCollection<(string, object?[])> Events;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Events.Add((method!.Name, args!));
            return null;
        }
    }
}
