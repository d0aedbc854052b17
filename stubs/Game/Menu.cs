// Stand-in for the game's menu player: its two VR controllers, each with the stock "MenuHandle" whose
// "Glowing", "Normal", "FakeGlow0" and "FakeGlow1" parts are drawn by mesh renderers. The host's part
// moves the controllers.
using UnityEngine;

public class VRController : MonoBehaviour
{
    internal static VRController Create(string name, Transform parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent, false);
        var handle = new GameObject("MenuHandle").transform;
        handle.SetParent(gameObject.transform, false);
        foreach (var part in new[] { "Glowing", "Normal", "FakeGlow0", "FakeGlow1" })
        {
            var partObject = new GameObject(part);
            partObject.transform.SetParent(handle, false);
            partObject.AddComponent<MeshRenderer>();
        }
        return gameObject.AddComponent<VRController>();
    }
}

public class MenuPlayerController : MonoBehaviour
{
    public VRController leftController { get; private set; }
    public VRController rightController { get; private set; }

    private void Awake()
    {
        leftController = VRController.Create("ControllerLeft", transform);
        rightController = VRController.Create("ControllerRight", transform);
    }
}
