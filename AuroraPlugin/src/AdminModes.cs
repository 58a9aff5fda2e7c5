/*
 * Modes for admin items; the last four names all equal Both, value 2.
 */
namespace AuroraPlugin
{
  public enum AdminModes
  {
    User = 0,
    Tech = 1,
    Both = 2,
    Standalone = Both,
    Configuration = Both,
    Execute = Both,
    OnScreen = Both
  }
}
