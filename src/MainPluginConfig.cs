/*
 * Loads, holds and saves the plugin's four config sections in one file at Plugin.MainConfigPath:
 * global and editor settings as JSON objects, and each saber's module groups as JSON arrays.
 * Initialize must run before the properties are read. It parses the file and, on any exception,
 * logs the reason and replaces every section with fresh defaults. A file that parses but lacks a
 * section still counts as loaded, and only that section falls back to defaults with an error
 * logged. SaveConfig writes the same four keys that Deserialize reads.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using BelbeVo.Storages;
using UnityEngine;

namespace BelbeVo;

public static class MainPluginConfig
{
    private const string GlobalConfigKey = "Global";
    private const string EditorConfigKey = "Editor";
    private const string LeftSaberKey = "LeftSaber";
    private const string RightSaberKey = "RightSaber";

    public static GlobalConfig Global { get; private set; }
    public static EditorConfig Editor { get; private set; }
    public static HandConfig LeftHandConfig { get; private set; }
    public static HandConfig RightHandConfig { get; private set; }

    public static void Initialize()
    {
        // A failure discards any sections Deserialize had already assigned, so a partial load is
        // never mixed with defaults.
        if (TryLoadConfig(out var failReason)) return;

        Plugin.Error("Main config load failed! Fallback to defaults... (" + failReason + ")");

        Global = new GlobalConfig();
        Editor = new EditorConfig();
        LeftHandConfig = new HandConfig();
        RightHandConfig = new HandConfig();
    }

    /// <summary>
    /// Requires Initialize to have set both hand configs; the storages are refreshed before any
    /// group reloads its preset.
    /// </summary>
    public static void MassReload()
    {
        PresetsStorage.Instance.Refresh();
        CustomTexturesStorage.Instance.Refresh();
        
        LeftHandConfig.PresetGroups.NotifyListHasChanged();
        RightHandConfig.PresetGroups.NotifyListHasChanged();

        foreach (var moduleConfig in LeftHandConfig.PresetGroups.Items)
            moduleConfig.ReloadPreset();
        foreach (var moduleConfig in RightHandConfig.PresetGroups.Items)
            moduleConfig.ReloadPreset();
    }

    /// <summary>
    /// Overwrites the whole file. Errors are logged and swallowed, so a failed save leaves the
    /// in-memory config unchanged.
    /// </summary>
    public static void SaveConfig()
    {
        try
        {
            var json = Serialize();
            File.WriteAllText(Plugin.MainConfigPath, json.ToString());
        }
        catch (Exception e)
        {
            Plugin.Error("Main config save failed! " + e.Message);
        }
    }
    
    private static bool TryLoadConfig(out string failReason)
    {
        try
        {
            var json = File.ReadAllText(Plugin.MainConfigPath);
            Deserialize(JObject.Parse(json));
            failReason = string.Empty;
            return true;
        }
        catch (Exception e)
        {
            failReason = e.Message;
            return false;
        }
    }

    private static JObject Serialize()
    {
        return new JObject
        {
            { GlobalConfigKey, SerializeObject(Global) },
            { EditorConfigKey, SerializeObject(Editor) },
            { LeftSaberKey, LeftHandConfig.Serialize() },
            { RightSaberKey, RightHandConfig.Serialize() }
        };
    }

    private static JObject SerializeObject(object obj)
    {
        return JObject.FromObject(obj, ConfigUtils.DefaultSerializer);
    }

    /// <summary>
    /// An exception while converting any section propagates to TryLoadConfig and fails the whole
    /// load.
    /// </summary>
    private static void Deserialize(JObject source)
    {
        Global = DeserializeGlobalConfigOrEmpty(source, GlobalConfigKey);
        Editor = DeserializeEditorConfigOrEmpty(source, EditorConfigKey);
        LeftHandConfig = DeserializeHandConfigOrEmpty(source, LeftSaberKey);
        RightHandConfig = DeserializeHandConfigOrEmpty(source, RightSaberKey);
    }

    /// <summary>
    /// GetValue yields null for a missing key, and the pattern rejects that just like a non-object;
    /// e.g. "Global": 5 logs an error and returns defaults.
    /// </summary>
    private static GlobalConfig DeserializeGlobalConfigOrEmpty(JObject source, string key)
    {
        if (source.GetValue(key) is JObject json) return json.ToObject<GlobalConfig>(ConfigUtils.DefaultSerializer);

        Plugin.Error("Unable to deserialize global config!");
        return new GlobalConfig();
    }

    private static EditorConfig DeserializeEditorConfigOrEmpty(JObject source, string key)
    {
        if (source.GetValue(key) is JObject json) return json.ToObject<EditorConfig>(ConfigUtils.DefaultSerializer);

        Plugin.Error("Unable to deserialize editor config!");
        return new EditorConfig();
    }

    /// <summary>
    /// Hand sections must be arrays, so an object under LeftSaber is rejected and replaced with an
    /// empty hand.
    /// </summary>
    private static HandConfig DeserializeHandConfigOrEmpty(JObject source, string key)
    {
        if (source.GetValue(key) is JArray json) return HandConfig.Deserialize(json);

        Plugin.Error("Unable to deserialize hand config!");
        return new HandConfig();
    }
}
