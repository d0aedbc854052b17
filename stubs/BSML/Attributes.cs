// Stand-in for BSML's binding attributes: ids a view's objects fill ([UIComponent], [UIObject]),
// values a view reads ([UIValue]), actions it calls ([UIAction], "#post-parse" after parsing) and the
// view of a view controller ([ViewDefinition], not inherited).
using System;

namespace BeatSaberMarkupLanguage.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UIComponent : Attribute
    {
        public string id;

        public UIComponent(string id)
        {
            this.id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UIObject : Attribute
    {
        public string id;

        public UIObject(string id)
        {
            this.id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UIValue : Attribute
    {
        public string id;

        public UIValue(string id)
        {
            this.id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class UIAction : Attribute
    {
        public string id;

        public UIAction(string id)
        {
            this.id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ViewDefinitionAttribute : Attribute
    {
        public string Definition { get; }

        public ViewDefinitionAttribute(string definition)
        {
            Definition = definition;
        }
    }
}
