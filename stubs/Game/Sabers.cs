// Stand-in for the game's saber types (global namespace, as in the game). The saber manager builds the
// two sabers; at Start each saber's model container instantiates the saber model (a blade with a
// renderer, and a trail) through its container and puts it under the saber. As in the game, the
// trail's renderer is a scene root object. Nothing is drawn: the trail keeps its colour and the blade
// movement data it follows.
using UnityEngine;
using Zenject;

public enum SaberType
{
    SaberA,
    SaberB
}

public class SaberManager : MonoBehaviour
{
    public Saber leftSaber { get; private set; }
    public Saber rightSaber { get; private set; }

    [Inject]
    private void Construct(DiContainer container)
    {
        var modelPrefab = SaberModelController.CreatePrefab();
        leftSaber = Saber.Create(SaberType.SaberA, transform, modelPrefab, container);
        rightSaber = Saber.Create(SaberType.SaberB, transform, modelPrefab, container);
    }
}

public class Saber : MonoBehaviour
{
    public SaberType saberType { get; private set; }
    public SaberMovementData movementData { get; } = new SaberMovementData();

    internal static Saber Create(SaberType saberType, Transform parent, SaberModelController modelPrefab, DiContainer container)
    {
        var gameObject = new GameObject(saberType == SaberType.SaberA ? "LeftSaber" : "RightSaber");
        gameObject.transform.SetParent(parent, false);
        var saber = gameObject.AddComponent<Saber>();
        saber.saberType = saberType;
        var modelContainer = gameObject.AddComponent<SaberModelContainer>();
        modelContainer._saberModelControllerPrefab = modelPrefab;
        modelContainer._saber = saber;
        container.Inject(modelContainer);
        return saber;
    }

    /// <summary>
    /// The blade runs one unit along the saber's forward axis.
    /// </summary>
    private void Update()
    {
        var bottomPos = transform.position;
        movementData.AddNewData(bottomPos + transform.forward, bottomPos, TimeHelper.time);
    }
}

public interface IBladeMovementData
{
    float bladeSpeed { get; }
    BladeMovementDataElement lastAddedData { get; }
    BladeMovementDataElement prevAddedData { get; }
}

public struct BladeMovementDataElement
{
    public float time;
    public Vector3 topPos;
    public Vector3 bottomPos;
    public float segmentAngle;
    public Vector3 segmentNormal;
}

public class SaberMovementData : IBladeMovementData
{
    public float bladeSpeed { get; private set; }
    public BladeMovementDataElement lastAddedData { get; private set; }
    public BladeMovementDataElement prevAddedData { get; private set; }

    public void AddNewData(Vector3 topPos, Vector3 bottomPos, float time)
    {
        prevAddedData = lastAddedData;
        lastAddedData = new BladeMovementDataElement { time = time, topPos = topPos, bottomPos = bottomPos };
        var deltaTime = time - prevAddedData.time;
        bladeSpeed = deltaTime > 0 ? Vector3.Distance(topPos, prevAddedData.topPos) / deltaTime : 0;
    }
}

public class SaberModelContainer : MonoBehaviour
{
    [SerializeField]
    internal SaberModelController _saberModelControllerPrefab;

    [SerializeField]
    internal Saber _saber;

    [Inject]
    private DiContainer _container;

    private void Start()
    {
        _container.InstantiatePrefab(_saberModelControllerPrefab).GetComponent<SaberModelController>().Init(transform, _saber);
    }
}

public class SaberModelController : MonoBehaviour
{
    public SaberTrail _saberTrail;

    [Inject]
    private ColorManager _colorManager;

    public void Init(Transform parent, Saber saber)
    {
        transform.SetParent(parent, false);
        _saberTrail.Setup(_colorManager.ColorForSaberType(saber.saberType), saber.movementData);
    }

    /// <summary>
    /// The saber model asset (the game loads it).
    /// </summary>
    internal static SaberModelController CreatePrefab()
    {
        var gameObject = GameObject.CreateAsset("SaberModel");
        new GameObject("Blade", typeof(Renderer)).transform.SetParent(gameObject.transform, false);
        var model = gameObject.AddComponent<SaberModelController>();
        model._saberTrail = gameObject.AddComponent<SaberTrail>();
        return model;
    }
}

public class SaberTrail : MonoBehaviour
{
    public Color _color;
    public IBladeMovementData _movementData;

    private SaberTrailRenderer _trailRenderer;

    private void Awake()
    {
        _trailRenderer = new GameObject("SaberTrailRenderer", typeof(Renderer)).AddComponent<SaberTrailRenderer>();
    }

    private void OnDestroy()
    {
        if (_trailRenderer != null) Destroy(_trailRenderer.gameObject);
    }

    public void Setup(Color color, IBladeMovementData movementData)
    {
        _color = color;
        _movementData = movementData;
    }
}

public class SaberTrailRenderer : MonoBehaviour {}

public static class TimeHelper
{
    public static float time => Time.time;
}
