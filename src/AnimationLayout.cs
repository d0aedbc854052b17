/*
 * Describes how an animation's frames are laid out in a grid of cells, with a per-frame duration,
 * and converts implicitly to a Vector4 whose x, y, z and w are totalFrames, framesPerRow,
 * framesPerColumn and frameDuration.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace BelbeVo;

[Serializable]
public struct AnimationLayout
{
    public int totalFrames;

    public int framesPerRow;
    public int framesPerColumn;

    public float frameDuration;

    public static AnimationLayout NoAnimation => new(1, 1, 1, 1);

    public AnimationLayout(int totalFrames, int framesPerRow, int framesPerColumn, float frameDuration)
    {
        this.totalFrames = totalFrames;
        this.framesPerRow = framesPerRow;
        this.framesPerColumn = framesPerColumn;
        this.frameDuration = frameDuration;
    }

    /// <summary>
    /// Json.NET calls this when reading; the argument is unused, and any field absent from the JSON
    /// keeps these single-frame defaults, the same values as NoAnimation.
    /// </summary>
    [JsonConstructor]
    public AnimationLayout(int a)
    {
        totalFrames = 1;
        framesPerRow = 1;
        framesPerColumn = 1;
        frameDuration = 1f;
    }

    public static implicit operator Vector4(AnimationLayout src)
    {
        return new Vector4(src.totalFrames, src.framesPerRow, src.framesPerColumn, src.frameDuration);
    }

    /// <summary>
    /// More than one frame over more than one cell; e.g. a strip of 4 frames with framesPerColumn 1
    /// is animated.
    /// </summary>
    public bool IsAnimated()
    {
        return totalFrames > 1 && (framesPerRow > 1 || framesPerColumn > 1);
    }
}
