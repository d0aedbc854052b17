/*
 * The two scene kinds; Menu is zero, the default value.
 */
namespace BelbeVo
{
    public enum SceneType
    {
        Menu,
        Gameplay
    }
}
