/*
 * Contract for an admin item: identifiers, display text, mode, image, and Execute, which receives
 * the host.
 */
using System;
using Avalonia.Media;

namespace AuroraPlugin
{
  public interface IAdminItem
  {
    // Identity
    Guid Controller { get; }
    string Description { get; }
    string Group { get; }
    Guid Id { get; }
    AdminModes Mode { get; }
    string Name { get; }
    IImage Image { get; }

    // Behavior
    void Execute(IHostInterface host);
  }
}
