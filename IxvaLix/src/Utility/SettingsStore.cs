/*
 * Holds settings as a mutable JSON tree of named sections, each a JSON object of key/value items.
 * Section creates and attaches missing sections, so even reads through ContainsItem, RemoveItem
 * and GetItem add an empty section as a side effect. Values are converted with AuroraJson's shared
 * options, and file names resolve through AuroraJson, so bare names land in its Documents folder.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace IxvaLix.Utility;

public sealed class SettingsStore
{
    private JsonObject _root;

    public SettingsStore() {
        _root = new JsonObject();
    }

    public SettingsStore(JsonObject? root) {
        _root = root ?? new JsonObject();
    }

    /// <summary>
    /// Gets a section object, creating it when it does not already exist.
    /// </summary>
    public JsonObject Section(string name) {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Section name cannot be null/empty.", nameof(name));

        // A missing name or a non-object value (such as a number stored under the name) is
        // replaced by a new empty object, discarding the old value.
        if (_root[name] is not JsonObject section) {
            section = new JsonObject();
            _root[name] = section;
        }

        return section;
    }

    public bool ContainsItem(string section, string key) {
        return Section(section).ContainsKey(key);
    }

    public bool RemoveItem(string section, string key) {
        return Section(section).Remove(key);
    }

    public T? GetItem<T>(string section, string key, T? defaultValue = default) {
        if (string.IsNullOrWhiteSpace(key))
            throw new ArgumentException("Key cannot be null/empty.", nameof(key));

        // An explicit JSON null is treated the same as a missing key.
        if (!Section(section).TryGetPropertyValue(key, out var node) || node == null)
            return defaultValue;

        try {
            return node.Deserialize<T>(AuroraJson.Options);
        }
        catch {
            // Any conversion failure, such as asking for int when the node holds a string, returns
            // defaultValue instead of throwing.
            return defaultValue;
        }
    }

    public void SetItem<T>(string section, string key, T? value) {
        if (string.IsNullOrWhiteSpace(key))
            throw new ArgumentException("Key cannot be null/empty.", nameof(key));

        // Overwrites any existing item; a null value is stored as a JSON null node.
        Section(section)[key] = JsonSerializer.SerializeToNode(value, AuroraJson.Options);
    }

    public void Save(Stream stream) {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));

        // Indentation follows the shared options' WriteIndented setting.
        using var writer =
            new Utf8JsonWriter(stream,
                new JsonWriterOptions { Indented = AuroraJson.Options.WriteIndented });
        _root.WriteTo(writer, AuroraJson.Options);
        writer.Flush();
    }

    public void Load(Stream stream) {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));

        using var document = JsonDocument.Parse(stream);
        // The raw text is reparsed into a mutable node; a root that is not an object, such as an
        // array, leaves an empty store, while invalid JSON throws from Parse.
        _root = JsonNode.Parse(document.RootElement.GetRawText()) as JsonObject ?? new JsonObject();
    }

    public void LoadFromFile(string fileName) {
        var path = AuroraJson.ResolvePath(fileName);
        if (!File.Exists(path)) {
            // A missing file clears the current state instead of keeping it.
            _root = new JsonObject();
            return;
        }

        using var stream = File.OpenRead(path);
        Load(stream);
    }

    public void SaveToFile(string fileName) {
        var path = AuroraJson.ResolvePath(fileName);
        // The folder is created here without checking first; for a bare file name it is the
        // Documents folder.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var stream = File.Create(path);
        Save(stream);
    }
}
