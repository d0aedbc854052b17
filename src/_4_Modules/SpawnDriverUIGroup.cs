/*
 * Edits SpawnDriverSettings: the driver type, a resistance pair, a multiplier curve and a driver
 * value range. Two Vector2 fields each hold a pair of settings. Settings splits them into separate
 * members when read and packs them back when assigned. OnValidate passes through to the parent
 * group set by Construct.
 */
using BelbeVo.Rendering;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo._4_Modules
{
    public class SpawnDriverUIGroup : AbstractSolvarenUIGroup
    {
        /// <summary>
        /// x holds increase resistance and y holds decrease resistance; a minimum of zero keeps
        /// both non-negative in the UI.
        /// </summary>
        [SolvarenVector2Field] 
        private readonly Vector2InputContext _resistanceRange = new Vector2InputContext
        {
            Header = "Driver Resistance Range", Label = "Driver Resistance", XLabel = "Inc", YLabel = "Dec",
            MinValue = Vector2.zero
        };

        [SolvarenEnumField(Header = "Driver Type", Label = "Driver Type")]
        private DriverValueType _valueType;

        [SolvarenCurveField] 
        private readonly CurveInputContext _multiplierOverValue = new CurveInputContext
        {
            Header = "Multiplier Over Driver", Label = "Multiplier Curve"
        };

        /// <summary>
        /// x is the From value and y is the To value; no limits are set on either.
        /// </summary>
        [SolvarenVector2Field] 
        private readonly Vector2InputContext _valueRange = new Vector2InputContext
        {
            Header = "Driver Range", Label = "Driver Range", XLabel = "From", YLabel = "To"
        };

        private ISolvarenUIGroup _parent;

        public SpawnDriverSettings Settings
        {
            get => new SpawnDriverSettings
            {
                valueType = _valueType,
                increaseResistance = _resistanceRange.Value.x,
                decreaseResistance = _resistanceRange.Value.y,
                multiplierOverValue = _multiplierOverValue.Value,
                valueFrom = _valueRange.Value.x,
                valueTo = _valueRange.Value.y,
            };
            set
            {
                // The driver type is a plain field and is assigned directly, while the other three
                // go through SetValue.
                _valueType = value.valueType;
                // For example, increaseResistance 2 and decreaseResistance 5 are shown as (2, 5).
                _resistanceRange.SetValue(new Vector2(value.increaseResistance, value.decreaseResistance), this);
                _multiplierOverValue.SetValue(value.multiplierOverValue, this);
                _valueRange.SetValue(new Vector2(value.valueFrom, value.valueTo), this);
            }
        }

        public void Construct(ISolvarenUIGroup parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Does nothing until Construct has supplied a parent.
        /// </summary>
        public override void OnValidate()
        {
            _parent?.OnValidate();
        }
    }
}
