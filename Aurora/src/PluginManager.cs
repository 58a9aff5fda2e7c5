/*
 * Discovers plugin assemblies, creates their controllers, admin items and device prototypes by
 * reflection, and turns persisted DeviceDefinition records into running device instances.
 * LoadPlugins or LoadPlugin must run before LoadDevice or LoadAllDevices, because a definition is
 * built by finding a prototype in AvailableDevices whose Id equals its TypeId and constructing a
 * new object of that prototype's runtime type. DeviceDefinitions is loaded and saved on its own,
 * separately from the running Devices list, so unloading a device never touches its definition.
 * Start and stop failures are written to Trace instead of thrown, so one failing device does not
 * end a loop over the others.
 */
using IxvaLix.Utility;
using AuroraPlugin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Aurora;

/// <summary>
/// Manages the lifecycle of plugins, controllers, admin items and devices:
/// discovery, loading, starting/stopping and persisting device definitions.
/// </summary>
public sealed class PluginManager : IPluginManager
{
    /// <summary>
    /// Gets the assemblies that have been loaded as plugins.
    /// </summary>
    public List<Assembly> Plugins { get; } = [];

    /// <summary>
    /// Gets the process controllers discovered in the loaded plugins.
    /// </summary>
    public List<IProcessController> Controllers { get; } = [];

    /// <summary>
    /// Gets the admin items discovered in the loaded plugins.
    /// </summary>
    public List<IAdminItem> AdminItems { get; } = [];

    /// <summary>
    /// Gets the device <i>types</i> (prototype instances) discovered in the
    /// loaded plugins. These are not running devices themselves; each one is
    /// used as a factory to create running <see cref="Devices"/> instances
    /// from a <see cref="DeviceDefinition"/>.
    /// </summary>
    public List<IDevice> AvailableDevices { get; } = [];

    /// <summary>
    /// Gets the persistent device configurations loaded from <c>Devices.json</c>,
    /// whether or not the matching device type is currently available.
    /// </summary>
    public List<DeviceDefinition> DeviceDefinitions { get; } = [];

    /// <summary>
    /// Gets the running device instances that have been loaded.
    /// </summary>
    public List<IDevice> Devices { get; } = [];

    /// <summary>
    /// Gets or sets the currently selected process controller, where applicable.
    /// </summary>
    public IProcessController? SelectedController { get; set; }

    /// <summary>
    /// Instantiates an <see cref="IAdminItem"/> from its type using its
    /// public parameterless constructor and registers it.
    /// </summary>
    public void AddAdminItem(Type type)
    {
        // GetConstructor with Type.EmptyTypes finds only a public parameterless constructor; a
        // type whose constructors all take arguments fails here.
        var ctor = type.GetConstructor(Type.EmptyTypes);
        if (ctor is null)
        {
            throw new InvalidOperationException(
                $"Type '{type.FullName}' implements IAdminItem but does not provide a public parameterless constructor.");
        }

        // Invoke with null passes no arguments; an exception inside the constructor propagates to
        // the caller wrapped in a TargetInvocationException.
        var item = (IAdminItem)ctor.Invoke(null);
        // No duplicate check: registering the same type twice adds two separate instances.
        AdminItems.Add(item);
    }

