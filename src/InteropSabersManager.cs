/*
 * Adjusts the stock sabers once a scene has started and, when SaberFactory and TrickSaber are both
 * loaded, makes the BelbeVo blades follow TrickSaber tricks. A coroutine waits a few frames. It
 * then re-applies the visibility settings to the renderer-bearing children of the stock sabers,
 * optionally adds smoothing to them, and re-layers trail objects at the scene root. For the
 * TrickSaber part, private members are resolved by reflection, and Harmony postfixes on trick
 * start and reset reach the live manager through the static _instance. The handlers pick a target
 * transform per hand and set a flag; LateUpdate copies that target's pose onto the BelbeVo blade
 * while the flag is set, and OnDestroy removes the patches.
 */
using System;
using System.Collections;
using System.Reflection;
using CameraUtils.Core;
using HarmonyLib;
using IPA.Loader;
using IPA.Utilities;
using JetBrains.Annotations;
using SiraUtil.Zenject;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Object = UnityEngine.Object;

namespace BelbeVo;

/// <summary>
/// Scans the stock saber roots once after start-up, hides or re-layers their non-BelbeVo children
/// and trails, and, when both SaberFactory and TrickSaber are loaded, patches TrickSaber so the
/// BelbeVo blades follow its spin and throw tricks.
/// </summary>
[UsedImplicitly]
internal class InteropSabersManager : MonoBehaviour
{
    /// <summary>
    /// Injected by Zenject before Start; gives the stock sabers whose children are scanned and
    /// under which the SaberFactory models are looked for.
    /// </summary>
    [UsedImplicitly, Inject]
    private SaberManager _vanillaSaberManager = null!;

    /// <summary>
    /// Owns the BelbeVo LeftSaber and RightSaber transforms that LateUpdate moves and
    /// HandleTrickFinished resets.
    /// </summary>
    [UsedImplicitly, Inject]
    private GameplaySabersManager _belbeVoManager = null!;

    /// <summary>
    /// Harmony postfixes are static, so they reach this manager through this reference; it is set
    /// only after both patch groups were attempted and is cleared on dispose.
    /// </summary>
    private static InteropSabersManager? _instance;

    private Harmony? _trickSaberHarmony;
    /// <summary>
    /// Gates DisposeTrickSaberInterop; it is set as soon as the Harmony object exists, so
    /// UnpatchSelf runs on destroy even when a later reflection lookup returned early.
    /// </summary>
    private bool _trickSaberInteropActive;

    /// <summary>
    /// Reflection handles into TrickSaber, filled in ApplyTrickSaberInterop and read by the static
    /// postfixes, which is why they are static as well.
    /// </summary>
    private static FieldInfo? _saberTrickModelField;
    private static PropertyInfo? _originalModelProperty;
    private static PropertyInfo? _trickModelProperty;

    /// <summary>
    /// The SaberFactory model objects each handler compares against to tell left from right; a
    /// trick on any other model changes nothing.
    /// </summary>
    private GameObject? _sfLeft;
    private GameObject? _sfRight;
    /// <summary>
    /// Pose source per hand that LateUpdate copies while the matching flag is true: the spinning
    /// original model for a spin, or the thrown trick model for a throw.
    /// </summary>
    private Transform? _leftTarget;
    private Transform? _rightTarget;
    private bool _leftTrickActive;
    private bool _rightTrickActive;

    public void Start()
    {
        StartCoroutine(InitCoroutine());
    }

    private void OnDestroy()
    {
        DisposeTrickSaberInterop();
    }

    private IEnumerator InitCoroutine()
    {
        // A null result from GetPluginFromId means that plugin is not loaded.
        var sfInstalled = PluginManager.GetPluginFromId("SaberFactory") != null;
        var trickSaberInstalled = PluginManager.GetPluginFromId("TrickSaber") != null;

        if (trickSaberInstalled)
        {
            // yield needed to ensure sfSabers aren't null
            yield return new WaitForEndOfFrame();
        }

        // yield needed to ensure belbeVoManager is initialized 
        // and has instantiated saber and VRR controller
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // The visibility setting is read once here and applied to both saber roots and then to the
        // trails.
        var vanillaLeftSaberTransform = _vanillaSaberManager.leftSaber.transform;
        var vanillaRightSaberTransform = _vanillaSaberManager.rightSaber.transform;
        var visibilitySettings = PluginConfig.Instance.VanillaVisibilityOV.Value;

        ProcessSaberRoot(vanillaLeftSaberTransform, visibilitySettings);
        ProcessSaberRoot(vanillaRightSaberTransform, visibilitySettings);

        ApplyTrailsVisibility(visibilitySettings);

        // The SaberFactory models must exist under both stock sabers or no patches are applied.
        if (sfInstalled && trickSaberInstalled &&
            TryFindSFSaber(vanillaLeftSaberTransform, out var sfLeft) &&
            TryFindSFSaber(vanillaRightSaberTransform, out var sfRight))
        {
            // sfLeft and sfRight are assigned only when both lookups succeed, which the && chain
            // ensures before this call.
            ApplyTrickSaberInterop(sfLeft, sfRight);
        }
    }

