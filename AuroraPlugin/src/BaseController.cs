using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using Aurora;
using IxvaLix.Controls;

namespace AuroraPlugin
{
  /// <summary>
  /// Base implementation for process controllers.
  /// Provides background-thread invocation of RunAsyncCore and default SaveSettings/Reset.
  /// </summary>
  public abstract class BaseController : IProcessController
  {
    public abstract Guid Id { get; }
    public abstract string Name { get; }
    public abstract string Description { get; }
    public abstract string Version { get; }

    public IHostInterface Host { get; set; }

    /// <summary>
    /// Cancellation token supplied to RunAsync, captured for child page operations
    /// (ShowIdle, ShowKeyboard, ShowPickList, ShowGallery, etc.). Methods that take a
    /// token fall back to this one when the caller does not supply a cancelable token;
    /// the others always use it.
    /// </summary>
    protected CancellationToken ControllerCancellationToken { get; private set; } = CancellationToken.None;

    public BaseController(IHostInterface host)
    {
      Host = host ?? throw new ArgumentNullException(nameof(host));
    }

    public virtual Task InitializeAsync(CancellationToken cancellationToken = default)
    {
      return Task.CompletedTask;
    }

    /// <summary>
    /// Invokes the mode-specific workflow on the ThreadPool so the host dispatcher
    /// is free to process page completions and input while the workflow is running.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
      ControllerCancellationToken = cancellationToken;
      await Task.Run(() => RunAsyncCore(), cancellationToken).ConfigureAwait(false);
    }

    protected abstract Task RunAsyncCore();

    public virtual Task CancelAsync(CancellationToken cancellationToken = default)
    {
      return Task.CompletedTask;
    }

    public virtual void StepComplete(PageCompletedEventArgs e)
    {
      // Default: nothing to do.
    }

    public Task ResetAsync()
    {
      Reset();
      return Task.CompletedTask;
    }

    public virtual void Reset()
    {
      // Default: nothing to reset.
    }

    // ---------------------------------------------------------------
    // Page-showing pass-throughs to the host.
    // ---------------------------------------------------------------

    /// <summary>
    /// Caller-supplied tokens are passed through unchanged. Any operation that
    /// has no caller-supplied token (or the default <see cref="CancellationToken.None"/>)
    /// is bounded by the controller's own <see cref="ControllerCancellationToken"/>
    /// — so RunAsync's CT also cancels child page operations.
    /// </summary>
    public Task<PageCompletedEventArgs> ShowIdle(string caption, int timeoutSeconds = 0, CancellationToken ct = default)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      if (!ct.CanBeCanceled && ControllerCancellationToken.CanBeCanceled)
      {
        ct = ControllerCancellationToken;
      }

      return Host.ShowIdleAsync(caption, timeoutSeconds, ct);
    }

    public Task<PageCompletedEventArgs> ShowIdle(string caption, IImage image, int timeoutSeconds = 0, CancellationToken ct = default)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      if (!ct.CanBeCanceled && ControllerCancellationToken.CanBeCanceled)
      {
        ct = ControllerCancellationToken;
      }

      return Host.ShowIdleAsync(caption, image, timeoutSeconds, ct);
    }

    public Task<PageCompletedEventArgs> ShowPickList(string caption, string displayMember, DataTable table, CancellationToken ct = default)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      if (!ct.CanBeCanceled && ControllerCancellationToken.CanBeCanceled)
      {
        ct = ControllerCancellationToken;
      }

      return Host.ShowPickListAsync(caption, displayMember, table, ct);
    }

    public Task<PageCompletedEventArgs> ShowPickList<T>(string caption, string displayMember, IEnumerable<T> items, CancellationToken ct = default)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      if (!ct.CanBeCanceled && ControllerCancellationToken.CanBeCanceled)
      {
        ct = ControllerCancellationToken;
      }

      return Host.ShowPickListAsync<T>(caption, displayMember, items, ct);
    }

    /// <summary>
    /// Convenience overload accepting a <see cref="List{T}"/> of objects. Equivalent to the generic
    /// version with the item type set to <see cref="object"/>.
    /// </summary>
    public Task<PageCompletedEventArgs> ShowPickList(string caption, string displayMember, List<object> items, CancellationToken ct = default)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      if (!ct.CanBeCanceled && ControllerCancellationToken.CanBeCanceled)
      {
        ct = ControllerCancellationToken;
      }

      return Host.ShowPickListAsync<object>(caption, displayMember, items, ct);
    }

    public Task<PageCompletedEventArgs> ShowKeyboard(string caption, string value, KeyboardType mode, CancellationToken ct = default)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      if (!ct.CanBeCanceled && ControllerCancellationToken.CanBeCanceled)
      {
        ct = ControllerCancellationToken;
      }

      return Host.ShowKeyboardAsync(caption, value, mode, ct);
    }

    /// <summary>
    /// Shows the main-menu page with the supplied menu items, bounded by
    /// <see cref="ControllerCancellationToken"/>.
    /// </summary>
    public Task<PageCompletedEventArgs> ShowMainMenu(IList<GalleryItem> items)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      return Host.ShowMainMenuAsync(items, ControllerCancellationToken);
    }

    public Task<PageCompletedEventArgs> ShowGallery(string caption, string displayMember, DataTable table)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      return Host.ShowGalleryAsync(caption, displayMember, table, ControllerCancellationToken);
    }

    public Task<PageCompletedEventArgs> ShowGallery<T>(string caption, string displayMember, IEnumerable<T> items)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      return Host.ShowGalleryAsync<T>(caption, displayMember, items, ControllerCancellationToken);
    }

    /// <summary>
    /// DataTable form — dynamic gallery against a table, shown in
    /// <see cref="DynamicGalleryMode.PickList"/> mode and bounded by <see cref="ControllerCancellationToken"/>.
    /// </summary>
    public Task<PageCompletedEventArgs> ShowDynamicGallery(string caption, string displayMember, DataTable table, int threshold)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      return Host.ShowDynamicGalleryAsync(caption, displayMember, table, DynamicGalleryMode.PickList, threshold, ControllerCancellationToken);
    }

    /// <summary>
    /// Static-list form — dynamic gallery against an in-memory enumerable, shown in the given
    /// <paramref name="mode"/>.
    /// </summary>
    public Task<PageCompletedEventArgs> ShowDynamicGallery<T>(string caption, string displayMember, IEnumerable<T> items, DynamicGalleryMode mode, int threshold)
    {
      if (Host == null)
      {
        throw new InvalidOperationException("Host is not set on the controller.");
      }

      return Host.ShowDynamicGalleryAsync<T>(caption, displayMember, items, mode, threshold, ControllerCancellationToken);
    }

    public virtual void SaveSettings()
    {
      // Default: nothing to save globally.
    }
  }
}
