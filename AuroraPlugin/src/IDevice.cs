using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Aurora;
using IxvaLix.Communications;

namespace AuroraPlugin
{
  /// <summary>
  /// Core interface for host-driven hardware plugins.
  /// </summary>
  public interface IDevice
  {
    #region Settings

    int BaudRate { get; set; }
    int DataBits { get; set; }
    Parity Parity { get; set; }

    #endregion

    /// <summary>
    /// The unique static ID defined by the plugin DLL.
    /// Used by the host to match this class to its stored TypeId.
    /// </summary>
    Guid Id { get; }

    /// <summary>
    /// The unique ID of this running instance.
    /// </summary>
    Guid InstanceId { get; set; }

    string Category { get; }
    ConnectionMode ConnectionMode { get; set; }

    string Description { get; }

    bool EnableServer { get; set; }
    bool HasAdvancedConfiguration { get; }
    bool IsConnected { get; }
    bool IsStarted { get; }

    IHostInterface Host { get; set; }

    string HostNameOrAddress { get; set; }

    int ListenPort { get; set; } // Local server LISTEN Port

    /// <summary>
    /// Gets the UI name of the plugin.
    /// </summary>
    string Name { get; }

    int Port { get; set; } // Remote device CONNECT Port

    /// <summary>
    /// Serial port to use when ConnectionMode is COM (e.g. "COM3", "/dev/ttyUSB0").
    /// Only used by COM-mode devices; TCP-mode devices ignore this.
    /// </summary>
    string PortName { get; set; }

    /// <summary>
    /// Raised when data is received from an upstream connected client (if server is running).
    /// </summary>
    event EventHandler<DataReceivedEventArgs> ClientDataReceived;

    /// <summary>
    /// Raised when raw data is received from the primary downstream connection.
    /// </summary>
    event EventHandler<DataReceivedEventArgs> DataReceived;

    // --- Server Extensions (Listen) ---
    /// <summary>
    /// Sends raw binary data to ALL upstream clients connected to the middleman's server.
    /// </summary>
    Task BroadcastAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a text message to ALL upstream clients connected to the middleman's server.
    /// </summary>
    Task BroadcastAsync(string text, CancellationToken cancellationToken = default);

    Task<bool> ConnectAsync(CancellationToken ct = default);

    Task DisconnectAsync(CancellationToken ct = default);

    /// <summary>
    /// Initialization hook for the device instance.
    /// </summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);

    // --- Device Extensions (Talk Down) ---
    /// <summary>
    /// Sends raw binary data to the remote device.
    /// </summary>
    Task SendAsync(byte[] data, CancellationToken ct = default);

    Task SendAsync(string data);

    /// <summary>
    /// Sends data to a specific upstream client connected to the middleman's server.
    /// </summary>
    Task<bool> SendToClientAsync(Guid clientId, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
    Task<bool> SendToClientAsync(Guid clientId, string text, CancellationToken cancellationToken = default);

    Task<bool> SendToClientAsync(ITcpServerClient client, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
    Task<bool> SendToClientAsync(ITcpServerClient client, string text, CancellationToken cancellationToken = default);

    Task<PageCompletedEventArgs> ShowAdvancedConfigurationAsync(IHostInterface host, CancellationToken cancellationToken = default);

    Task StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync(CancellationToken cancellationToken = default);
  }
}
