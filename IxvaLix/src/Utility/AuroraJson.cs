/*
 * Turns bare file names into paths inside an "Aurora Desktop" folder under the user's Documents
 * directory, and reads or writes JSON there with one shared indented option set. The string
 * overloads of Load and Save resolve the path first and then hand off to the stream overloads.
 */
using System;
using System.IO;
using System.Text.Json;

namespace IxvaLix.Utility;


public static class AuroraJson
{
    public static string RootFolder
    {
        get
        {
            var targetFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Aurora Desktop");
            // Every read of this property touches the file system and creates the folder if it is
            // absent.
            if (!Directory.Exists(targetFolder)) Directory.CreateDirectory(targetFolder);
            return targetFolder;
        }
    }

    public static string ResolvePath(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException("Filename must be provided.", nameof(fileName));

        // Preserve explicit paths untouched.
        if (Path.IsPathRooted(fileName) || fileName.Contains(Path.DirectorySeparatorChar) ||
            fileName.Contains(Path.AltDirectorySeparatorChar))
            return fileName;

        // Only a bare name such as "app.json" reaches here, and it becomes Documents/Aurora
        // Desktop/app.json.
        return Path.Combine(RootFolder, fileName);
    }
    
    /// <summary>
    /// SettingsStore uses these same options, so changing them also changes its output.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new()
    {
        WriteIndented = true
    };
    
    public static T Load<T>(Stream source) where T : new() {
        if (source == null) throw new ArgumentNullException(nameof(source));
        // A JSON literal null deserializes to null, which is replaced by a fresh instance.
        return JsonSerializer.Deserialize<T>(source, Options) ?? new T();
    }

    public static T Load<T>(string fileName) where T : new() {
        var path = ResolvePath(fileName);
        // A missing file gives a default instance instead of an error.
        if (!File.Exists(path))
            return new T();
        using (var stream = File.OpenRead(path)) { return Load<T>(stream); }
    }

    public static void Save<T>(Stream destination, T value) {
        if (destination == null)
            throw new ArgumentNullException(nameof(destination));
        if (value == null)
            throw new ArgumentNullException(nameof(value));

        JsonSerializer.Serialize(destination, value, Options);
    }

    public static void Save<T>(string fileName, T value) {
        var path = ResolvePath(fileName);
        var folder = Path.GetDirectoryName(path);
        // A relative path with a separator, such as "sub/a.json", is kept as given, so its folder
        // "sub" is created relative to the working directory.
        if (!string.IsNullOrWhiteSpace(folder) && !Directory.Exists(folder))
            Directory.CreateDirectory(folder);
        // File.Create truncates any existing file before writing.
        using (var stream = File.Create(path))
            { Save(stream, value); }
    }
}
