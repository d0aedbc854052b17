/*
 * Presents a fixed menu of driver sources and writes the chosen one into the bound enum context.
 * Every button action forwards a single DriverValueType to OnClick, which sets the context value
 * and closes the dialog, while Cancel closes without touching the value. A gear button created in
 * Awake is styled and subscribed in OnInitialize and unsubscribed in OnDispose. Its click opens
 * the controller bindings modal with the global input-driver settings. EnumField opens this dialog
 * whenever its context currently holds a DriverValueType.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using BelbeVo.UI.Dialogs;
using BelbeVo.UI.ControllerBindings;
using UnityEngine;

namespace BelbeVo.UI {
    /// <summary>
    /// Context is an EnumInputContext, so the picked DriverValueType is stored as a boxed Enum. The
    /// context's Values list plays no part here, since the choices come from the button actions
    /// below.
    /// </summary>
    public class DriverPicker : AbstractSolvarenDialog<EnumInputContext> {

        /// <summary>
        /// Exposed to the markup under the ConfigButton key; default! only silences the nullable
        /// warning until Awake assigns the real button.
        /// </summary>
        [UIValue("ConfigButton")]
        [UsedImplicitly]
        private IconButton _configButton = default!;

        #region Setup

        /// <summary>
        /// OnInitialize and OnDispose both dereference _configButton, so it has to be assigned here
        /// before either of them runs.
        /// </summary>
        private void Awake() {
            _configButton = Instantiate<IconButton>(transform, lazyInstantiation: true);
        }

        protected override void OnInitialize() {
            base.OnInitialize();

            _configButton.HoverHint = "Controller Bindings";
            _configButton.SetIcon(BundleLoader.Textures.GearIcon);
            _configButton.SetSize(new Vector2(3.5f, 3.5f));
            // Three greys, each at half alpha, stepping down in brightness from 0.9 to 0.5; which
            // button state each one colours is decided by SetColors.
            _configButton.SetColors(
                new Color(0.9f, 0.9f, 0.9f, 0.5f),
                new Color(0.6f, 0.6f, 0.6f, 0.5f),
                new Color(0.5f, 0.5f, 0.5f, 0.5f)
            );

            // Balanced by the removal in OnDispose, so a disposed dialog stops reacting to the
            // gear button.
            _configButton.OnClick += ConfigButtonOnClick;
        }

        /// <summary>
        /// base.OnDispose runs first, then the gear handler is detached from the button created in
        /// Awake.
        /// </summary>
        protected override void OnDispose() {
            base.OnDispose();

            _configButton.OnClick -= ConfigButtonOnClick;
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Each UIAction string is the name the markup uses to bind a button to this handler. The
        /// handlers below differ only in the DriverValueType they hand to OnClick.
        /// </summary>
        [UsedImplicitly]
        [UIAction("TipVelocityOnClick")]
        private void TipVelocityOnClick() {
            OnClick(DriverValueType.TipVelocity);
        }
        
        [UsedImplicitly]
        [UIAction("SwingsPerSecondOnClick")]
        private void SwingsPerSecondOnClick() {
            OnClick(DriverValueType.SwingsPerSecond);
        }
        
        [UsedImplicitly]
        [UIAction("TimeDependenceOnClick")]
        private void TimeDependenceOnClick() {
            OnClick(DriverValueType.TimeDependence);
        }
        
        [UsedImplicitly]
        [UIAction("TipAccelerationOnClick")]
        private void TipAccelerationOnClick() {
            OnClick(DriverValueType.TipAcceleration);
        }
        
        [UsedImplicitly]
        [UIAction("AngularVelocityOnClick")]
        private void AngularVelocityOnClick() {
            OnClick(DriverValueType.AngularVelocity);
        }
        
        [UsedImplicitly]
        [UIAction("SwingStartAngleOnClick")]
        private void SwingStartAngleOnClick() {
            OnClick(DriverValueType.SwingStartAngle);
        }
        
        [UsedImplicitly]
        [UIAction("SwingAngleOnClick")]
        private void SwingAngleOnClick() {
            OnClick(DriverValueType.SwingAngle);
        }
        
        [UsedImplicitly]
        [UIAction("ScorePercentageOnClick")]
        private void ScorePercentageOnClick() {
            OnClick(DriverValueType.ScorePercentage);
        }
        
        [UsedImplicitly]
        [UIAction("ComboOnClick")]
        private void ComboOnClick() {
            OnClick(DriverValueType.Combo);
        }
        
        [UsedImplicitly]
        [UIAction("MissesOnClick")]
        private void MissesOnClick() {
            OnClick(DriverValueType.Misses);
        }
        
        [UsedImplicitly]
        [UIAction("EnergyOnClick")]
        private void EnergyOnClick() {
            OnClick(DriverValueType.Energy);
        }
        
        [UsedImplicitly]
        [UIAction("MultiplierOnClick")]
        private void MultiplierOnClick() {
            OnClick(DriverValueType.Multiplier);
        }
        
        [UsedImplicitly]
        [UIAction("CutScoreOnClick")]
        private void CutScoreOnClick() {
            OnClick(DriverValueType.CutScore);
        }
        
        [UsedImplicitly]
        [UIAction("CutAccScoreOnClick")]
        private void CutAccScoreOnClick() {
            OnClick(DriverValueType.CutAccScore);
        }
        
        [UsedImplicitly]
        [UIAction("CutPreScoreOnClick")]
        private void CutPreScoreOnClick() {
            OnClick(DriverValueType.CutPreScore);
        }
        
        [UsedImplicitly]
        [UIAction("CutPostScoreOnClick")]
        private void CutPostScoreOnClick() {
            OnClick(DriverValueType.CutPostScore);
        }
        
        /// <summary>
        /// The position and direction handlers pick one axis each, so X, Y and Z are separate
        /// driver values rather than one vector.
        /// </summary>
        [UsedImplicitly]
        [UIAction("PositionXOnClick")]
        private void PositionXOnClick() {
            OnClick(DriverValueType.PositionX);
        }
        
        [UsedImplicitly]
        [UIAction("PositionYOnClick")]
        private void PositionYOnClick() {
            OnClick(DriverValueType.PositionY);
        }
        
        [UsedImplicitly]
        [UIAction("PositionZOnClick")]
        private void PositionZOnClick() {
            OnClick(DriverValueType.PositionZ);
        }
        
        [UsedImplicitly]
        [UIAction("DirectionXOnClick")]
        private void DirectionXOnClick() {
            OnClick(DriverValueType.DirectionX);
        }
        
        [UsedImplicitly]
        [UIAction("DirectionYOnClick")]
        private void DirectionYOnClick() {
            OnClick(DriverValueType.DirectionY);
        }

        [UsedImplicitly]
        [UIAction("DirectionZOnClick")]
        private void DirectionZOnClick() {
            OnClick(DriverValueType.DirectionZ);
        }
        
        /// <summary>
        /// Six input-driver slots, A through F, are each selectable as their own value; the gear
        /// button opens the bindings modal that is handed MainPluginConfig.Global.InputDrivers.
        /// </summary>
        [UsedImplicitly]
        [UIAction("InputDriverAOnClick")]
        private void InputDriverAOnClick() {
            OnClick(DriverValueType.InputDriverA);
        }

        [UsedImplicitly]
        [UIAction("InputDriverBOnClick")]
        private void InputDriverBOnClick() {
            OnClick(DriverValueType.InputDriverB);
        }

        [UsedImplicitly]
        [UIAction("InputDriverCOnClick")]
        private void InputDriverCOnClick() {
            OnClick(DriverValueType.InputDriverC);
        }

        [UsedImplicitly]
        [UIAction("InputDriverDOnClick")]
        private void InputDriverDOnClick() {
            OnClick(DriverValueType.InputDriverD);
        }

        [UsedImplicitly]
        [UIAction("InputDriverEOnClick")]
        private void InputDriverEOnClick() {
            OnClick(DriverValueType.InputDriverE);
        }

        [UsedImplicitly]
        [UIAction("InputDriverFOnClick")]
        private void InputDriverFOnClick() {
            OnClick(DriverValueType.InputDriverF);
        }
        
        [UsedImplicitly]
        [UIAction("CutsPerSecondOnClick")]
        private void CutsPerSecondOnClick() {
            OnClick(DriverValueType.CutsPerSecond);
        }
        
        [UsedImplicitly]
        [UIAction("TimeBeforeCutOnClick")]
        private void TimeBeforeCutOnClick() {
            OnClick(DriverValueType.TimeBeforeCut);
        }
        
        [UsedImplicitly]
        [UIAction("TimeAfterCutOnClick")]
        private void TimeAfterCutOnClick() {
            OnClick(DriverValueType.TimeAfterCut);
        }
        
        [UsedImplicitly]
        [UIAction("TimeAfterMissOnClick")]
        private void TimeAfterMissOnClick() {
            OnClick(DriverValueType.TimeAfterMiss);
        }
        
        [UsedImplicitly]
        [UIAction("SaberTypeOnClick")]
        private void SaberTypeOnClick() {
            OnClick(DriverValueType.SaberType);
        }
        
        [UsedImplicitly]
        [UIAction("TimeLoopOnClick")]
        private void TimeLoopOnClick() {
            OnClick(DriverValueType.TimeLoop);
        }
        
        [UsedImplicitly]
        [UIAction("TipTravelLoopOnClick")]
        private void TipTravelLoopOnClick() {
            OnClick(DriverValueType.TipTravelLoop);
        }
        
        /// <summary>
        /// None is a real enum member and is written to the context like any other choice, unlike
        /// Cancel, which writes nothing.
        /// </summary>
        [UsedImplicitly]
        [UIAction("NoneOnClick")]
        private void NoneOnClick() {
            OnClick(DriverValueType.None);
        }

        /// <summary>
        /// Closes without calling OnClick, so the context keeps its current value.
        /// </summary>
        [UsedImplicitly]
        [UIAction("CancelOnClick")]
        private void CancelOnClick() {
            Close();
        }

        /// <summary>
        /// This is the shared tail of every choice handler. The value is set first and the dialog
        /// closed second, so the context already holds the choice by the time Close runs.
        /// </summary>
        private void OnClick(DriverValueType valueType) {
            // With no context bound, the null-conditional skips the write but the dialog still
            // closes; the dialog itself is passed alongside the value.
            Context?.SetValue(valueType, this);
            Close();
        }
        
        /// <summary>
        /// Opens ControllerBindingsModal under this dialog's RootNode with the global input-driver
        /// settings as its argument; this dialog is not closed by it.
        /// </summary>
        private void ConfigButtonOnClick() {
            SolvarenModalSystem.OpenModal<ControllerBindingsModal>(RootNode, MainPluginConfig.Global.InputDrivers);
        }

        #endregion
    }
}
