// Stand-in for BSML's GameplaySetup: it keeps the tabs mods add to the gameplay-setup screen, one
// per name (adding a name it holds already keeps the tab it has). The host's part shows the screen on
// a tab with OpenTab (a tab's view is parsed, with its host, the first time it shows) and leaves the
// screen with Close. The screen, a canvas, lives across scenes.
using System.Collections.Generic;
using UnityEngine;

namespace BeatSaberMarkupLanguage.GameplaySetup
{
    public class GameplaySetup
    {
        private readonly List<Tab> _tabs = new List<Tab>();
        private GameObject _screen;

        public static GameplaySetup instance { get; } = new GameplaySetup();

        public void AddTab(string name, string resource, object host)
        {
            if (_tabs.Exists(t => t.Name == name)) return;
            _tabs.Add(new Tab(name, resource, host));
        }

        public void RemoveTab(string name)
        {
            var tab = _tabs.Find(t => t.Name == name);
            if (tab == null) return;
            _tabs.Remove(tab);
            if (tab.View != null) Object.Destroy(tab.View);
        }

        /// <summary>
        /// Stand-in only: shows the screen with the named tab selected and returns the tab's view
        /// (null for an unknown tab).
        /// </summary>
        public GameObject OpenTab(string name)
        {
            if (_screen == null)
            {
                _screen = new GameObject(nameof(GameplaySetup), typeof(RectTransform), typeof(Canvas));
                Object.DontDestroyOnLoad(_screen);
            }
            _screen.SetActive(true);

            foreach (var tab in _tabs)
            {
                if (tab.Name == name && tab.View == null)
                {
                    tab.View = new GameObject(tab.Name, typeof(RectTransform));
                    tab.View.SetActive(false);
                    tab.View.transform.SetParent(_screen.transform, false);
                    BSMLParser.instance.Parse(Utilities.GetResourceContent(tab.Host.GetType().Assembly, tab.Resource), tab.View, tab.Host);
                }
                if (tab.View != null) tab.View.SetActive(tab.Name == name);
            }
            return _tabs.Find(t => t.Name == name)?.View;
        }

        /// <summary>
        /// Stand-in only: hides the screen, as leaving it does.
        /// </summary>
        public void Close()
        {
            if (_screen != null) _screen.SetActive(false);
        }

        private class Tab
        {
            public readonly string Name;
            public readonly string Resource;
            public readonly object Host;
            public GameObject View;

            public Tab(string name, string resource, object host)
            {
                Name = name;
                Resource = resource;
                Host = host;
            }
        }
    }
}
