/*
 * Adds a scale device from the admin screen. It picks the alphabetically first scale driver, loads
 * a device for a new definition, and shows that device's settings in an OK/Cancel popup. On OK,
 * the edited values are applied, and the definition is added to the plugin manager's list and
 * saved. On any other result, the device is unloaded and nothing is saved.
 */
using AuroraPlugin;
using IxvaLix.Controls;
using Avalonia.Media;

namespace ScalesModule.Admin;

public class AddScale : IAdminItem
{
    private const string ScaleCategory = "Scale";

    private static readonly ButtonBarButton OkButton = new ButtonBarButton { Caption = "OK", Tag = "OK" };
    private static readonly ButtonBarButton CancelButton = new ButtonBarButton { Caption = "CANCEL", Tag = "CANCEL" };

    public Guid Controller   => Guid.Empty;
    public string Description => "Add a new scale";
    public string Group      => "Scales";
    public Guid Id           => Guid.NewGuid();
    public AdminModes Mode   => AdminModes.OnScreen;
    public string Name       => "Add Scale";
    public IImage Image      => null;

    public async void Execute(IHostInterface host)
    {
        var scaleModels = host.PluginManager.AvailableDevices
            .Where(d => string.Equals(d.Category, ScaleCategory, StringComparison.OrdinalIgnoreCase))
            .OrderBy(d => d.Name)
            .ToList();

        // Drivers are matched by category without regard to case, so "scale" and "SCALE" both
        // count.
        if (scaleModels.Count == 0)
        {
            await host.ShowMessageBoxAsync(
                "Scales",
                "No scale drivers were found (Category = 'Scale').",
                new[] { OkButton });
            return;
        }

        // The list is ordered by name, so the starting model is the first scale driver by name.
        var selected = scaleModels[0];

        var definition = new DeviceDefinition
        {
            TypeId     = selected.Id,
            InstanceId = Guid.NewGuid(),
            Category   = selected.Category,
            Description= ScaleCategory,
            DateAdded  = DateTime.UtcNow
        };

        var device = host.PluginManager.LoadDevice(definition, host);

        var settings = new ScaleConfigSettings();
        settings.Initialize(host, device, definition);

        var buttons = new[] { OkButton, CancelButton };

        var result = await host.ShowPopupAsync(
            settings,
            "Add Scale",
            buttons);

        // A null result or any tag other than OK is treated as a cancel.
        if (result?.Tag?.ToString() != "OK")
        {
            // This unloads the device the settings hold now, not the local device. A model switch
            // in the popup can replace the device loaded above.
            host.PluginManager.UnloadDevice(settings.Vm.Device);
            return;
        }

        // Edits must be applied before the definition is stored, so that the saved definition
        // carries the new values.
        settings.Vm.ApplyChanges();

        host.PluginManager.DeviceDefinitions.Add(definition);
        host.PluginManager.SaveDeviceDefinitions();
    }
}
