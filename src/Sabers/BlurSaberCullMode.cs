/*
 * Cull mode choices for the blur saber; Back is zero, the default.
 */
namespace BelbeVo.Sabers
{
    public enum BlurSaberCullMode
    {
        Back,
        Front
    }
}
