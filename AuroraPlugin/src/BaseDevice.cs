/*
 * Base for hardware devices that talk to one remote device either through a serial port (COM mode)
 * or a TCP client, and can also run a TCP server for upstream clients. Bytes read from the device,
 * by the serial receive loop or the TCP client's event, all go through HandleUpstreamData: the
 * DataReceived event first, then ProcessData with the decoded text, then a broadcast of the raw
 * bytes to server clients. Data from server clients goes to ClientDataReceived and
 * ProcessClientData. StartAsync starts only the server, ConnectAsync opens the device link, and
 * StopAsync undoes both. Properties marked DeviceSetting are what DeviceDefinition saves and
 * restores.
 */
using System;
using System.Data;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Aurora;
using IxvaLix.Communications;

namespace AuroraPlugin
{
  /// <summary>
  /// Abstract base class for host-driven hardware plugins.
  /// Serial, TCP Client and Server functionality is built-in and event-driven.
  /// </summary>
  public abstract class BaseDevice : IDevice
  {
    /// <summary>
    /// Encodes strings written to the serial port and decodes bytes read from it; the TCP paths
    /// hand text to the client or server directly.
    /// </summary>
    private readonly Encoding _encoding = Encoding.UTF8;
    /// <summary>
    /// Both are created once in the constructor and reused across every connect, disconnect and
    /// restart, so their event handlers are attached only once.
    /// </summary>
    protected TcpClient _client;
    protected TcpServer _server;
    /// <summary>
    /// These three exist only between a COM-mode ConnectAsync and the next DisconnectAsync, which
    /// disposes them and sets them back to null.
    /// </summary>
    private SerialPort? _serialPort;
    private CancellationTokenSource? _serialCts;
    private Task? _serialReceiveTask;

    #region Properties

    [DeviceSetting] public int BaudRate { get; set; } = 9600;
    [DeviceSetting] public int DataBits { get; set; } = 8;
    public virtual string Name { get; protected set; } = string.Empty;
    public string Category { get; protected set; } = string.Empty;
    [DeviceSetting] public string HostNameOrAddress { get; set; } = string.Empty; // Remote device IP
    /// <summary>
    /// When empty, ConnectAsync builds the name from Port, so Port 3 gives "COM3".
    /// </summary>
    [DeviceSetting] public string PortName { get; set; } = string.Empty; // Used when ConnectionMode is COM (e.g. "COM3" or "/dev/ttyUSB0")

    protected BaseDevice(IHostInterface host)
    {
      // A null host throws here, so Host starts out non-null.
      Host = host ?? throw new ArgumentNullException(nameof(host));
      HasAdvancedConfiguration = false;

      _client = new TcpClient();
      _server = new TcpServer();

      _client.DataReceived += OnTcpDataReceived;
      // Only clears the flag; nothing here reconnects or changes IsStarted.
      _client.Disconnected += (_, _) => IsConnected = false;
      _server.ClientDataReceived += OnServerClientDataReceived;
    }

    [DeviceSetting] public Parity Parity { get; set; } = Parity.None;

    #endregion

    #region Data Events

    /// <summary>
    /// Raised for data from the remote device, whether it came over serial or over the TCP client.
    /// </summary>
    public event EventHandler<DataReceivedEventArgs>? DataReceived;
    /// <summary>
    /// Raised for data sent by clients of the built-in server.
    /// </summary>
    public event EventHandler<DataReceivedEventArgs>? ClientDataReceived;

    #endregion

    #region IDevice Members

    public IHostInterface Host { get; set; }
    public virtual string Description { get; protected set; } = null!;
    /// <summary>
    /// Set by DeviceDefinition.ApplyTo from the saved definition.
    /// </summary>
    public Guid InstanceId { get; set; }
    public abstract Guid Id { get; }

    /// <summary>
    /// Set true by ConnectAsync; cleared by DisconnectAsync, a failed connect, the TCP client's
    /// Disconnected event and a serial read error.
    /// </summary>
    public bool IsConnected { get; protected set; }
    public bool IsStarted { get; protected set; }

