// Stand-in for SiraUtil's SiraUtil.Zenject namespace, which the mod imports without using its types.
namespace SiraUtil.Zenject
{
    internal static class NamespaceAnchor {}
}
