namespace AuroraPlugin
{
  public enum AdminModes
  {
    User = 0,
    Tech = 1,
    Both = 2
  }
}
