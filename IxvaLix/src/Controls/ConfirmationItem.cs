/*
 * Holds a caption and value pair with an optional async edit callback, raising PropertyChanged
 * whenever one of them is replaced so a bound view can refresh. Setters skip assignment and
 * notification when the new value equals the current one, and constructors write the fields
 * directly, so construction raises no events.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace IxvaLix.Controls;

public class ConfirmationItem : INotifyPropertyChanged
{
    private string _caption = string.Empty;
    private string _value = string.Empty;

    public string Caption
    {
        get => _caption;
        set
        {
            if (_caption != value)
            {
                _caption = value;
                OnPropertyChanged();
            }
        }
    }

    public string Value
    {
        get => _value;
        set
        {
            if (_value != value)
            {
                _value = value;
                OnPropertyChanged();
            }
        }
    }

    private Func<ConfirmationItem, Task>? _editAsync;
    public Func<ConfirmationItem, Task>? EditAsync
    {
        get => _editAsync;
        set
        {
            // Delegates are compared by reference, so a new delegate wrapping the same method
            // still counts as a change.
            if (!ReferenceEquals(_editAsync, value))
            {
                _editAsync = value;
                OnPropertyChanged(nameof(EditAsync));
                // HasEdit is computed from EditAsync, so without this separate notification a
                // binding to HasEdit would keep its old value.
                OnPropertyChanged(nameof(HasEdit));
            }
        }
    }

    public bool HasEdit => EditAsync is not null;

    public ConfirmationItem(string caption, string value, Func<ConfirmationItem, Task>? editAsync = null)
        => Initialize(caption, value, editAsync);

    /// <summary>
    /// A null value becomes an empty string, and any other object is shown through its ToString
    /// result.
    /// </summary>
    public ConfirmationItem(string caption, object? value, Func<ConfirmationItem, Task>? editAsync = null)
        => Initialize(caption, value?.ToString() ?? string.Empty, editAsync);

    public ConfirmationItem(string caption, string value) : this(caption, value, null) { }

    public ConfirmationItem(string caption, object? value) : this(caption, value, null) { }

    private void Initialize(string caption, string value, Func<ConfirmationItem, Task>? editAsync)
    {
        _caption = caption;
        _value = value;
        _editAsync = editAsync;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// When a setter calls this with no argument, the compiler supplies the caller's name, such as
    /// "Caption", as propertyName.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