    /// <summary>
    /// Only direct children are examined, so a renderer-bearing object nested under a
    /// ZenroRexController child is left alone.
    /// </summary>
    private static void ProcessSaberRoot(Transform transform, VisibilitySettings visibilitySettings)
    {
        // we want to find all children of left and right sabers
        // which are not ZenroRexController
        // and have renderers
        var childCount = transform.childCount;

        for (var i = 0; i < childCount; i++)
        {
            var child = transform.GetChild(i).gameObject;

            // GetComponentsInChildren without arguments skips inactive objects, so a child whose
            // renderers are all inactive counts as having none and is skipped.
            if (child.GetComponent<ZenroRexController>() != null ||
                child.GetComponentsInChildren<Renderer>().Length == 0)
            {
                continue;
            }

            child.ApplyVisibilitySettings(visibilitySettings);
            ApplySmoothing(child);
        }
    }

    private static void ApplySmoothing(GameObject gameObject)
    {
        // When the config says to ignore smoothing, the child keeps its raw motion.
        if (PluginConfig.Instance.VanillaIgnoreSmoothingOV.Value)
        {
            return;
        }

        // Each call adds a new component, so processing the same child twice would give it two
        // smoothers.
        gameObject.AddComponent<VanillaSmoothie>()
            .Construct(MainPluginConfig.Global);
    }

    private static void ApplyTrailsVisibility(VisibilitySettings visibilitySettings)
    {
        // When the settings keep the default layer there is nothing to re-layer, so the scene scan
        // is skipped.
        if (visibilitySettings.UsesDefaultLayer())
        {
            return;
        }

        // Only root objects of the active scene are checked; trails parented under other objects
        // or in other loaded scenes are not.
        foreach (var rootGameObject in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            if (IsTrail(rootGameObject))
            {
                rootGameObject.ApplyVisibilitySettings(visibilitySettings);
            }
        }
    }

    /// <summary>
    /// Case-sensitive substring match: for example "SaberTrail(Clone)" and "LeftNalulunaTrail" both
    /// count.
    /// </summary>
    private static bool IsTrail(GameObject gameObject)
    {
        var name = gameObject.name;

        if (name.Contains("NalulunaTrail"))
        {
            return true;
        }

        if (name.Contains("SaberTrail"))
        {
            return true;
        }

        return false;
    }

    private static bool TryFindSFSaber(Transform root, out GameObject result)
    {
        // Transform.Find looks only at direct children by exact name; the null-conditional leaves
        // result null when nothing matches.
        result = root.Find("SfSaberModelController(Clone)")?.gameObject!;
        return result != null;
    }

