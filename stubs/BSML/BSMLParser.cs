// Stand-in for BSML's parser: it builds a view's objects from its XML under a parent object, for the
// tags and attributes the mod's views use; any other tag or attribute is an error. Every object is
// named after its id (else its on-click action, else its tag), so the host's part can find it. Once
// the objects are built, the ids fill the hosts' [UIComponent] and [UIObject] members, then the host's
// "#post-parse" action runs. A "~name" value reads the host's [UIValue("name")] member, and is read
// again whenever the host raises PropertyChanged for that name. macro.as-host parses its children with
// a [UIValue] object as their host; macro.reparent moves a transform value under the current parent.
// A modal-keyboard starts hidden; on-enter gets the text entered on it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using HMUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Component = UnityEngine.Component;

namespace BeatSaberMarkupLanguage
{
    public class BSMLParser
    {
        private const BindingFlags HostMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Each tag makes its components on the new object and gives the transform its children go
        /// under, or null when it takes none.
        /// </summary>
        private static readonly Dictionary<string, Func<GameObject, Transform>> Tags = new Dictionary<string, Func<GameObject, Transform>>
        {
            ["vertical"] = gameObject => Container<VerticalLayoutGroup>(gameObject),
            ["horizontal"] = gameObject => Container<HorizontalLayoutGroup>(gameObject),
            ["text"] = gameObject => Leaf<TextMeshProUGUI>(gameObject),
            ["clickable-text"] = gameObject => Leaf<ClickableText>(gameObject),
            ["image"] = gameObject => Leaf<ImageView>(gameObject),
            ["clickable-image"] = gameObject => Leaf<ClickableImage>(gameObject),
            ["text-segments"] = gameObject => Leaf<TextSegmentedControl>(gameObject),
            ["button"] = CreateButton,
            ["list"] = CreateList,
            ["scroll-view"] = CreateScrollView,
            ["modal-keyboard"] = CreateModalKeyboard
        };

        /// <summary>
        /// In this stub, "bg" ignores its value and only adds a plain ImageView. BSML instead reads
        /// the value as the name of the background to show.
        /// </summary>
        private static readonly Dictionary<string, Action<GameObject, object>> ValueAttributes = new Dictionary<string, Action<GameObject, object>>
        {
            ["text"] = (gameObject, value) => Require<TMP_Text>(gameObject, "text", true).text = Convert.ToString(value, CultureInfo.InvariantCulture),
            ["font-size"] = (gameObject, value) => Require<TMP_Text>(gameObject, "font-size", true).fontSize = ToFloat(value),
            ["active"] = (gameObject, value) => gameObject.SetActive(Convert.ToBoolean(value, CultureInfo.InvariantCulture)),
            ["interactable"] = (gameObject, value) => Require<Selectable>(gameObject, "interactable", false).interactable = Convert.ToBoolean(value, CultureInfo.InvariantCulture),
            ["hover-hint"] = (gameObject, value) => (gameObject.GetComponent<HoverHint>() ?? gameObject.AddComponent<HoverHint>()).text = Convert.ToString(value, CultureInfo.InvariantCulture),
            ["pref-width"] = (gameObject, value) => gameObject.GetComponent<LayoutElement>().preferredWidth = ToFloat(value),
            ["pref-height"] = (gameObject, value) => gameObject.GetComponent<LayoutElement>().preferredHeight = ToFloat(value),
            ["bg"] = (gameObject, value) => gameObject.AddComponent<ImageView>()
        };

        public static BSMLParser instance { get; } = new BSMLParser();

