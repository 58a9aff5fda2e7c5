/*
 * What the Unattended admin items need of the selected controller: its local settings.
 */
namespace AuroraUnattended;

public interface IUnattendedController
{
    UnattendedSettings LocalSettings { get; set; }
}
