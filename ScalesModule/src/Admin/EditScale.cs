/*
 * Lets an operator edit one configured scale, chosen the same way as in the delete task. It makes
 * sure a device instance exists for that scale, loading and registering one when none is running.
 * It then hands the host, device and definition to a ScaleConfigSettings popup. On OK the view
 * model applies its edits, and if it reports a model change, a previously running instance is
 * unloaded and removed before the definition list is saved.
 */
using System;
using System.Linq;
using IxvaLix.Controls;
using AuroraPlugin;
using Avalonia.Media;
using Aurora;

namespace ScalesModule.Admin
{
    public class EditScale : IAdminItem
    {
        private const string ScaleCategory = "Scale";

        private static readonly ButtonBarButton OkButton = new ButtonBarButton
        {
            Caption = "OK",
            Tag = "OK"
        };

        private static readonly ButtonBarButton CancelButton = new ButtonBarButton
        {
            Caption = "CANCEL",
            Tag = "CANCEL"
        };

        public Guid Controller => Guid.Empty;
        public string Description => "Edit an existing scale";
        public string Group => "Scales";
        public Guid Id => Guid.NewGuid();
        public AdminModes Mode => AdminModes.Execute;
        public string Name => "Edit Scale";
        public IImage? Image => null;

        public async void Execute(IHostInterface host)
        {
            // Uses the same case-insensitive "Scale" filter and Description ordering as the delete
            // task.
            var definitions = host.PluginManager.DeviceDefinitions
                .Where(d => string.Equals(d.Category, ScaleCategory, StringComparison.OrdinalIgnoreCase))
                .OrderBy(d => d.Description)
                .ToList();

            if (definitions.Count == 0)
            {
                await host.ShowMessageBoxAsync(
                    "Scales",
                    "No scales are configured yet.",
                    new[] { OkButton });
                return;
            }

            var results = await host.ShowPickListAsync(
                "Select Scale",
                "Description",
                definitions);

            // A cancel or an unexpected selection shape returns before any device is loaded.
            if (results.Result != PageResult.Ok)
                return;

            if (results.Data is not GalleryItem selectedItem)
                return;

            if (selectedItem.Value is not DeviceDefinition def)
                return;

            IDevice? existingDevice = host.PluginManager.Devices
                .FirstOrDefault(d => d.InstanceId == def.InstanceId);

            // Reuses the running instance matched by InstanceId, or otherwise loads one from the
            // definition (LoadDevice adds it to Devices), so the settings view always gets a device.
            IDevice device = existingDevice ?? host.PluginManager.LoadDevice(def, host);

            var configSettings = new ScaleConfigSettings();
            configSettings.Initialize(host, device, def);

            var configResults = await host.ShowPopupAsync(
                configSettings,
                "Edit Scale",
                new[] { OkButton, CancelButton });

            // Anything but the OK tag, including a null result, discards the popup edits, and a
            // device loaded above stays in Devices.
            if (configResults?.Tag?.ToString() != "OK")
                return;

            configSettings.Vm.ApplyChanges();

            // Only an instance that was running before this edit is stopped and unloaded here, so a
            // device loaded by this task stays loaded even when the model changed.
            if (configSettings.Vm.ModelChanged && existingDevice != null)
            {
                await existingDevice.StopAsync();
                host.PluginManager.UnloadDevice(existingDevice);
                host.PluginManager.Devices.Remove(existingDevice);
            }

            // The list is saved on every OK, whether or not the model changed.
            host.PluginManager.SaveDeviceDefinitions();
        }
    }
}
