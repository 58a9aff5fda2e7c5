/*
 * Lets an operator delete one configured scale. It lists the definitions whose category matches
 * "Scale" and has the operator pick one from a pick list. After a YES/NO confirmation it unloads
 * and drops any running device with the same InstanceId. It then removes the definition and saves
 * the definition list.
 */
using System;
using System.Linq;
using IxvaLix.Controls;
using AuroraPlugin;
using Avalonia.Media;
using Aurora;

namespace ScalesModule.Admin
{
    public class DeleteScale : IAdminItem
    {
        private const string ScaleCategory = "Scale";

        private static readonly ButtonBarButton YesButton = new ButtonBarButton
        {
            Caption = "YES",
            Tag = "YES"
        };

        private static readonly ButtonBarButton NoButton = new ButtonBarButton
        {
            Caption = "NO",
            Tag = "NO"
        };

        private static readonly ButtonBarButton OkButton = new ButtonBarButton
        {
            Caption = "OK",
            Tag = "OK"
        };

        public Guid Controller => Guid.Empty;
        public string Description => "Delete a configured scale";
        public string Group => "Scales";
        public Guid Id => Guid.NewGuid();
        public AdminModes Mode => AdminModes.Execute;
        public string Name => "Delete Scale";
        public IImage? Image => null;

        public async void Execute(IHostInterface host)
        {
            // The category match ignores case, so "scale" and "SCALE" both qualify, and the list
            // is sorted by Description for the picker.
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
                "Select Scale to Delete",
                "Description",
                definitions);

            // A cancel, or a selection that is not a GalleryItem wrapping a DeviceDefinition, ends
            // the task silently with nothing changed.
            if (results.Result != PageResult.Ok)
                return;

            if (results.Data is not GalleryItem selectedItem)
                return;

            if (selectedItem.Value is not DeviceDefinition def)
                return;

            // Confirm deletion
            string scaleName = !string.IsNullOrWhiteSpace(def.Description)
                ? def.Description
                : def.InstanceId.ToString();

            // When Description is blank, the prompt uses the InstanceId text so it always names
            // the scale.
            var confirm = await host.ShowMessageBoxDialogAsync(
                "Confirm Delete",
                $"Delete scale: {scaleName}?",
                new[] { YesButton, NoButton });

            // A null result or any tag other than YES, such as dismissing the dialog, cancels
            // before anything is touched.
            if (confirm?.Tag?.ToString() != "YES")
                return;

            // Unload device instance if loaded
            var device = host.PluginManager.Devices
                .FirstOrDefault(d => d.InstanceId == def.InstanceId);

            if (device != null)
            {
                // The instance is stopped and unloaded while it is still in Devices and only then
                // removed from that list; when no instance is loaded, only the definition is dropped.
                await device.StopAsync();
                host.PluginManager.UnloadDevice(device);
                host.PluginManager.Devices.Remove(device);
            }

            host.PluginManager.DeviceDefinitions.Remove(def);
            // Saving comes last, after both in-memory lists have been updated, so the saved list
            // no longer contains the deleted scale.
            host.PluginManager.SaveDeviceDefinitions();
        }
    }
}