    /// <summary>
    /// Lookups run in order, and a missing type, field or property ends setup with no patches. The
    /// spin and throw groups then give up independently, so one trick kind can be patched without
    /// the other.
    /// </summary>
    private void ApplyTrickSaberInterop(GameObject sfLeft, GameObject sfRight)
    {
        var trickSaberAssembly = PluginManager.GetPluginFromId("TrickSaber")?.Assembly;

        if (trickSaberAssembly == null)
        {
            return;
        }

        _trickSaberHarmony = new Harmony("BelbeVo.TrickSaberInterop");
        _trickSaberInteropActive = true;

        var trickType = trickSaberAssembly.GetType("TrickSaber.Tricks.Trick");

        if (trickType == null)
        {
            return;
        }

        // Trick.SaberTrickModel is a non-public instance field; the postfixes read it from the
        // patched trick object.
        _saberTrickModelField = trickType.GetField("SaberTrickModel", BindingFlags.Instance | BindingFlags.NonPublic);

        if (_saberTrickModelField == null)
        {
            return;
        }

        var saberTrickModelType = trickSaberAssembly.GetType("TrickSaber.SaberTrickModel");

        if (saberTrickModelType == null)
        {
            return;
        }

        _originalModelProperty = saberTrickModelType.GetProperty("OriginalSaberModel",
            BindingFlags.Instance | BindingFlags.Public);

        if (_originalModelProperty == null)
        {
            return;
        }

        _trickModelProperty =
            saberTrickModelType.GetProperty("TrickModel", BindingFlags.Instance | BindingFlags.Public);

        if (_trickModelProperty == null)
        {
            return;
        }

        // The static handles above are all resolved before any patch is installed; _instance and
        // the targets are assigned right after, in the same call, so they are in place before the
        // next trick starts.
        ApplySpinPatches(trickSaberAssembly, _trickSaberHarmony);
        ApplyThrowPatches(trickSaberAssembly, _trickSaberHarmony);

        _sfLeft = sfLeft;
        _sfRight = sfRight;
        _leftTarget = sfLeft.transform;
        _rightTarget = sfRight.transform;
        _instance = this;

        _trickSaberInteropActive = true;
    }

    private void DisposeTrickSaberInterop()
    {
        if (!_trickSaberInteropActive)
        {
            return;
        }

        // UnpatchSelf removes only the patches registered under this Harmony id.
        _trickSaberHarmony!.UnpatchSelf();
        _instance = null;
        _trickSaberInteropActive = false;
    }

    /// <summary>
    /// Finds the public SpinTrick.OnTrickStart and the non-public Reset; if any lookup fails,
    /// neither method is patched.
    /// </summary>
    private static void ApplySpinPatches(Assembly trickSaberAssembly, Harmony harmony)
    {
        var spinTrickType = trickSaberAssembly.GetType("TrickSaber.Tricks.SpinTrick");

        if (spinTrickType == null)
        {
            return;
        }

        var spinTrickHandleTrickStartedMethod =
            spinTrickType.GetMethod("OnTrickStart", BindingFlags.Instance | BindingFlags.Public);

        if (spinTrickHandleTrickStartedMethod == null)
        {
            return;
        }

        var spinTrickResetMethod = spinTrickType.GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic);

        if (spinTrickResetMethod == null)
        {
            return;
        }

        var selfType = typeof(InteropSabersManager);

        var handleSpinStartedMethod =
            selfType.GetMethod(nameof(HandleSpinStartedPostfix), BindingFlags.Static | BindingFlags.NonPublic);

        var handleTrickFinishedMethod =
            selfType.GetMethod(nameof(HandleTrickFinishedPostfix), BindingFlags.Static | BindingFlags.NonPublic);

        // Passed as the postfix (prefix null), so the handler runs after TrickSaber's own start
        // logic.
        harmony.Patch(spinTrickHandleTrickStartedMethod,
            null,
            new HarmonyMethod(handleSpinStartedMethod));

