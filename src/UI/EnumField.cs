/*
 * Shows an enum value on a button and decides on click how to change it. A DriverValueType opens
 * DriverPicker, more than five choices open the EnumPicker list, and otherwise the value steps to
 * the next member.
 */
using System;

// ReSharper disable ArrangeTypeMemberModifiers
// ReSharper disable InconsistentNaming

namespace BelbeVo.UI {
    public class EnumField : AbstractButtonField<Enum, EnumInputContext> {
        protected override void OnEditButtonWasClicked() {
            if (Context.Value is DriverValueType) {
                SolvarenModalSystem.OpenModal<DriverPicker>(this.RootNode, modifyInputContext: Context);
                return;
            }
            
            if (Context.Values.Count > 5) {
                SolvarenModalSystem.OpenModal<EnumPicker>(RootNode, modifyInputContext: Context);
                return;
            }
            
            // Example with five members and the value at index 4: index becomes 5, equals the
            // count and wraps to 0. An unmatched value counts as index 0, so it steps to 1.
            int index = GetValueIndex(Context.Value) + 1;

            if (index >= Context.GetEnumCount()) {
                index = 0;
            }
            
            Context.SetValue(Context.GetEnumValue(index));
        }

        protected override string FormatValue(Enum value) {
            return Context.GetEnumName(GetValueIndex(value));
        }

        private int GetValueIndex(Enum value) {
            for (int i = 0; i < Context.GetEnumCount(); i++) {
                if (Equals(value, Context.GetEnumValue(i))) {
                    return i;
                }
            }

            return 0;
        }
    }
}
