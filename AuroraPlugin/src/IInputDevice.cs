namespace AuroraPlugin
{
    /// <summary>
    /// Represents an input device that reads data from external sources (barcode scanner, 
    /// keyboard wedge, serial port, USB, etc.)
    /// </summary>
    public interface IInputDevice : IDevice
    {
        /// <summary>
        /// Gets whether this device supports continuous reading mode.
        /// </summary>
        bool IsContinuous { get; }
    }
}
