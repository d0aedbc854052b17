// The start: plays the host's part. It points the game's UserData folder at a folder (the first
// argument, or ./UserData), loads BelbeVo.dll the way the mod loader does, runs a few frames and quits.
using System;
using System.IO;
using System.Reflection;
using IPA.Loader;
using IPA.Utilities;
using UnityEngine;

internal static class Program
{
    private static int Main(string[] args)
    {
        UnityGame.UserDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "UserData");
        Directory.CreateDirectory(UnityGame.UserDataPath);
        Console.WriteLine("UserData: " + UnityGame.UserDataPath);

        var plugin = PluginLoader.Start(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BelbeVo.dll")));
        EngineLoop.RunFrames(3);
        plugin.Exit();

        Console.WriteLine(EngineLoop.Exceptions.Count == 0 ? "Done." : $"Done with {EngineLoop.Exceptions.Count} exception(s).");
        return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
    }
}
