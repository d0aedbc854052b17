/*
 * Binds three Vector3 fields in both directions to an observable LocalTransformConfig. Construct
 * subscribes, so every change to the observable refills position, rotation and scale. OnValidate
 * packs the three field values into a new config and writes it back. DisposeUIGroup removes the
 * listener, and Construct must run before either of them because both use _localTransform.
 */
using BelbeVo.UI;
using BelbeVo.UI.Attributes;

namespace BelbeVo._4_Modules
{
    public class LocalTransformUIGroup : AbstractSolvarenUIGroup
    {
        [SolvarenVector3Field] private Vector3InputContext _localPosition = new Vector3InputContext
        {
            Header = "Local Position", Label = "Position", Postfix = "<size=70%> m</size>", DecimalsCount = 4
        };
        
        [SolvarenVector3Field] private Vector3InputContext _localRotation = new Vector3InputContext
        {
            Header = "Local Rotation", Label = "Rotation", Postfix = "°", DecimalsCount = 4
        };
        
        [SolvarenVector3Field] private Vector3InputContext _localScale = new Vector3InputContext
        {
            Header = "Local Scale", Label = "Scale", DecimalsCount = 4
        };

        /// <summary>
        /// Set only by Construct; it is not null-checked anywhere in this class.
        /// </summary>
        private IObservableValue<LocalTransformConfig> _localTransform;

        public void Construct(IObservableValue<LocalTransformConfig> localTransform)
        {
            _localTransform = localTransform;
            // Removed again in DisposeUIGroup after the base disposal.
            _localTransform.AddStateListener(OnTransformChanged, this);
        }

        public override void DisposeUIGroup()
        {
            base.DisposeUIGroup();
            _localTransform.RemoveStateListener(OnTransformChanged);
        }

        private void OnTransformChanged(LocalTransformConfig value, ObservableValueState state)
        {
            // Reads _localTransform.Value instead of the value argument and ignores the state, so
            // every change refreshes all three fields.
            _localPosition.SetValue(_localTransform.Value.Position, this);
            _localRotation.SetValue(_localTransform.Value.Rotation, this);
            _localScale.SetValue(_localTransform.Value.Scale, this);
        }

        public override void OnValidate()
        {
            // Builds a whole new config from all three fields, so an edit to a single axis
            // rewrites position, rotation and scale together.
            _localTransform.SetValue(new LocalTransformConfig(_localPosition.Value, _localRotation.Value, _localScale.Value), this);
        }
    }
}