        /// <summary>
        /// Parse returns nothing in this stub, whereas BSML's Parse returns the BSMLParserParams of
        /// the parse. The host argument is also required here: FindAction calls host.GetType(), so
        /// a null host throws, where BSML lets the host default to null.
        /// </summary>
        public void Parse(string content, GameObject parent, object host)
        {
            var document = new XmlDocument();
            document.LoadXml(content);
            var ids = new List<(object Host, string Id, GameObject GameObject)>();
            ParseElement(document.DocumentElement, parent.transform, host, ids);

            foreach (var (owner, id, gameObject) in ids) BindId(owner, id, gameObject);
            var postParse = FindAction(host, "#post-parse", false);
            if (postParse != null) Invoke(postParse, host);
        }

        private static void ParseElement(XmlElement element, Transform parent, object host, List<(object, string, GameObject)> ids)
        {
            switch (element.Name)
            {
                case "macro.as-host":
                    var newHost = ReadValue(host, element.GetAttribute("host"));
                    foreach (var child in element.ChildNodes.OfType<XmlElement>()) ParseElement(child, parent, newHost, ids);
                    return;
                case "macro.reparent":
                    ((Transform)ReadValue(host, element.GetAttribute("transform").TrimStart('~'))).SetParent(parent, false);
                    return;
            }

            if (!Tags.TryGetValue(element.Name, out var create)) throw new XmlException($"Unknown tag <{element.Name}>");

            var id = element.GetAttribute("id");
            var name = id != string.Empty ? id : element.GetAttribute("on-click");
            var gameObject = new GameObject(name != string.Empty ? name : element.Name, typeof(RectTransform));
            gameObject.transform.SetParent(parent, false);
            gameObject.AddComponent<LayoutElement>();
            var content = create(gameObject);
            if (id != string.Empty) ids.Add((host, id, gameObject));

            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.Name == "id" || attribute.Name.StartsWith("xmlns") || attribute.Prefix == "xsi") continue;
                ApplyAttribute(gameObject, host, attribute.Name, attribute.Value);
            }

