/*
 * Holds a required device plus model and description text, all set only at initialization.
 */
using AuroraPlugin;

namespace Aurora;

public class ScaleListItem
{
    public string UserDescription { get; init; } = string.Empty;

    public required IDevice Device { get; init; }

    public string ModelName { get; init; } = string.Empty;

	public string ModelDescription { get; init; } = string.Empty;
}
