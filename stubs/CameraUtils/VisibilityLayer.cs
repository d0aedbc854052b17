// Stand-in for CameraUtils' VisibilityLayer: the mod names its layers by number.
namespace CameraUtils.Core
{
    public enum VisibilityLayer {}
}
