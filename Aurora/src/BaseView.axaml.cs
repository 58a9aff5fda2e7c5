/*
 * Base page control: a derived view reports its outcome by calling OnComplete with a PageResult
 * and optional data, which raises Complete for any subscriber with this view as the sender.
 * OnActivated is an empty hook that derived views can override, and subclasses can also override
 * OnComplete to change how completion is raised.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AuroraPlugin;

namespace Aurora;

/// <summary>
/// Base view for Aurora pages. Provides a simple result model and a helper
/// to report completion to the caller.
/// </summary>
public partial class BaseView : UserControl
{
    /// <summary>
    /// Occurs when the view has completed its work.
    /// </summary>
    public event EventHandler<PageCompletedEventArgs>? Complete;

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseView"/> class.
    /// </summary>
    public BaseView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Raises the <see cref="Complete"/> event.
    /// </summary>
    protected virtual void OnComplete(PageResult pageResult, object? result = null)
        => Complete?.Invoke(this, new PageCompletedEventArgs(pageResult, result));

    public virtual void OnActivated() { }
}
