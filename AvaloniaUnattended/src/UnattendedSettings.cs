/*
 * The Unattended controller's local settings: the kiosk server to connect to, the station name it
 * logs in as, the gallery threshold and the message shown between prompts.
 */
namespace AuroraUnattended;

public class UnattendedSettings
{
    public string Host { get; set; } = "localhost";
    public int Port { get; set; } = 8185;
    public string StationName { get; set; } = "Default";
    public int DynamicThreshold { get; set; }
    public string BlockingMessage { get; set; } = string.Empty;
}
