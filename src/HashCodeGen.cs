/*
 * Computes content hashes by recursing through a value. Null gives 0, and primitives, enums and
 * strings give their own hash. Enumerables and structs fold the hashes of their parts with 17 and
 * 31. Field lists are reflected once per type and cached, so later calls on that type skip
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace BelbeVo
{
    /// <summary>
    /// Hashes values by content: structs field by field and collections item by item, at any
    /// depth. Other reference types use their own GetHashCode.
    /// </summary>
    public static class HashCodeGen
    {
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> FieldsCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static int Generate<T>(T value) => GenerateInternal(value);

        private static int GenerateInternal(object value)
        {
            if (value == null) return 0;

            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value.GetHashCode();

            // unchecked keeps the multiply-add wrapping on overflow even in a build that checks
            // arithmetic.
            unchecked
            {
                var hash = 17;
                // Enumerables are tested before the value-type check, so a struct that implements
                // IEnumerable hashes by its items, not its fields; an empty one gives 17.
                if (value is IEnumerable enumerable)
                {
                    foreach (var item in enumerable)
                        hash = hash * 31 + GenerateInternal(item);
                    return hash;
                }

                if (!type.IsValueType) return value.GetHashCode();

                foreach (var field in FieldsCache.GetOrAdd(type, GetFields))
                    hash = hash * 31 + GenerateInternal(field.GetValue(value));
                return hash;
            }
        }

        private static FieldInfo[] GetFields(Type type) =>
            type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }
}
