/*
 * Plain settings holder with the chosen controller and scale ids, and display flags where the
 * weight viewer defaults to shown.
 */
using System;

namespace Aurora;

public class AuroraSettings
{
    public Guid SelectedController { get; set; }
    public Guid SelectedScale { get; set; }
    public bool ShowWeightViewer { get; set; } = true;
    public bool StartMaximized { get; set; }
}
