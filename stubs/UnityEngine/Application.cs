// Stand-in for UnityEngine.Application: the frame-rate target is a plain value, and URLs the mod opens
// are recorded instead of opening a browser.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        private static readonly List<string> Opened = new List<string>();

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Stand-in only: the URLs OpenURL was given, in order.
        /// </summary>
        public static IReadOnlyList<string> OpenedURLs => Opened;

        public static void OpenURL(string url) => Opened.Add(url);
    }
}
