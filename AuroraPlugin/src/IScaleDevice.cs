/*
 * Contract for a scale device that exposes decimal gross and tare readings, units, stability, a
 * status and an asynchronous zero command.
 */
using System.Threading.Tasks;

namespace AuroraPlugin
{
    public enum ScaleState
    {
        Valid,
        Over,
        Under,
        OutOfRange,
        Invalid,
        /// <summary>
        /// Aliases share underlying values, so OK equals Valid.
        /// </summary>
        OK = Valid,
        Overload = Over,
        Underload = Under,
        Error = Invalid
    }
    public interface IScaleDevice : IDevice
    {
        decimal Gross { get; }
        ScaleState Status { get; }
        decimal Tare { get; }
        string Units { get; }
        bool IsStable { get; }

        Task ZeroScaleAsync();
    }
}
