/*
 * Position, rotation and scale vectors for a local transform. Identity and the Json.NET
 * constructor use zero position and rotation with unit scale, whereas
 * default(LocalTransformConfig) would have zero scale.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace BelbeVo;

[Serializable]
public struct LocalTransformConfig
{
    public Vector3 Position;
    public Vector3 Rotation;
    public Vector3 Scale;

    [JsonConstructor]
    public LocalTransformConfig(int a)
    {
        Position = Vector3.zero;
        Rotation = Vector3.zero;
        Scale = Vector3.one;
    }

    public LocalTransformConfig(Vector3 position, Vector3 rotation, Vector3 scale)
    {
        Position = position;
        Rotation = rotation;
        Scale = scale;
    }

    public static LocalTransformConfig Identity => new(Vector3.zero, Vector3.zero, Vector3.one);
}
