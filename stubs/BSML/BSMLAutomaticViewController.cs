// Stand-in for BSML's automatic view controller: its [ViewDefinition] view is parsed, with the view
// controller as host, when it first activates.
using System.Reflection;
using BeatSaberMarkupLanguage.Attributes;
using HMUI;

namespace BeatSaberMarkupLanguage.ViewControllers
{
    public abstract class BSMLAutomaticViewController : ViewController
    {
        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            if (!firstActivation) return;
            var resource = GetType().GetCustomAttribute<ViewDefinitionAttribute>().Definition;
            BSMLParser.instance.Parse(Utilities.GetResourceContent(GetType().Assembly, resource), gameObject, this);
        }
    }
}
