/*
 * Declares plugin and device management covering loaded plugin assemblies, admin items, process
 * controllers, and device definitions and instances. Guid lookups return a single item, while name
 * lookups return an IEnumerable that can hold several matches. Device definitions load and save
 * through a parameterless form, a file name or a Stream. Loading devices and plugins takes an
 * IHostInterface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace AuroraPlugin
{
    public interface IPluginManager
    {
        /// <summary>
        /// Takes a Type rather than an instance.
        /// </summary>
        void AddAdminItem(Type type);
        List<IAdminItem> AdminItems { get; }

        List<IProcessController> Controllers { get; }
        List<DeviceDefinition> DeviceDefinitions { get; }
        List<IDevice> Devices { get; }
        List<IDevice> AvailableDevices { get; }

        IAdminItem GetAdminItemById(Guid id);
        IEnumerable<IAdminItem> GetAdminItemsByName(string name);
        IProcessController GetControllerById(Guid id);
        IEnumerable<IProcessController> GetControllersByName(string name);
        IDevice GetDeviceById(Guid instanceId);
        /// <summary>
        /// Takes a type Guid, unlike GetDeviceById, which takes an instance Guid; both return
        /// IDevice.
        /// </summary>
        IDevice GetDeviceTypeById(Guid typeId);
        IEnumerable<IDevice> GetDevicesByName(string name);
        IDevice LoadDevice(DeviceDefinition def, IHostInterface host);
        void LoadAllDevices(IHostInterface host);

        void LoadDeviceDefinitions();
        void LoadDeviceDefinitions(string filename);
        void LoadDeviceDefinitions(Stream stream);
        void LoadPlugins(string searchPath, IHostInterface host);

        List<Assembly> Plugins { get; }

        void SaveDeviceDefinitions();
        void SaveDeviceDefinitions(string filename);
        void SaveDeviceDefinitions(Stream stream);

        /// <summary>
        /// Read-write, unlike the other members.
        /// </summary>
        IProcessController SelectedController { get; set; }

        Task StartAllDevicesAsync(CancellationToken cancellationToken = default);
        Task StopAllDevicesAsync(CancellationToken cancellationToken = default);
        void UnloadDevice(IDevice device);
        void UnloadAllDevices();

    }
}