    /// <summary>
    /// Remote TCP port, and also the fallback number for the serial port name.
    /// </summary>
    [DeviceSetting] public int Port { get; set; }
    /// <summary>
    /// EnableServer and ListenPort are read only inside StartAsync, so changes take effect at the
    /// next start.
    /// </summary>
    [DeviceSetting] public bool EnableServer { get; set; } = false;
    [DeviceSetting] public int ListenPort { get; set; } = 0;
    /// <summary>
    /// Any value other than COM uses the TCP client in ConnectAsync and SendAsync.
    /// </summary>
    [DeviceSetting] public ConnectionMode ConnectionMode { get; set; } = ConnectionMode.COM;

    public virtual bool HasAdvancedConfiguration { get; protected set; }

    /// <summary>
    /// Calling again while connected returns true at once. No exception escapes: any failure is
    /// traced and reported as false.
    /// </summary>
    public virtual async Task<bool> ConnectAsync(CancellationToken ct = default)
    {
      if (IsConnected)
      {
        return true;
      }

      try
      {
        if (ConnectionMode == ConnectionMode.COM)
        {
          // Default to numeric port if name not supplied
          string portName = !string.IsNullOrEmpty(PortName) ? PortName : $"COM{Port}";

          // Stop bits and handshake are left at the SerialPort defaults; only these four settings
          // are applied.
          _serialPort = new SerialPort(portName, BaudRate, Parity, DataBits);
          // Throws if the port is missing or already in use, which lands in the catch below.
          _serialPort.Open();

          IsConnected = true;

          // The receive loop is started but not awaited; it runs until the token is cancelled, the
          // port closes or a read fails. The task is kept so DisconnectAsync can wait for it.
          _serialCts = new CancellationTokenSource();
          _serialReceiveTask = SerialReceiveLoopAsync(_serialCts.Token);
        }
        else
        {
          // The token bounds only the TCP connect; opening a serial port does not use it.
          await _client.ConnectAsync(HostNameOrAddress, Port, ct);
          // The result comes from the client itself rather than from the await completing.
          IsConnected = _client.IsConnected;
        }

        return IsConnected;
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"ConnectAsync failed for {Name} ({InstanceId}): {ex.Message}");
        IsConnected = false;
        return false;
      }
    }

    /// <summary>
    /// Takes the serial branch when a port object exists and then returns, so the TCP client is
    /// only disconnected when no serial port is held. Errors are traced, not thrown, and
    /// IsConnected is false afterwards in every case.
    /// </summary>
    public virtual async Task DisconnectAsync(CancellationToken ct = default)
    {
      try
      {
        if (_serialPort != null)
        {
          // Cancelling first makes the loop's condition and its pending read observe the stop.
          _serialCts?.Cancel();

          // Closed before the receive loop is awaited: where the pending read ignores the
          // cancellation, closing the port is what ends it.
          if (_serialPort.IsOpen)
          {
            _serialPort.Close();
          }

          if (_serialReceiveTask != null)
          {
            try
            {
              // The loop's own failures are swallowed here so teardown always reaches Dispose.
              await _serialReceiveTask.ConfigureAwait(false);
            }
            catch
            { }
          }

          _serialPort.Dispose();
          // Clearing these lets the next ConnectAsync build a fresh port, token source and loop.
          _serialPort = null;

          _serialCts?.Dispose();
          _serialCts = null;
          _serialReceiveTask = null;

          return;
        }

        // A TCP client that is not connected is left alone.
        if (_client.IsConnected)
        {
          await _client.DisconnectAsync(ct);
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"DisconnectAsync error for {Name} ({InstanceId}): {ex.Message}");
      }
      finally
      {
        IsConnected = false;
      }
    }

    // Send to the Remote Device (Downstream)
    // Uses the serial port in COM mode when it is open, otherwise _client.
    public async Task SendAsync(byte[] data, CancellationToken ct = default)
    {
      // In COM mode with no open port, the bytes go to the TCP client instead.
      if (ConnectionMode == ConnectionMode.COM && _serialPort is { IsOpen: true })
      {
        await _serialPort.BaseStream.WriteAsync(data, 0, data.Length, ct);
      }
      else
      {
        await _client.SendAsync(data, ct);
      }
    }

