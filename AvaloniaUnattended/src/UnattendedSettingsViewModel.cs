/*
 * Bindable state for the settings popup. The field values are defaults that stay in place until
 * LoadSettings sets every property from stored settings. Each setter stores through SetField,
 * which notifies under the member's name and returns true only when the value actually changes.
 * PortDisplay is a text view of Port for the UI, so it is notified on every Port assignment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AvaloniaUnattended;

public sealed class UnattendedSettingsViewModel : INotifyPropertyChanged
{
    private string _host = "localhost";
    private int _port = 8185;
    private string _stationName = "Default";
    private int _dynamicThreshold;

    public string Host
    {
        get => _host;
        set { if (SetField(ref _host, value)) OnPropertyChanged(); }
    }

    public int Port
    {
        get => _port;
        set
        {
            if (SetField(ref _port, value)) OnPropertyChanged();
            // Raised on every assignment, even an unchanged one, so the displayed port text always
            // refreshes.
            OnPropertyChanged(nameof(PortDisplay));
        }
    }

    public string PortDisplay => Port.ToString();

    public string StationName
    {
        get => _stationName;
        set { if (SetField(ref _stationName, value)) OnPropertyChanged(); }
    }

    public int DynamicThreshold
    {
        get => _dynamicThreshold;
        // The popup has no editor for this value; it only carries it from load through to save.
        set => SetField(ref _dynamicThreshold, value);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equals compares boxed values and handles null. For example, assigning Port 8185 while it
        // already holds 8185 returns false and raises nothing.
        if (Equals(field, value)) return false;
        field = value;
        if (propertyName != null)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }
}
