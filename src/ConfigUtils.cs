/*
 * Holds the one Json.NET serializer that configs are written and read with. Its converter turns
 * Vector2, Vector3, Vector4 and Color into objects of their public float fields, and reads them
 * back the same way. SerializeObject builds a JObject with that serializer, so any such struct
 * inside a config goes through the converter.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BelbeVo
{
    /// <summary>
    /// The one serializer for writing and reading configs. Unity's vectors and colours are written
    /// as their fields alone, since their computed properties refer back to their own type.
    /// </summary>
    public static class ConfigUtils
    {
        public static readonly JsonSerializer DefaultSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new UnityStructConverter() }
        });

        public static JObject SerializeObject(object obj)
        {
            return JObject.FromObject(obj, DefaultSerializer);
        }

        private class UnityStructConverter : JsonConverter
        {
            private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public;

            public override bool CanConvert(Type objectType) =>
                objectType == typeof(Vector2) || objectType == typeof(Vector3) || objectType == typeof(Vector4) || objectType == typeof(Color);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                foreach (var field in value.GetType().GetFields(FieldFlags))
                {
                    writer.WritePropertyName(field.Name);
                    // Every public instance field of the four handled types is a float, so the
                    // cast holds; a Vector3, for example, is written as an object with x, y and z.
                    writer.WriteValue((float)field.GetValue(value));
                }
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var json = JObject.Load(reader);
                var result = Activator.CreateInstance(objectType);
                // Fields missing from the JSON stay 0, since the instance comes from
                // Activator.CreateInstance; a Color read without "a" gets alpha 0.
                foreach (var field in objectType.GetFields(FieldFlags))
                {
                    if (json.TryGetValue(field.Name, out var token))
                        field.SetValue(result, token.Value<float>());
                }
                return result;
            }
        }
    }
}