    /// <summary>
    /// Loads a single plugin assembly from disk, registering any controllers,
    /// admin items and devices it contains.
    /// For controllers and devices, we build the objects from the host interface
    /// </summary>
    public void LoadPlugin(string assemblyPath, IHostInterface host)
    {
        ArgumentNullException.ThrowIfNull(host);
        if (string.IsNullOrWhiteSpace(assemblyPath))
        {
            throw new ArgumentException("Assembly path must be provided.", nameof(assemblyPath));
        }

        Trace.WriteLine("Loading '" + assemblyPath + "'");
        // LoadFrom returns the already loaded assembly when the same path is given again, so the
        // Contains check keeps Plugins free of duplicates, but the type scan below still runs and
        // adds a new set of instances each time.
        var assembly = Assembly.LoadFrom(assemblyPath);
        if (!Plugins.Contains(assembly))
        {
            Plugins.Add(assembly);
        }

        // If GetTypes throws because some type cannot be loaded, the assembly stays in Plugins but
        // none of its types are registered.
        var pluginTypes = assembly.GetTypes();

        // Controllers: concrete types implementing IProcessController.

        foreach (var t in pluginTypes.Where(t => !t.IsAbstract && typeof(IProcessController).IsAssignableFrom(t)))
        {
            Trace.WriteLine($"Controller type '{t.Name}' found");
            // The constructor must take exactly one IHostInterface parameter. A type implementing
            // more than one of the three interfaces is created separately for each list it
            // qualifies for.
            var ctor = t.GetConstructor([typeof(IHostInterface)]);
            if (ctor is null)
            {
                // Throwing here abandons the rest of this assembly: controllers created so far
                // stay registered, while its admin items and devices are never scanned.
                throw new InvalidOperationException(
                    $"Type '{t.FullName}' implements IProcessController but does not " +
                    $"provide a public constructor {t.Name}(IHostInterface host).");
            }

            // Every controller from every plugin receives the same host instance that was passed
            // in.
            var controller = (IProcessController)ctor.Invoke([host]);
            Controllers.Add(controller);
        }

        // Admin items: concrete types implementing IAdminItem.
        foreach (var t in pluginTypes.Where(t => !t.IsAbstract && typeof(IAdminItem).IsAssignableFrom(t)))
        {
            // Admin items are built through their parameterless constructor, so unlike controllers
            // and devices they receive no host.
            AddAdminItem(t);
        }

        // Devices: concrete types implementing IDevice that have a public
        // constructor taking the host interface, used to create the
        // prototype instances for the Available list.
        foreach (var t in pluginTypes.Where(t => !t.IsAbstract && typeof(IDevice).IsAssignableFrom(t)))
        {
            var ctor = t.GetConstructor([typeof(IHostInterface)]);
            if (ctor is null)
            {
                throw new InvalidOperationException(
                    $"Type '{t.FullName}' implements IDevice but does not " +
                    $"provide a public constructor {t.Name}(IHostInterface host).");
            }

            // This prototype is constructed with the host but only serves for its Id and runtime
            // type in LoadDevice and GetDeviceTypeById; nothing in this class starts it.
            var device = (IDevice)ctor.Invoke([host]);
            AvailableDevices.Add(device);
        }
    }

    /// <summary>
    /// Loads the device configuration file <c>Devices.json</c>.
    /// </summary>
    public void LoadDeviceDefinitions()
    {
        // A relative name, so it resolves against the process's current working directory.
        LoadDeviceDefinitions("Devices.json");
    }

    /// <summary>
    /// Loads device <i>definitions</i> (the persistent configurations from
    /// <c>Devices.json</c>) into <see cref="DeviceDefinitions"/>.
    /// </summary>
    public void LoadDeviceDefinitions(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            throw new ArgumentException("Filename must be provided.", nameof(filename));
        }

