/*
 * Three xUnit tests check that settings come back unchanged after being saved as JSON and loaded
 * again. The first copies every connection setting from one ZendaliaScale onto a DeviceDefinition,
 * goes through an in-memory stream and applies the result to a fresh scale. The other two write a
 * dictionary and a SettingsStore to files and read them back. Each test gets its own temporary
 * folder, which Dispose removes.
 */
using System.IO.Ports;
using AuroraPlugin;
using IxvaLix.Utility;
using ScalesModule;
using Xunit;

namespace Aurora.Tests;

public sealed class SettingsTests : IDisposable
{
    /// <summary>
    /// The Guid keeps the folder apart from other runs; the folder is only created when something
    /// is saved into it.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "aurora-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // The first test writes only to memory, so the folder may never exist.
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    [Fact]
    public void DeviceDefinition_CarriesDeviceSettingsThroughJson()
    {
        // Every setting gets a value so that the final tuple checks all nine.
        var source = new ZendaliaScale(NullHost.Instance)
        {
            BaudRate = 19200, DataBits = 7, Parity = Parity.Even, PortName = "/dev/ttyUSB1",
            HostNameOrAddress = "scale.local", Port = 4001, EnableServer = true, ListenPort = 5001,
            ConnectionMode = ConnectionMode.TCP
        };
        var definition = new DeviceDefinition { TypeId = source.Id, InstanceId = Guid.NewGuid(), Description = "Zendalia" };
        definition.CaptureFrom(source);
        using var json = new MemoryStream();
        AuroraJson.Save(json, definition);
        // Rewinds the stream, which the save left at its end, so loading reads from the start.
        json.Position = 0;

        var target = new ZendaliaScale(NullHost.Instance);
        AuroraJson.Load<DeviceDefinition>(json).ApplyTo(target);

        // The InstanceId comes from the definition, not from the source scale.
        Assert.Equal(definition.InstanceId, target.InstanceId);
        Assert.Equal((19200, 7, Parity.Even, "/dev/ttyUSB1", "scale.local", 4001, true, 5001, ConnectionMode.TCP),
            (target.BaudRate, target.DataBits, target.Parity, target.PortName, target.HostNameOrAddress, target.Port,
                target.EnableServer, target.ListenPort, target.ConnectionMode));
    }

    [Fact]
    public void AuroraJson_SaveAndLoad_RoundTripThroughFile()
    {
        var path = Path.Combine(_folder, "nested", "values.json");
        // The "nested" folder does not exist yet, so the save must create it.
        AuroraJson.Save(path, new Dictionary<string, decimal> { ["tare"] = 1.25m, ["gross"] = -3m });

        Assert.Equal(new Dictionary<string, decimal> { ["tare"] = 1.25m, ["gross"] = -3m },
            AuroraJson.Load<Dictionary<string, decimal>>(path));
    }

    [Fact]
    public void SettingsStore_SectionsAndItems_RoundTripThroughFile()
    {
        var path = Path.Combine(_folder, "nested", "settings.json");
        var store = new SettingsStore();
        store.SetItem("Scale", "Port", 4001);
        store.SetItem("Scale", "Host", "scale.local");
        store.SetItem("Kiosk", "Prices", new[] { 1.5m, 2m });
        store.SaveToFile(path);

        var loaded = new SettingsStore();
        loaded.LoadFromFile(path);
        Assert.Equal(4001, loaded.GetItem<int>("Scale", "Port"));
        Assert.Equal("scale.local", loaded.GetItem<string>("Scale", "Host"));
        Assert.Equal(new[] { 1.5m, 2m }, loaded.GetItem<decimal[]>("Kiosk", "Prices"));
        // Two items in "Scale" shows that the "Kiosk" item stays in its own section.
        Assert.Equal(2, loaded.Section("Scale").Count);
    }
}
