/*
 * Backs a scale configuration screen. It keeps editable copies of a device's connection settings
 * and raises change notifications for binding. The constructor collects the scale drivers, selects
 * the one whose Id matches the definition's TypeId, and pulls the device's current values into its
 * fields. Choosing another model loads a new device for the same definition and carries the common
 * settings over to it. The device and definition are not changed by editing. ApplyChanges writes
 * the fields back and lets the definition capture the device, and RefreshFromDevice reads them
 * again.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using AuroraPlugin;

namespace ScalesModule;

public sealed class ScaleConfigSettingsViewModel : INotifyPropertyChanged
{
    private readonly IHostInterface _host;
    private IDevice _device;
    private readonly DeviceDefinition _definition;
    private readonly List<IDevice> _scaleModels;
    private IDevice _selectedScaleModel;
    private bool _modelChanged;

    public ScaleConfigSettingsViewModel(IHostInterface host, IDevice device, DeviceDefinition definition)
    {
        _host = host;
        _device = device;
        _definition = definition;
        _scaleModels = host.PluginManager.AvailableDevices
            .Where(d => string.Equals(d.Category, "Scale", StringComparison.OrdinalIgnoreCase))
            .ToList();
        // This stays null if no driver matches the TypeId. It is set through the field, not the
        // property, so construction does not trigger ChangeModel.
        _selectedScaleModel = _scaleModels.FirstOrDefault(d => d.Id == definition.TypeId);
        _deviceName = device.Name;
        _definitionDescription = definition.Description;
        ConnectionModes = Enum.GetValues<ConnectionMode>();
        // These are only the choices offered for selection. A device value outside them is still
        // held in the field unchanged.
        BaudRates = [1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200];
        DataBitsOptions = [7, 8];
        ParityOptions = Enum.GetValues<Parity>();
        PullFromDevice();
    }
    
    public IDevice Device => _device;
    public bool HasAdvancedConfiguration => _device.HasAdvancedConfiguration;
    public IReadOnlyList<IDevice> ScaleModels => _scaleModels;

    public IDevice SelectedScaleModel
    {
        get => _selectedScaleModel;
        set
        {
            // SetField returns false for an equal value, so selecting the current model again does
            // nothing. A null selection is stored, but no device is loaded for it.
            if (!SetField(ref _selectedScaleModel, value)) return;
            if (value != null) ChangeModel(value);
        }
    }

    public bool ModelChanged => _modelChanged;

    private string _deviceName;
    public string DeviceName 
    {
        get => _deviceName;
        private set => SetField(ref _deviceName, value);
    }

    private void ChangeModel(IDevice newModel)
    {
        // If the definition already uses this driver, no device is reloaded.
        if (newModel.Id == _definition.TypeId) return;
        // The settings must be captured before the new device loads. They come from this view
        // model's properties, so unsaved edits survive the switch.
        var old = CaptureCommonSettings();
        // The shared definition is changed in place. Any caller holding it, such as the add-scale
        // flow, sees the new TypeId and Category.
        _definition.TypeId = newModel.Id;
        _definition.Category = newModel.Category;
        var loaded = _host.PluginManager.LoadDevice(_definition, _host);
        // The captured values are pushed onto the new device first, so the PullFromDevice call
        // below reads them back instead of the new device's defaults.
        ApplyCommonSettings(loaded, old);
        _device                                  = loaded;
        // Nothing in this class clears the flag, so once a model switch happens it stays true for
        // the life of the view model.
        _modelChanged                            = true;      
        DeviceName                               = _device.Name;
        PullFromDevice();
        OnPropertyChanged(nameof(Device));
        OnPropertyChanged(nameof(ModelChanged));
        OnPropertyChanged(nameof(HasAdvancedConfiguration));
    }
    
    /// <summary>
    /// The values are read from the properties, which hold the current edits, not from the device.
    /// </summary>
    private CommonSettings CaptureCommonSettings() => new(ConnectionMode, HostNameOrAddress, Port, PortName, EnableServer, ListenPort, BaudRate, DataBits, Parity);

    private static void ApplyCommonSettings(IDevice d, CommonSettings s)
    {
        d.ConnectionMode = s.ConnectionMode;
        d.HostNameOrAddress = s.Host;
        d.Port = s.Port;
        d.PortName = s.PortName;
        d.EnableServer = s.EnableServer;
        d.ListenPort = s.ListenPort;
        d.BaudRate = s.BaudRate;
        d.DataBits = s.DataBits;
        d.Parity = s.Parity;
    }

    /// <summary>
    /// Host carries the value of HostNameOrAddress. The record only groups the nine values for the
    /// copy from one device to the next.
    /// </summary>
    private sealed record CommonSettings(ConnectionMode ConnectionMode, string Host, int Port, string PortName, bool EnableServer, int ListenPort, int BaudRate, int DataBits, Parity Parity);
    
    private string _definitionDescription;
    public string DefinitionDescription
    {
        get => _definitionDescription;
        set => SetField(ref _definitionDescription, value);
    }          
    
    private ConnectionMode _connectionMode;
    public ConnectionMode ConnectionMode
    {
        get => _connectionMode;
        set
        {
            if (!SetField(ref _connectionMode, value)) return;
            // IsTcpClient, IsCom and UpstreamHint are computed from ConnectionMode and have no
            // setters. They must be notified here, or bound controls would keep stale visibility
            // and text.
            OnPropertyChanged(nameof(IsTcpClient));
            OnPropertyChanged(nameof(IsCom));
            OnPropertyChanged(nameof(UpstreamHint));
        }
    }
    public IReadOnlyList<ConnectionMode> ConnectionModes { get; }
    public bool IsTcpClient => ConnectionMode == ConnectionMode.TCP;
    public bool IsCom => ConnectionMode == ConnectionMode.COM;

    private string _hostNameOrAddress;
    public string HostNameOrAddress
    {
        get => _hostNameOrAddress;
        set => SetField(ref _hostNameOrAddress, value);
    }

    private int _port;
    public int Port
    {
        get => _port;
        set => SetField(ref _port, value);
    }

    private string _portName;
    public string PortName
    {
        get => _portName;
        set => SetField(ref _portName, value);
    }

    private int _baudRate;
    public int BaudRate
    {
        get => _baudRate;
        set => SetField(ref _baudRate, value);
    }

    private int _dataBits;
    public int DataBits
    {
        get => _dataBits;
        set => SetField(ref _dataBits, value);
    }

    private System.IO.Ports.Parity _parity;
    public System.IO.Ports.Parity Parity
    {
        get => _parity;
        set => SetField(ref _parity, value);
    }

    public IReadOnlyList<int> BaudRates { get; }
    public IReadOnlyList<int> DataBitsOptions { get; }
    public IReadOnlyList<System.IO.Ports.Parity> ParityOptions { get; }

    private bool _enableServer;
    public bool EnableServer
    {
        get => _enableServer;
        set => SetField(ref _enableServer, value);
    }

    private int _listenPort;
    public int ListenPort
    {
        get => _listenPort;
        set => SetField(ref _listenPort, value);
    }

    /// <summary>
    /// Any mode other than TCP gets the COM hint.
    /// </summary>
    public string UpstreamHint => ConnectionMode switch
    {
        ConnectionMode.TCP => "TCP Client: Host/IP + Port are used.",
        _ => "COM: Port Name + serial settings are used."
    };

    /// <summary>
    /// It assigns the backing fields directly and then notifies every property once. This skips
    /// SetField's equality check, so bindings refresh even for values that did not change. It also
    /// avoids the extra notifications the ConnectionMode setter would send.
    /// </summary>
    private void PullFromDevice()
    {
        _connectionMode  = _device.ConnectionMode;
        _hostNameOrAddress = _device.HostNameOrAddress;
        _port            = _device.Port;
        _portName        = _device.PortName;
        _enableServer    = _device.EnableServer;
        _listenPort      = _device.ListenPort;
        _baudRate        = _device.BaudRate;
        _dataBits        = _device.DataBits;
        _parity          = _device.Parity;

        OnPropertyChanged(nameof(ConnectionMode));
        OnPropertyChanged(nameof(HostNameOrAddress));
        OnPropertyChanged(nameof(Port));
        OnPropertyChanged(nameof(PortName));
        OnPropertyChanged(nameof(EnableServer));
        OnPropertyChanged(nameof(ListenPort));
        OnPropertyChanged(nameof(BaudRate));
        OnPropertyChanged(nameof(DataBits));
        OnPropertyChanged(nameof(Parity));
        OnPropertyChanged(nameof(IsTcpClient));
        OnPropertyChanged(nameof(IsCom));
        OnPropertyChanged(nameof(UpstreamHint));
    }
    
    /// <summary>
    /// Unlike PullFromDevice, this also notifies HasAdvancedConfiguration, for use when the
    /// device's values were changed outside this view model.
    /// </summary>
    public void RefreshFromDevice()
    {
        PullFromDevice();
        OnPropertyChanged(nameof(HasAdvancedConfiguration));
    }
    
    /// <summary>
    /// The device is written first, because CaptureFrom then records the device's now updated
    /// values into the definition.
    /// </summary>
    public void ApplyChanges()
    {
        _device.HostNameOrAddress = HostNameOrAddress;
        _device.Port = Port;
        _device.PortName = PortName;
        _device.EnableServer = EnableServer;
        _device.ListenPort = ListenPort;
        _device.ConnectionMode = ConnectionMode;
        _device.BaudRate = BaudRate;
        _device.DataBits = DataBits;
        _device.Parity = Parity;
        // The description goes only to the definition. The device has no matching property set
        // here.
        _definition.Description = DefinitionDescription;
        _definition.CaptureFrom(_device);
    }

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// With no argument, CallerMemberName fills in the calling property's name.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// It returns whether the value changed. Setters use this to send dependent notifications or
    /// run ChangeModel only on a real change. It uses default equality, so strings and enums
    /// compare by value.
    /// </summary>
    private bool SetField<T>(ref T field, T value, [CallerMemberName] string name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }
    #endregion
}
