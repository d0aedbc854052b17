// Stand-in for SiraUtil's Zenject additions: the SiraUtil.Zenject namespace, which the mod imports
// without using its types, and the binder FromNewComponentAsViewController (in Zenject's namespace,
// as SiraUtil declares it).
using HMUI;
using UnityEngine;

namespace SiraUtil.Zenject
{
    internal static class NamespaceAnchor {}
}

namespace Zenject
{
    public static class SiraFromBinderExtensions
    {
        /// <summary>
        /// The view controller gets a new, inactive object under the container's default parent and
        /// is injected; it shows when a screen presents it.
        /// </summary>
        public static ScopeNonLazyBinder FromNewComponentAsViewController(this FromBinder binder)
        {
            binder.Binding.Create = container =>
            {
                var gameObject = new GameObject(binder.Binding.ConcreteType.Name, typeof(RectTransform));
                gameObject.SetActive(false);
                gameObject.transform.SetParent(container.DefaultParent, false);
                var viewController = (ViewController)gameObject.AddComponent(binder.Binding.ConcreteType);
                container.Inject(viewController);
                return viewController;
            };
            return binder;
        }
    }
}