            var children = element.ChildNodes.OfType<XmlElement>().ToArray();
            if (children.Length > 0 && content == null) throw new XmlException($"<{element.Name}> takes no children");
            foreach (var child in children) ParseElement(child, content, host, ids);
        }

        private static void ApplyAttribute(GameObject gameObject, object host, string attribute, string value)
        {
            switch (attribute)
            {
                case "on-click":
                    var click = FindAction(host, value, true);
                    if (gameObject.GetComponent<Button>() is Button button) button.onClick.AddListener(() => Invoke(click, host));
                    else if (gameObject.GetComponent<ClickableImage>() is ClickableImage image) image.OnClickEvent += _ => Invoke(click, host);
                    else Require<ClickableText>(gameObject, attribute, false).OnClickEvent += _ => Invoke(click, host);
                    return;
                case "select-cell":
                    var select = FindAction(host, value, true);
                    if (gameObject.GetComponent<TableView>() is TableView tableView) tableView.didSelectCellWithIdxEvent += (table, idx) => Invoke(select, host, table, idx);
                    else Require<SegmentedControl>(gameObject, attribute, false).didSelectCellEvent += (control, idx) => Invoke(select, host, control, idx);
                    return;
                case "on-enter":
                    var enter = FindAction(host, value, true);
                    Require<ModalKeyboard>(gameObject, attribute, false).EnterPressed += text => Invoke(enter, host, text);
                    return;
            }

            if (!ValueAttributes.TryGetValue(attribute, out var apply)) throw new XmlException($"Unknown attribute {attribute} on {gameObject.name}");
            if (!value.StartsWith("~"))
            {
                apply(gameObject, value);
                return;
            }

            var valueId = value.Substring(1);
            apply(gameObject, ReadValue(host, valueId));
            if (host is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += (_, args) =>
                {
                    if (args.PropertyName == valueId && gameObject != null) apply(gameObject, ReadValue(host, valueId));
                };
            }
        }

        private static object ReadValue(object host, string id)
        {
            foreach (var member in host.GetType().GetMembers(HostMembers))
            {
                if (member.GetCustomAttribute<UIValue>()?.id != id) continue;
                return member is FieldInfo field ? field.GetValue(host) : ((PropertyInfo)member).GetValue(host);
            }
            throw new MissingMemberException(host.GetType().Name, $"[UIValue(\"{id}\")]");
        }

        private static MethodInfo FindAction(object host, string id, bool required)
        {
            var method = host.GetType().GetMethods(HostMembers).FirstOrDefault(m => m.GetCustomAttribute<UIAction>()?.id == id);
            if (method == null && required) throw new MissingMemberException(host.GetType().Name, $"[UIAction(\"{id}\")]");
            return method;
        }

        private static void Invoke(MethodInfo method, object host, params object[] arguments)
        {
            try
            {
                method.Invoke(host, arguments);
            }
            catch (TargetInvocationException exception)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }

        /// <summary>
        /// A [UIComponent] gets the first component of its type on the object or below it.
        /// </summary>
        private static void BindId(object host, string id, GameObject gameObject)
        {
            foreach (var member in host.GetType().GetMembers(HostMembers))
            {
                var memberType = (member as FieldInfo)?.FieldType ?? (member as PropertyInfo)?.PropertyType;
                object value;
                if (member.GetCustomAttribute<UIObject>()?.id == id) value = gameObject;
                else if (member.GetCustomAttribute<UIComponent>()?.id == id) value = gameObject.GetComponentsInChildren<Component>(true).FirstOrDefault(memberType.IsInstanceOfType);
                else continue;

                if (member is FieldInfo field) field.SetValue(host, value);
                else ((PropertyInfo)member).SetValue(host, value);
            }
        }

        private static T Require<T>(GameObject gameObject, string attribute, bool inChildren) where T : Component
        {
            var component = inChildren ? gameObject.GetComponentInChildren<T>(true) : gameObject.GetComponent<T>();
            return component != null ? component : throw new XmlException($"{attribute} does not apply to {gameObject.name}");
        }

        private static float ToFloat(object value) => Convert.ToSingle(value, CultureInfo.InvariantCulture);

        private static Transform Container<T>(GameObject gameObject) where T : Component
        {
            gameObject.AddComponent<T>();
            return gameObject.transform;
        }

        private static Transform Leaf<T>(GameObject gameObject) where T : Component
        {
            gameObject.AddComponent<T>();
            return null;
        }

        private static Transform CreateButton(GameObject gameObject)
        {
            gameObject.AddComponent<Button>();
            Child(gameObject.transform, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            return null;
        }

        private static Transform CreateList(GameObject gameObject)
        {
            var list = gameObject.AddComponent<CustomListTableData>();
            list.tableView = gameObject.AddComponent<TableView>();
            list.tableView.SetDataSource(list, false);
            return null;
        }

        /// <summary>
        /// The game's scroll view layout: a viewport holding the top and bottom fade masks and the
        /// content, then the scroll bar.
        /// </summary>
        private static Transform CreateScrollView(GameObject gameObject)
        {
            gameObject.AddComponent<ScrollView>();
            var viewport = Child(gameObject.transform, "Viewport");
            Child(Child(viewport, "TopFade"), "Mask");
            Child(Child(viewport, "BottomFade"), "Mask");
            var content = Child(viewport, "Content");
            Child(gameObject.transform, "ScrollBar");
            return content;
        }

        private static Transform CreateModalKeyboard(GameObject gameObject)
        {
            var keyboard = gameObject.AddComponent<ModalKeyboard>();
            keyboard.modalView = gameObject.AddComponent<ModalView>();
            keyboard.KeyboardText = Child(gameObject.transform, "KeyboardText").gameObject.AddComponent<TextMeshProUGUI>();
            var enter = Child(gameObject.transform, "Enter").gameObject.AddComponent<Button>();
            enter.onClick.AddListener(keyboard.OnEnter);
            gameObject.SetActive(false);
            return null;
        }

        private static Transform Child(Transform parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform)).transform;
            child.SetParent(parent, false);
            return child;
        }
    }
}
