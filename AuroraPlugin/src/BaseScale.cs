using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Aurora;

namespace AuroraPlugin
{
  /// <summary>
  /// Abstract base class for weighing scale plugins.
  /// Implements IScaleDevice and handles terminator-based frame accumulation.
  /// </summary>
  public abstract class BaseScale : BaseDevice, IScaleDevice
  {
    private string _frame = string.Empty;
    private readonly object _frameLock = new();

    protected BaseScale(IHostInterface host) : base(host)
    {
      Category = "Scale";
    }

    #region IScaleDevice Properties

    public decimal Gross { get; protected set; }
    public decimal Tare { get; protected set; }
    public bool IsStable { get; protected set; }
    public ScaleState Status { get; protected set; }
    public string Units { get; protected set; } = "lb";
    public bool Motion { get; protected set; }

    #endregion

    public virtual Task ZeroScaleAsync()
    {
      return Task.CompletedTask;
    }

    public override async Task StartAsync(CancellationToken cancellationToken = default)
    {
      await base.StartAsync(cancellationToken);
      await ConnectAsync(cancellationToken);
    }

    public override async Task StopAsync(CancellationToken cancellationToken = default)
    {
      lock (_frameLock)
      {
        _frame = string.Empty;
      }

      await base.StopAsync(cancellationToken);
    }

    /// <summary>
    /// Sealed because BaseScale owns frame accumulation. All incoming data is
    /// appended to the local buffer, and complete frames (ending in \r) are
    /// dispatched to the ProcessFrame method.
    /// Override ProcessFrame instead.
    /// </summary>
    protected sealed override void ProcessData(string data)
    {
      lock (_frameLock)
      {
        // An LF that follows a CR may arrive as the start of the next chunk.
        _frame = (_frame + data).TrimStart('\n');
        ExtractFrames();
      }
    }

    private void ExtractFrames()
    {
      while (_frame.Length > 0)
      {
        int crIndex = _frame.IndexOf('\r');

        if (crIndex < 0)
        {
          break;
        }

        string frame = _frame[..crIndex];
        _frame = _frame[(crIndex + 1)..].TrimStart('\n');

        if (frame.Length > 0)
        {
          ProcessFrame(frame);
        }
      }

      // Prevent runaway buffer growth from a malformed stream. 256 is a conservative upper bound.
      if (_frame.Length > 256)
      {
        _frame = string.Empty;
      }
    }

    /// <summary>
    /// Called once per complete frame (one terminator-separated line) received
    /// from the scale. Parse the frame format and update Gross, Tare, Status,
    /// IsStable, and Motion accordingly.
    /// </summary>
    protected virtual void ProcessFrame(string data)
    {
    }
  }
}
