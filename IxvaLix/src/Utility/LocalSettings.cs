using System;
using System.IO;
using System.Text.Json;

namespace IxvaLix.Utility;

public class LocalSettings
{
    public static string RootFolder
    {
        get
        {
            var targetFolder =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "Aurora Desktop");
            if (!Directory.Exists(targetFolder))
                Directory.CreateDirectory(targetFolder);
            return targetFolder;
        }
    }

    private static string ResolvePath(string fileName) {
        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException("Filename must be provided.", nameof(fileName));

        // If a caller passes an explicit path we leave it untouched.
        if (Path.IsPathRooted(fileName) || fileName.Contains(Path.DirectorySeparatorChar) ||
            fileName.Contains(Path.AltDirectorySeparatorChar))
            return fileName;

        return Path.Combine(RootFolder, fileName);
    }

    private static JsonSerializerOptions GetJsonOptions() {
        return new JsonSerializerOptions { WriteIndented = true };
    }

    /// <summary>
    /// Loads settings from a stream. Returns a new empty instance when the stream holds a null value.
    /// </summary>
    public static LocalSettings Load(Stream source) {
        if (source == null)
            throw new ArgumentNullException(nameof(source));
        return JsonSerializer.Deserialize<LocalSettings>(source, GetJsonOptions()) ?? new LocalSettings();
    }

    /// <summary>
    /// Loads settings from disk using the documents folder, creating an empty instance when the file is missing.
    /// </summary>
    public static LocalSettings Load(string fileName) {
        var path = ResolvePath(fileName);
        if (!File.Exists(path))
            return new LocalSettings();
        using var stream = File.OpenRead(path);
        return Load(stream);
    }

    /// <summary>
    /// Serializes the settings to the provided stream using the default JSON options.
    /// </summary>
    public void Save(Stream destination) {
        if (destination == null)
            throw new ArgumentNullException(nameof(destination));
        JsonSerializer.Serialize(destination, this, GetJsonOptions());
    }

    /// <summary>
    /// Saves the settings to the documents folder, overwriting any existing file content.
    /// </summary>
    public void Save(string fileName) {
        var path = ResolvePath(fileName);
        using var stream = File.Create(path);
        Save(stream);
    }
}