        // The shared finished handler hangs on Reset, which this code treats as the end of a
        // trick.
        harmony.Patch(spinTrickResetMethod,
            null,
            new HarmonyMethod(handleTrickFinishedMethod));
    }

    /// <summary>
    /// Same steps as ApplySpinPatches, for ThrowTrick, with a start handler that also reads the
    /// thrown model.
    /// </summary>
    private static void ApplyThrowPatches(Assembly trickSaberAssembly, Harmony harmony)
    {
        var throwTrickType = trickSaberAssembly.GetType("TrickSaber.Tricks.ThrowTrick");

        if (throwTrickType == null)
        {
            return;
        }

        var throwTrickHandleTrickStartedMethod =
            throwTrickType.GetMethod("OnTrickStart", BindingFlags.Instance | BindingFlags.Public);

        if (throwTrickHandleTrickStartedMethod == null)
        {
            return;
        }

        var throwTrickResetMethod =
            throwTrickType.GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic);

        if (throwTrickResetMethod == null)
        {
            return;
        }

        var selfType = typeof(InteropSabersManager);

        var handleThrowStartedMethod =
            selfType.GetMethod(nameof(HandleThrowStartedPostfix), BindingFlags.Static | BindingFlags.NonPublic);

        var handleTrickFinishedMethod =
            selfType.GetMethod(nameof(HandleTrickFinishedPostfix), BindingFlags.Static | BindingFlags.NonPublic);

        harmony.Patch(throwTrickHandleTrickStartedMethod,
            null,
            new HarmonyMethod(handleThrowStartedMethod));

        harmony.Patch(throwTrickResetMethod,
            null,
            new HarmonyMethod(handleTrickFinishedMethod));
    }

    /// <summary>
    /// Harmony fills __instance by name with the patched trick; it is typed object because
    /// TrickSaber types are reached only by reflection. The model's OriginalSaberModel tells which
    /// hand is tricking.
    /// </summary>
    [UsedImplicitly]
    private static void HandleSpinStartedPostfix(object __instance)
    {
        var saberTrickModel = _saberTrickModelField!.GetValue(__instance);
        var originalSaberModel = (GameObject)_originalModelProperty!.GetValue(saberTrickModel)!;

        // _instance is set in the same call that installs these patches and cleared together with
        // UnpatchSelf.
        _instance!.HandleSpinStarted(originalSaberModel);
    }

    [UsedImplicitly]
    private static void HandleThrowStartedPostfix(object __instance)
    {
        var saberTrickModel = _saberTrickModelField!.GetValue(__instance);
        var originalSaberModel = (GameObject)_originalModelProperty!.GetValue(saberTrickModel)!;
        // A throw needs both models: the original one to tell the hand, and the trick model as the
        // pose to follow.
        var trickSaberModel = (GameObject)_trickModelProperty!.GetValue(saberTrickModel)!;

        _instance!.HandleThrowStarted(originalSaberModel, trickSaberModel);
    }

    [UsedImplicitly]
    private static void HandleTrickFinishedPostfix(object __instance)
    {
        // Runs on Reset for both spin and throw tricks.
        var saberTrickModel = _saberTrickModelField!.GetValue(__instance);
        var originalSaberModel = (GameObject)_originalModelProperty!.GetValue(saberTrickModel)!;

        _instance!.HandleTrickFinished(originalSaberModel);
    }

    private void HandleSpinStarted(GameObject originalSaberModel)
    {
        if (originalSaberModel == _sfLeft)
        {
            // During a spin the original model itself rotates, so the BelbeVo blade copies its
            // world pose.
            _leftTarget = originalSaberModel.transform;
            _leftTrickActive = true;
        }
        else if (originalSaberModel == _sfRight)
        {
            _rightTarget = originalSaberModel.transform;
            _rightTrickActive = true;
        }
    }

    private void HandleThrowStarted(GameObject originalSaberModel, GameObject trickSaberModel)
    {
        // The thrown model is a separate object, so it gets the stock-saber visibility settings
        // here, read fresh from the config at each throw.
        var visibilitySettings = PluginConfig.Instance.VanillaVisibilityOV.Value;

        trickSaberModel.ApplyVisibilitySettings(visibilitySettings);

        if (originalSaberModel == _sfLeft)
        {
            // During a throw the blade follows the flying trick model rather than the original one
            // held in the hand.
            _leftTarget = trickSaberModel.transform;
            _leftTrickActive = true;
        }
        else if (originalSaberModel == _sfRight)
        {
            _rightTarget = trickSaberModel.transform;
            _rightTrickActive = true;
        }
    }

    /// <summary>
    /// Clearing the flag stops LateUpdate's world-space copy, and zeroing the local pose puts the
    /// blade back on its parent's origin.
    /// </summary>
    private void HandleTrickFinished(GameObject originalSaberModel)
    {
        if (originalSaberModel == _sfLeft)
        {
            _belbeVoManager.LeftSaber.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            _leftTrickActive = false;
        }
        else if (originalSaberModel == _sfRight)
        {
            _belbeVoManager.RightSaber.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            _rightTrickActive = false;
        }
    }

    /// <summary>
    /// Copying in LateUpdate picks up pose changes made during this frame's Update calls.
    /// </summary>
    private void LateUpdate()
    {
        if (_leftTrickActive)
        {
            // World position and rotation are set, not local ones, so the blade matches the target
            // however it is parented.
            _belbeVoManager.LeftSaber.transform.SetPositionAndRotation(_leftTarget!.position, _leftTarget.rotation);
        }

        if (_rightTrickActive)
        {
            _belbeVoManager.RightSaber.transform.SetPositionAndRotation(_rightTarget!.position, _rightTarget.rotation);
        }
    }
}
