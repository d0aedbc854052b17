/*
 * Holds an enum input value together with every member of its enum type and their names, looked up
 * by a shared index. Each constructor derives the enum type from a different source: an explicit
 * Type, an initial value, or the current value of an observable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelbeVo.UI {
    public class EnumInputContext : InputContext<Enum> {
        public readonly List<Enum> Values;
        public readonly string[] Names;

        /// <summary>
        /// Formatter used for names.
        /// </summary>
        public Func<Enum, string>? Formatter;
        
        public int GetEnumCount() {
            return Values.Count;
        }

        public Enum GetEnumValue(int index) {
            return Values[index];
        }

        public string GetEnumName(int index) {
            // Formatter takes precedence. If it is unset or returns null, the name at the same
            // index in Names is used, which lines up because Enum.GetValues and Enum.GetNames
            // share the same value order.
            return Formatter?.Invoke(Values[index]) ?? Names[index];
        }
        
        public EnumInputContext(Type enumType) {
            Values = Enum.GetValues(enumType).Cast<Enum>().ToList();
            Names = Enum.GetNames(enumType);
        }

        public EnumInputContext(Enum initialValue) : base(initialValue) {
            Type enumType = initialValue.GetType();
            Values = Enum.GetValues(enumType).Cast<Enum>().ToList();
            Names = Enum.GetNames(enumType);
        }

        public EnumInputContext(IObservableValue<Enum> value) : base(value) {
            Type enumType = value.Value.GetType();
            Values = Enum.GetValues(enumType).Cast<Enum>().ToList();
            Names = Enum.GetNames(enumType);
        }
    }
}
