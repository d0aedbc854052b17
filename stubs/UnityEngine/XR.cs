// Stand-in for UnityEngine.XR's input devices and display: the host's part plugs in controllers with
// named features and sets their values, and makes the headset's display; nothing is read from real
// hardware.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftEye,
        RightEye,
        CenterEye,
        Head,
        LeftHand,
        RightHand
    }

    public struct InputFeatureUsage
    {
        public InputFeatureUsage(string name, Type type)
        {
            this.name = name;
            this.type = type;
        }

        public string name { get; }
        public Type type { get; }

        public InputFeatureUsage<T> As<T>() => new InputFeatureUsage<T>(name);
    }

    public struct InputFeatureUsage<T>
    {
        public InputFeatureUsage(string usageName)
        {
            name = usageName;
        }

        public string name { get; }
    }

    /// <summary>
    /// A handle to a controller plugged in with InputDevices.Connect; invalid once disconnected.
    /// </summary>
    public struct InputDevice
    {
        private readonly Controller _controller;

        internal InputDevice(Controller controller)
        {
            _controller = controller;
        }

        public bool isValid => _controller != null && _controller.Connected;

        public bool TryGetFeatureUsages(List<InputFeatureUsage> featureUsages)
        {
            if (!isValid) return false;
            featureUsages.Clear();
            foreach (var pair in _controller.Values) featureUsages.Add(new InputFeatureUsage(pair.Key, pair.Value.GetType()));
            return true;
        }

        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) => TryGet(usage.name, out value);
        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) => TryGet(usage.name, out value);
        public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) => TryGet(usage.name, out value);

        private bool TryGet<T>(string name, out T value)
        {
            value = default;
            if (!isValid || !_controller.Values.TryGetValue(name, out var stored) || !(stored is T typed)) return false;
            value = typed;
            return true;
        }
    }

    public static class InputDevices
    {
        private static readonly Dictionary<XRNode, Controller> Controllers = new Dictionary<XRNode, Controller>();

        public static InputDevice GetDeviceAtXRNode(XRNode node) =>
            new InputDevice(Controllers.TryGetValue(node, out var controller) ? controller : null);

        /// <summary>
        /// Stand-in only: plugs a controller in at a node; its features are the keys of its values.
        /// </summary>
        public static Controller Connect(XRNode node)
        {
            var controller = new Controller();
            Controllers[node] = controller;
            return controller;
        }

        /// <summary>
        /// Stand-in only.
        /// </summary>
        public static void Disconnect(XRNode node)
        {
            if (Controllers.TryGetValue(node, out var controller)) controller.Connected = false;
            Controllers.Remove(node);
        }
    }

    /// <summary>
    /// A headset's display. Stand-in only: the host's part makes it with the headset's refresh rate.
    /// </summary>
    public class XRDisplaySubsystem
    {
        private readonly float _refreshRate;

        public XRDisplaySubsystem(float refreshRate)
        {
            _refreshRate = refreshRate;
        }

        public bool TryGetDisplayRefreshRate(out float refreshRate)
        {
            refreshRate = _refreshRate;
            return true;
        }
    }

    /// <summary>
    /// Stand-in only: a controller's feature values by XR feature name (bool, float or Vector2).
    /// </summary>
    public sealed class Controller
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal bool Connected = true;
    }
}
