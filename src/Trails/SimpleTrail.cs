/*
 * Feeds one node per frame into the compute trail from this object's transform. Each node holds a
 * point just behind the origin along the forward axis, the forward direction, the velocity of a
 * tip point MaterialSettings.offset ahead, and driver values from a parent DriversController.
 * Material settings, HSB transform and tweaks go to a SimpleTrailMaterialManager and only mark
 * material properties dirty. The base class later calls UpdateMaterialProperties, which sets
 * shader keywords, switches a lazily added distortion renderer and pushes the manager's values
 * onto the material.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace BelbeVo.Trails
{
    internal class SimpleTrail : AbstractComputeTrail
    {
        /// <summary>
        /// Starts from default settings and decides whether a new MaterialSettings value counts as
        /// a change.
        /// </summary>
        private readonly EqualityTracker<SimpleTrailMaterialManager.Settings> _settingsTracker
            = new(default);

        private readonly SimpleTrailMaterialManager _materialManager = new();

        /// <summary>
        /// Chosen from trail type and material type on each settings change, and handed to the
        /// manager whenever properties are pushed.
        /// </summary>
        private readonly Rendering.Textures.SimpleSolvarenTexture _defaultTexture = new();
        
        [SerializeField]
        private SimpleTrailMaterialManager.Settings materialSettings;
        
        /// <summary>
        /// A changed value updates the manager and the default texture, then marks properties dirty
        /// so they reach the material on the next node.
        /// </summary>
        public SimpleTrailMaterialManager.Settings MaterialSettings
        {
            get => materialSettings;
            set
            {
                if (!_settingsTracker.TrySetValue(ref materialSettings, value))
                {
                    return;
                }
                
                ApplyMaterialSettings(value);
            }
        }
        
        [SerializeField]
        private HsbTransform hsbTransform;

        /// <summary>
        /// Compared with Equals; an equal value is ignored, and a different one goes to the
        /// manager.
        /// </summary>
        public HsbTransform HsbTransform
        {
            get => hsbTransform;
            set
            {
                if (hsbTransform.Equals(value))
                {
                    return;
                }
                
                hsbTransform = value;
                
                ApplyHsbTransform(value);
            }
        }
        
        private void ApplyMaterialSettings(SimpleTrailMaterialManager.Settings value)
        {
            _materialManager.ApplySettings(value);
            _defaultTexture.SetTexture(BundleLoader.Textures.GetDefaultTrailTexture(value.trailType, value.materialType));
            
            MarkMaterialPropertiesDirty();
        }

        private void ApplyHsbTransform(HsbTransform value)
        {
            _materialManager.ApplyHsbTransform(value);

            MarkMaterialPropertiesDirty();
        }

        /// <summary>
        /// The base call handles trailLengthMultiplier; properties are marked dirty only when the
        /// manager reports a width or distortion change.
        /// </summary>
        public override void ApplyTweaks(in TweaksConfig value)
        {
            base.ApplyTweaks(value);
            
            if (!_materialManager.ApplyTweaks(value))
            {
                return;
            }
            
            MarkMaterialPropertiesDirty();
        }
        
        private PostProcessing.ScreenDistortionRenderer _distortionRenderer = null!;
        
        private bool _distortionRendererInitialized;
        private bool _distortionEnabled;

        /// <summary>
        /// The distortion component is added only the first time distortion is switched on.
        /// </summary>
        private void LazyInitDistortion()
        {
            if (_distortionRendererInitialized)
            {
                return;
            }
            
            _distortionRenderer = gameObject.AddComponent<PostProcessing.ScreenDistortionRenderer>();
            
            _distortionRendererInitialized = true;
        }
        
        /// <summary>
        /// _distortionEnabled starts false, so a request to disable before anything was enabled
        /// does nothing and adds no component.
        /// </summary>
        private void UpdateDistortionRenderer(bool value)
        {
            if (_distortionEnabled == value)
            {
                return;
            }
            
            LazyInitDistortion();

            _distortionRenderer.enabled = value;
            _distortionEnabled = value;
        }

        private DriversController _driversController = null!;
        private bool _hasDriversController;
        private bool _driversInitialized;
        
        private Vector4 _driverValues;
        
        /// <summary>
        /// The parent DriversController is looked up once; if none is found, the driver values stay
        /// at zero for this component's lifetime.
        /// </summary>
        private void LazyInitDrivers()
        {
            if (_driversInitialized)
            {
                return;
            }

            _driversController = GetComponentInParent<DriversController>();
            _hasDriversController = _driversController != null;

            _driversInitialized = true;
        }

        /// <summary>
        /// _driverValues persists between frames and is updated in place, so the controller starts
        /// from the previous frame's values.
        /// </summary>
        private Vector4 GetDriverValues(float deltaTime)
        {
            LazyInitDrivers();

            if (_hasDriversController)
            {
                _driversController.UpdateVector4(
                    ref _driverValues,
                    MaterialSettings.maskSettings.drivers,
                    deltaTime
                );
            }

            return _driverValues;
        }

        /// <summary>
        /// Moves the node position this far along forward, behind the transform origin.
        /// </summary>
        private const float HiltZOffset = -0.17f;

        private Vector3 _previousWorldPosition;
        private bool _hasPreviousWorldPosition;

        /// <summary>
        /// On the first frame the previous tip is set to the current one, so the first velocity is
        /// zero. Example: a tip moving 0.02 units in a 0.01 s frame gives a velocity of length 2
        /// per second.
        /// </summary>
        public void LateUpdate()
        {
            var deltaTime = Time.deltaTime;

            var currentTransform = transform;
            var worldPosition = currentTransform.position;
            var worldForward = currentTransform.forward;
            
            var hiltPosition = worldPosition + (worldForward * HiltZOffset);
            var tipPosition = worldPosition + (worldForward * MaterialSettings.offset);
            if (!_hasPreviousWorldPosition)
            {
                _previousWorldPosition = tipPosition;
                _hasPreviousWorldPosition = true;
            }
            
            var worldVelocity = (tipPosition - _previousWorldPosition) / deltaTime;
            _previousWorldPosition = tipPosition;

            AddNewNode(new ComputeTrailNode
            {
                Position = hiltPosition,
                Data0 = worldForward,
                Data1 = worldVelocity,
                Data2 = GetDriverValues(deltaTime)
            });
        }

        private const string TipTrailKeyword = "SOLVAREN_TIP_TRAIL";
        private const string BladeTrailKeyword = "SOLVAREN_BLADE_TRAIL";
        
        /// <summary>
        /// Trail types other than Tip and Blade leave both keywords as they were.
        /// </summary>
        protected override void UpdateMaterialProperties(Material material)
        {
            switch (MaterialSettings.trailType)
            {
                case SimpleTrailType.Tip:
                    material.EnableKeyword(TipTrailKeyword);
                    material.DisableKeyword(BladeTrailKeyword);
                    break;
                case SimpleTrailType.Blade:
                    material.DisableKeyword(TipTrailKeyword);
                    material.EnableKeyword(BladeTrailKeyword);
                    break;
            }
            
            // The distortion renderer follows the material type on every property push.
            UpdateDistortionRenderer(MaterialSettings.materialType == Rendering.MaterialType.Distortion);
            
            _materialManager.SetMaterialProperties(material, _defaultTexture);
        }
    }
}
