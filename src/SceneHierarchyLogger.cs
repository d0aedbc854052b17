/*
 * Dumps the whole scene hierarchy to a text file once, about two seconds after Zenject initializes
 * this class. Initialize sets the due time, and Tick runs DelayedMethod the first time that time
 * has passed. Any exception is logged and the dump is not retried. The dump walks every root
 * transform depth-first and writes one line per object with its active state, layer and component
 * types. Along the way it groups the objects by layer in a dictionary that AppendSummary prints at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using Object = UnityEngine.Object;
using Zenject;

namespace BelbeVo;

[UsedImplicitly]
public class SceneHierarchyLogger : IInitializable, ITickable, IDisposable
{
    private const float DelaySeconds = 2f;

    /// <summary>
    /// Keyed by layer number; AppendLogTree fills it before AppendSummary reads it.
    /// </summary>
    private readonly Dictionary<int, DictionaryEntry> _dictionary = new();

    private float _delayedMethodTime;
    private bool _delayedMethodFired;

    public void Initialize()
    {
        _delayedMethodTime = UnityEngine.Time.time + DelaySeconds;
        Plugin.Log.Info("SceneDebugHelper Initialize()");
    }

    public void Dispose()
    {
        Plugin.Log.Info("SceneDebugHelper Dispose()");
    }

    public void Tick()
    {
        // Uses scaled game time, so a zero time scale delays the dump.
        if (_delayedMethodFired || UnityEngine.Time.time < _delayedMethodTime)
        {
            return;
        }

        try
        {
            DelayedMethod();
        }
        catch(Exception ex)
        {
            Plugin.Log.Info($"SceneDebugHelper exception! : {ex}");
        }

        // Set after the try block, so a dump that throws is also marked as fired.
        _delayedMethodFired = true;
    }

    private void DelayedMethod()
    {
        // ReSharper disable once StringLiteralTypo
        Plugin.Log.Info("SceneDebugHelper DelayedMethod()");

        // FileMode.Create overwrites any earlier file; the using declaration disposes the writer
        // when the method ends, after Write.
        using var outputFile = new StreamWriter(File.Open("D://Games//DebugHelperLog.txt", FileMode.Create));

        var log = new StringBuilder();

        // Passing true includes inactive objects; roots are the transforms with no parent.
        var transforms = Object.FindObjectsOfType<UnityEngine.Transform>(true);
        var rootTransforms = transforms.Where(it => it.parent == null).ToList();

        log.AppendLine($"{transforms.Length} objects in the scene now!");
        log.AppendLine($"{rootTransforms.Count} root objects");

        foreach (var transform in rootTransforms)
        {
            AppendLogTree(log, 0, transform);
        }

        AppendSummary(log);

        outputFile.Write(log.ToString());
    }

    /// <summary>
    /// Recursive depth-first walk in which indent is the depth of the current transform.
    /// </summary>
    private void AppendLogTree(StringBuilder log, int indent, UnityEngine.Transform transform)
    {
        void AppendWithIndent(string value, bool active)
        {
            // The line starts with + when the object is active in the hierarchy and - otherwise,
            // followed by one ".  " per level; an inactive depth-2 object begins "-.  .  name:".
            log.Append(active ? '+' : '-');

            for (int i = 0; i < indent; i++)
            {
                log.Append(".  ");
            }

            log.Append(value);
        }

        var gameObject = transform.gameObject;
        var name = gameObject.name;
        var layer = gameObject.layer;
        var layerName = UnityEngine.LayerMask.LayerToName(layer);

        AppendWithIndent($"name: {name} layer: {layer} layerName: {layerName} components: ", gameObject.activeInHierarchy);

        foreach (var component in gameObject.GetComponents<UnityEngine.Component>())
        {
            log.Append(' ');
            log.Append(component.GetType().FullName);
        }

        log.AppendLine();

        // Every visited object is grouped by layer, inactive ones included.
        GetEntry(layer, layerName).GameObjects.Add(gameObject);

        for (int childIndex = 0; childIndex < transform.childCount; childIndex++)
        {
            var child = transform.GetChild(childIndex);
            AppendLogTree(log, indent + 1, child);
        }
    }

    private void AppendSummary(StringBuilder log)
    {
        // Sorted by layer number, so both sections list the layers in the same order.
        var list = _dictionary.Values.OrderBy(it => it.Layer).ToList();

        log.AppendLine("<========= DictionarySummary =======================================================================");

        foreach (var entry in list)
        {
            log.AppendLine($"layer: {entry.Layer} name: {entry.LayerName} objects: {entry.GameObjects.Count}");
        }

        log.AppendLine("<========= DictionaryContents =======================================================================");

        foreach (var entry in list)
        {
            log.AppendLine($"layer: {entry.Layer} name: {entry.LayerName} objects: {entry.GameObjects.Count} ====================");

            foreach (var gameObject in entry.GameObjects)
            {
                log.AppendLine("   name: " + gameObject.name);
            }
        }
    }

    /// <summary>
    /// Creates the entry the first time a layer is seen; the stored name comes from that first
    /// object.
    /// </summary>
    private DictionaryEntry GetEntry(int layer, string layerName)
    {
        if (_dictionary.ContainsKey(layer))
        {
            return _dictionary[layer];
        }

        var entry = new DictionaryEntry(layer, layerName);
        _dictionary[layer] = entry;

        return entry;
    }

    private class DictionaryEntry
    {
        public readonly int Layer;
        public readonly string LayerName;
        public readonly List<UnityEngine.GameObject> GameObjects = new();

        public DictionaryEntry(int layer, string layerName)
        {
            Layer = layer;
            LayerName = layerName;
        }
    }
}
