/*
 * Where the saber preview is shown; Disabled is zero, the default.
 */
namespace BelbeVo
{
    public enum SaberPreviewType
    {
        Disabled,
        Swing,
        LeftHand,
        RightHand,
        AboveEditorWindow,
        AbovePreviewWindow
    }
}