    /// <summary>
    /// Takes no token; serial writes encode the string as UTF-8 first.
    /// </summary>
    public async Task SendAsync(string text)
    {
      if (ConnectionMode == ConnectionMode.COM && _serialPort is { IsOpen: true })
      {
        byte[] data = _encoding.GetBytes(text);

        await _serialPort.BaseStream.WriteAsync(data, 0, data.Length);
      }
      else
      {
        await _client.SendAsync(text);
      }
    }

    // Broadcast to Connected Clients (Upstream)
    // These use _server and silently exit without sending when it is not running.
    public async Task BroadcastAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
    {
      // When the server is not running, the returned task completes without sending anything.
      if (_server is { IsRunning: true })
      {
        await _server.BroadcastAsync(data, cancellationToken);
      }
    }

    public async Task BroadcastAsync(string text, CancellationToken cancellationToken = default)
    {
      if (_server is { IsRunning: true })
      {
        await _server.BroadcastAsync(text, cancellationToken);
      }
    }

    // Send to a Specific Connected Client
    // Also gated by _server.IsRunning.
    public async Task<bool> SendToClientAsync(Guid clientId, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
    {
      // Reports false without sending when the server is not running; otherwise returns the
      // server's own result. The three overloads below follow the same rule.
      if (_server is not { IsRunning: true })
      {
        return false;
      }

      return await _server.SendToClientAsync(clientId, data, cancellationToken);
    }

    public async Task<bool> SendToClientAsync(Guid clientId, string text, CancellationToken cancellationToken = default)
    {
      if (_server is not { IsRunning: true })
      {
        return false;
      }

      return await _server.SendToClientAsync(clientId, text, cancellationToken);
    }

    public async Task<bool> SendToClientAsync(ITcpServerClient client, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
    {
      if (_server is not { IsRunning: true })
      {
        return false;
      }

      return await _server.SendToClientAsync(client, data, cancellationToken);
    }

    public async Task<bool> SendToClientAsync(ITcpServerClient client, string text, CancellationToken cancellationToken = default)
    {
      if (_server is not { IsRunning: true })
      {
        return false;
      }

      return await _server.SendToClientAsync(client, text, cancellationToken);
    }

    /// <summary>
    /// The base result is Canceled with null data, matching HasAdvancedConfiguration being false
    /// from the constructor.
    /// </summary>
    public virtual Task<PageCompletedEventArgs> ShowAdvancedConfigurationAsync(IHostInterface host, CancellationToken cancellationToken = default)
    {
      // Base implementation returns a cancelled result so devices that
      // do not implement advanced configuration simply return immediately.
      return Task.FromResult(new PageCompletedEventArgs(PageResult.Canceled, null));
    }

    #endregion

    #region Logic

    public virtual Task InitializeAsync(CancellationToken cancellationToken = default)
    {
      return Task.CompletedTask;
    }

    /// <summary>
    /// Does not open the device link; only the optional server is started here.
    /// </summary>
    public virtual async Task StartAsync(CancellationToken cancellationToken = default)
    {
      System.Diagnostics.Trace.WriteLine($"Starting {Name} ({Description} / {InstanceId})");

      IsStarted = true;

      if (EnableServer)
      {
        // The server listens on ListenPort only when EnableServer is true.
        await _server.StartAsync(ListenPort, cancellationToken);
      }
    }

    /// <summary>
    /// The disconnect and the server stop each swallow their own errors, so a failure in one still
    /// lets the other run.
    /// </summary>
    public virtual async Task StopAsync(CancellationToken cancellationToken = default)
    {
      System.Diagnostics.Trace.WriteLine($"Stopping {Name} ({Description} / {InstanceId})");
      IsStarted = false;

      if (IsConnected)
      {
        try
        {
          // Called without the caller's token, so the disconnect is not cut short by it.
          await DisconnectAsync().ConfigureAwait(false);
        }
        catch
        { }
      }

      if (_server.IsRunning)
      {
        try
        {
          await _server.StopAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        { }
      }
    }
    #endregion

    #region Event Handlers & Routing

    // ==========================================
    // TCP Client Routing (Device -> Middleman)
    // ==========================================
    private void OnTcpDataReceived(object? sender, DataReceivedEventArgs e)
    {
      // TCP data joins the same route as serial data, so subclasses see one stream whatever the
      // connection mode.
      HandleUpstreamData(e.Data, e.Text);
    }

    /// <summary>
    /// Reads up to 4096 bytes at a time until cancelled, the port closes or a read returns 0 (end
    /// of stream).
    /// </summary>
    private async Task SerialReceiveLoopAsync(CancellationToken cancellationToken)
    {
      byte[] buffer = new byte[4096];
      // One decoder lives for the whole loop so its state carries over between reads.
      var decoder = _encoding.GetDecoder();

      try
      {
        while (!cancellationToken.IsCancellationRequested && _serialPort?.IsOpen == true)
        {
          int bytesRead = await _serialPort.BaseStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);

          if (bytesRead == 0)
          {
            break;
          }

          // A fresh copy is needed because the shared buffer is overwritten by the next read while
          // async handlers may still hold the data.
          var slice = new byte[bytesRead];
          Buffer.BlockCopy(buffer, 0, slice, 0, bytesRead);
          // The decoder holds back an incomplete UTF-8 sequence: for é (0xC3 0xA9) split across
          // reads, the first read counts 0 chars for 0xC3, and the next read yields é.
          var chars = new char[decoder.GetCharCount(slice, 0, bytesRead)];
          decoder.GetChars(slice, 0, bytesRead, chars, 0);
          string text = new string(chars);

          // The text can be empty when a read held only part of a character; ProcessData is then
          // skipped, but the event and the broadcast still get the bytes.
          HandleUpstreamData(slice, text);
        }
      }
      catch (OperationCanceledException)
      {
        // Normal disconnect
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"Serial receive error for {Name} ({InstanceId}): {ex.Message}");

        // The port failed or its device went away: release it, so that ConnectAsync opens it again.
        _serialPort?.Close();
        // After this, the next ConnectAsync call goes through its connect path again.
        IsConnected = false;
      }
    }

    /// <summary>
    /// Declared async void: callers continue without waiting for the broadcast. Each of the three
    /// steps catches its own errors, so a failing handler cannot stop the later steps or end the
    /// receive loop.
    /// </summary>
    private async void HandleUpstreamData(ReadOnlyMemory<byte> data, string text)
    {
      // 1. Notify Host App
      try
      {
        // Subscribers run synchronously here, before ProcessData sees the text.
        DataReceived?.Invoke(this, new DataReceivedEventArgs(data, text));
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine(ex);
      }

      // 2. Local Process
      if (!string.IsNullOrEmpty(text))
      {
        try
        {
          ProcessData(text);
        }
        catch (Exception ex)
        {
          System.Diagnostics.Trace.WriteLine(ex);
        }
      }

      // 3. Broadcast upstream (BroadcastAsync silently exits if the server is not running)
      try
      {
        // The raw bytes are broadcast rather than the text, so binary data reaches server clients
        // unchanged.
        await BroadcastAsync(data);
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine(ex);
      }
    }

    // ==========================================
    // TCP Server Routing (Middleman -> Device)
    // ==========================================
    private void OnServerClientDataReceived(object? sender, ClientDataReceivedEventArgs e)
    {
      // Client data is raised as ClientDataReceived and then handed to ProcessClientData; nothing
      // here forwards it to the remote device or broadcasts it.
      try
      {
        ClientDataReceived?.Invoke(this, new DataReceivedEventArgs(e.Data, e.Text));
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine(ex);
      }

      if (!string.IsNullOrEmpty(e.Text))
      {
        try
        {
          ProcessClientData(e.Text);
        }
        catch (Exception ex)
        {
          System.Diagnostics.Trace.WriteLine(ex);
        }
      }
    }
    #endregion

    #region Abstract Methods & Virtual Hooks
    /// <summary>
    /// Called with each chunk's text as it arrives; a chunk can hold part of a message or several
    /// messages, since nothing here frames the data.
    /// </summary>
    protected abstract void ProcessData(string data);
    /// <summary>
    /// The default ignores client text.
    /// </summary>
    protected virtual void ProcessClientData(string data)
    {
    }
    #endregion
  }
}
