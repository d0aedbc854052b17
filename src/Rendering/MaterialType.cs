/*
 * Material types; only Distortion gets the distortion default texture.
 */
namespace BelbeVo.Rendering
{
    public enum MaterialType
    {
        Default,
        Distortion
    }
}