        // The file is read before the list is cleared, so if Load throws, the previous definitions
        // stay in place; a null result only empties the list.
        var list = AuroraJson.Load<List<DeviceDefinition>>(filename) ?? new List<DeviceDefinition>();
        DeviceDefinitions.Clear();
        DeviceDefinitions.AddRange(list);
    }

    public void LoadDeviceDefinitions(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        // Unlike the file overload, this clears first, so an empty or blank stream, or JSON that
        // fails to parse, leaves DeviceDefinitions empty rather than keeping the old entries.
        DeviceDefinitions.Clear();
        // Length needs a seekable stream; a non-seekable one throws NotSupportedException here,
        // after the list has already been cleared.
        if (stream.Length == 0)
        {
            return;
        }

        // leaveOpen keeps the stream owned by the caller; a byte order mark, if present, overrides
        // the UTF-8 default, and a bufferSize of -1 selects the default size.
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true,
                                            bufferSize: -1, leaveOpen: true);
        var json = reader.ReadToEnd();
        if (string.IsNullOrWhiteSpace(json))
        {
            return;
        }

        // A JSON literal null deserializes to null and adds nothing.
        var list = JsonSerializer.Deserialize<List<DeviceDefinition>>(json);
        if (list is not null)
        {
            DeviceDefinitions.AddRange(list);
        }
    }

    /// <summary>
    /// Saves device definitions to the default device definitions file
    /// ("Devices.json").
    /// </summary>
    public void SaveDeviceDefinitions()
    {
        // Relative path, resolved against the current working directory as in
        // LoadDeviceDefinitions.
        SaveDeviceDefinitions("Devices.json");
    }

    /// <summary>
    /// Saves device definitions to the specified file.
    /// </summary>
    public void SaveDeviceDefinitions(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            throw new ArgumentException("Filename must be provided.", nameof(filename));
        }

        // Only DeviceDefinitions is written, not the running Devices, so a change made on a live
        // device is persisted only if it was also made on its definition.
        AuroraJson.Save(filename, DeviceDefinitions);
    }

    /// <summary>
    /// Saves device definitions to the specified stream.
    /// </summary>
    public void SaveDeviceDefinitions(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        // The whole list is serialized before anything is written, so a serialization failure
        // leaves the stream untouched.
        string json = JsonSerializer.Serialize(DeviceDefinitions);

        // A null encoding makes StreamWriter write UTF-8 without a byte order mark; writing starts
        // at the stream's current position and does not truncate what follows.
        using var writer = new StreamWriter(stream, encoding: null, bufferSize: -1, leaveOpen: true);
        writer.Write(json);
        writer.Flush();
    }

    /// <summary>
    /// Creates a running device instance from a persisted <see cref="DeviceDefinition"/>.
    /// </summary>
    public IDevice LoadDevice(DeviceDefinition def, IHostInterface host)
    {
        ArgumentNullException.ThrowIfNull(def);

        // If a device with this instance id is already loaded, return it.
        // Ensure that the device type matches though - if not, unload before rebuilding.
        var existing = Devices.FirstOrDefault(d => d.InstanceId == def.InstanceId);
        // Reuse is keyed on InstanceId. When the type also matches, the existing instance is
        // returned as is and def is not applied again, so edits to the definition do not reach an
        // already loaded device.
        if (existing is not null)
        {
            if (existing.Id == def.TypeId)
            {
                return existing;
            }

            // A different TypeId means the definition now names another type: the old instance is
            // removed and disposed first, and if the type lookup below then fails, nothing
            // replaces it.
            UnloadDevice(existing);
        }

        // Otherwise create an instance of the proper type using the supplied host.
        var type = (AvailableDevices.FirstOrDefault(d => d.Id == def.TypeId)
                    ?? throw new InvalidOperationException($"Unknown device type {def.TypeId}")).GetType();
        // Only the prototype's runtime type is used; the new instance is built fresh with the
        // given host and shares no fields with the prototype.
        var ctor = type.GetConstructor([typeof(IHostInterface)]);

        if (ctor is null)
        {
            throw new InvalidOperationException(
                $"Device type '{type.FullName}' has no constructor {type.Name}(IHostInterface host).");
        }

        // Exceptions from the device constructor propagate, and the device is not added.
        var device = (IDevice)ctor.Invoke([host]);

        // Propagate the persisted identity into the freshly created instance.
        def.ApplyTo(device);
        // The device joins Devices only after ApplyTo has run on it.
        Devices.Add(device);

        return device;
    }

    /// <summary>
    /// Loads a running instance of every device described in
    /// <see cref="DeviceDefinitions"/>.
    /// </summary>
    public void LoadAllDevices(IHostInterface host)
    {
        // The old instances are stopped and unloaded, and every definition then gets a fresh
        // instance. Two definitions with the same InstanceId still meet: with equal TypeIds the
        // second reuses the first, otherwise the second unloads it.
        _ = StopAllDevicesAsync();
        UnloadAllDevices();
        foreach (var def in DeviceDefinitions)
        {
            try
            {
                // Any failure, whether an unknown type, a missing constructor or a throwing
                // constructor, is logged and the next definition is still tried.
                LoadDevice(def, host);
            }
            catch (Exception ex)
            {
                // A device whose type is missing shouldn't prevent the others
                // from loading.
                Trace.WriteLine($"Skipping device '{def.Description}' (type {def.TypeId}, instance {def.InstanceId}): {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Initializes and starts the specified device.
    /// </summary>
    public async Task StartDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
    {
        // The null check sits inside the try, so a null device is logged instead of thrown.
        // StartAsync runs only after InitializeAsync completes, and cancellation exceptions are
        // caught and logged too, so the returned task completes normally.
        try
        {
            ArgumentNullException.ThrowIfNull(device);
            await device.InitializeAsync(cancellationToken).ConfigureAwait(false);
            await device.StartAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }

    /// <summary>
    /// Initializes and starts all currently loaded devices.
    /// </summary>
    public async Task StartAllDevicesAsync(CancellationToken cancellationToken = default)
    {
        // Snapshot in case the collection is modified mid-iteration.
        foreach (var device in Devices.ToList())
        {
            // Devices are handled one after another. Since each call swallows its own exceptions,
            // a cancelled token is still passed to every remaining device rather than ending the
            // loop.
            await StartDeviceAsync(device, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Stops the specified device.
    /// </summary>
    public async Task StopDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(device);
            // As in StartDeviceAsync, a null device, a failure or a cancellation is logged and not
            // rethrown.
            await device.StopAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }

    /// <summary>
    /// Stops all currently loaded devices.
    /// </summary>
    public async Task StopAllDevicesAsync(CancellationToken cancellationToken = default)
    {
        // Stops the devices one at a time, over a snapshot of the list.
        foreach (var device in Devices.ToList())
        {
            await StopDeviceAsync(device, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Removes a single loaded device instance from the manager and disposes
    /// it if it implements <see cref="IDisposable"/>.
    /// </summary>
    public void UnloadDevice(IDevice device)
    {
        ArgumentNullException.ThrowIfNull(device);

        // Dispose runs even when the device was not in Devices. StopAsync is never called here, so
        // a running device should be stopped before it is unloaded.
        Devices.Remove(device);
        if (device is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    /// <summary>
    /// Removes all currently loaded device instances from the manager and
    /// disposes those that implement <see cref="IDisposable"/>.
    /// </summary>
    public void UnloadAllDevices()
    {
        // Snapshot in case the collection is modified mid-iteration.
        foreach (var device in Devices.ToList())
        {
            // Neither stops the devices nor changes DeviceDefinitions, so LoadAllDevices can
            // rebuild them all later.
            UnloadDevice(device);
        }
    }

    /// <summary>
    /// Loads all plugin assemblies (<c>*.apl</c>) found in the supplied
    /// directory.
    /// </summary>
    public void LoadPlugins(string searchPath, IHostInterface host)
    {
        ArgumentNullException.ThrowIfNull(host);
        if (string.IsNullOrWhiteSpace(searchPath))
        {
            throw new ArgumentException("Search path must be provided.", nameof(searchPath));
        }

        // A missing directory counts as no plugins rather than an error.
        if (!Directory.Exists(searchPath))
        {
            return;
        }

        // Only the top directory is searched, in the order GetFiles returns; a three-letter
        // extension pattern also matches longer extensions that begin with it. A plugin that
        // throws stops the remaining files, while earlier plugins stay loaded.
        foreach (var file in Directory.GetFiles(searchPath, "*.apl", SearchOption.TopDirectoryOnly))
        {
            LoadPlugin(file, host);
        }
    }

    // Lookups -------------------------------------------------------------
    // Ids uniquely identify items within a collection; names may be shared.

    /// <summary>
    /// Gets the admin item with the specified id, or <see langword="null"/>.
    /// </summary>
    public IAdminItem? GetAdminItemById(Guid id) =>
        AdminItems.FirstOrDefault(a => a.Id == id);

    /// <summary>
    /// Gets all admin items with the specified name.
    /// </summary>
    public IEnumerable<IAdminItem> GetAdminItemsByName(string name) =>
        AdminItems.Where(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Gets the controller with the specified id, or <see langword="null"/>.
    /// </summary>
    public IProcessController? GetControllerById(Guid id) =>
        Controllers.FirstOrDefault(c => c.Id == id);

    /// <summary>
    /// Gets all controllers with the specified name.
    /// </summary>
    public IEnumerable<IProcessController> GetControllersByName(string name) =>
        Controllers.Where(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Gets the loaded device with the specified instance id, or <see langword="null"/>.
    /// </summary>
    public IDevice? GetDeviceById(Guid instanceId) =>
        Devices.FirstOrDefault(m => m.InstanceId == instanceId);

    /// <summary>
    /// Gets the available device type with the specified type id, or <see langword="null"/>.
    /// </summary>
    public IDevice? GetDeviceTypeById(Guid typeId) =>
        AvailableDevices.FirstOrDefault(m => m.Id == typeId);

    /// <summary>
    /// Gets all loaded devices with the specified name.
    /// </summary>
    public IEnumerable<IDevice> GetDevicesByName(string name) =>
        Devices.Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
}
