// Stand-in for BSML's BeatSaberMarkupLanguage.Util namespace, which the mod imports without using its
// types, and for Utilities.GetResourceContent, which reads an embedded view.
using System.IO;
using System.Reflection;

namespace BeatSaberMarkupLanguage.Util
{
    internal static class NamespaceAnchor {}
}

namespace BeatSaberMarkupLanguage
{
    public static class Utilities
    {
        public static string GetResourceContent(Assembly assembly, string resource)
        {
            using var stream = assembly.GetManifestResourceStream(resource) ?? throw new FileNotFoundException("No embedded resource " + resource);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}
