/*
 * Saves device settings to JSON and applies them back. CaptureFrom writes each public readable
 * property that carries DeviceSettingAttribute into a JsonObject keyed by property name. ApplyTo
 * sets InstanceId and writes matching entries back through reflection. A value that fails to
 * serialize or deserialize is skipped without error.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AuroraPlugin
{
  /// <summary>
  /// Marks a device property as part of the persistent settings contract.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class DeviceSettingAttribute : Attribute
  {
    public DeviceSettingAttribute() { }
  }

  public enum ConnectionMode
  {
    COM,
    TCP
  }

  public class DeviceDefinition
  {
    public Guid TypeId { get; set; }
    public Guid InstanceId { get; set; }
    public string Description { get; set; } = null!;
    public string Category { get; set; } = string.Empty;
    public DateTime DateAdded { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Null until CaptureFrom runs or a loaded definition supplies it; ApplyTo then sets only
    /// InstanceId.
    /// </summary>
    public JsonObject Settings { get; set; } = null!;

    public void CaptureFrom(IDevice device)
    {
      JsonObject jsonSettings = [];

      // Reflects over the runtime type, so subclass settings are captured too.
      foreach (PropertyInfo property in device.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
      {
        if (property.GetCustomAttribute<DeviceSettingAttribute>() != null && property.CanRead)
        {
          try
          {
            object? value = property.GetValue(device);

            // A null value is stored as a JSON null, which ApplyTo later skips, so the device
            // keeps its current value.
            jsonSettings[property.Name] = value != null
              ? JsonSerializer.SerializeToNode(value, property.PropertyType)
              : null;
          }
          catch
          {
          }
        }
      }

      Settings = jsonSettings;
    }

    public void ApplyTo(IDevice device)
    {
      device.InstanceId = InstanceId;

      if (Settings == null)
      {
        return;
      }

      Type type = device.GetType();

      foreach (KeyValuePair<string, JsonNode?> node in Settings)
      {
        string propertyName = node.Key;
        JsonNode? value = node.Value;

        if (value == null)
        {
          continue;
        }

        // A key with no public, writable, attributed property of that name is ignored.
        PropertyInfo? targetProp = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

        if (targetProp is not { CanWrite: true })
        {
          continue;
        }

        if (targetProp.GetCustomAttribute<DeviceSettingAttribute>() == null)
        {
          continue;
        }

        try
        {
          // With default serializer options, enums such as ConnectionMode are written and read as
          // numbers: TCP is 1.
          object? valueObj = JsonSerializer.Deserialize(value, targetProp.PropertyType);

          targetProp.SetValue(device, valueObj);
        }
        catch
        {
        }
      }
    }
  }
}
