using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

// Loads the plug-in once for the whole run, as BepInEx does, with RemoveFish saved as false beforehand,
// then adds a postfix to every patched game method that records whether the original ran.
public class Host
{
    public const string ConfigPath = "BepInEx/config/ValtaVio.cfg";
    public static readonly List<(string Method, bool Ran)> Calls = new List<(string, bool)>();
    public readonly string SavedAtLoad;

    public Host()
    {
        Directory.CreateDirectory("BepInEx/config");
        // RemoveFish is saved as false before loading, so the tests can see a saved value win over
        // its default.
        File.WriteAllText(ConfigPath, "[Options]\nRemoveFish = false\n");
        new GameObject().AddComponent<ValtaVio.ValtaVio>();
        SavedAtLoad = File.ReadAllText(ConfigPath);
        foreach (var method in Harmony.GetAllPatchedMethods().ToList())
            new Harmony("tests").Patch(method, postfix: new HarmonyMethod(typeof(Host), nameof(Record)));
    }

    /// <summary>
    /// Harmony runs this postfix even when a prefix skipped the original, and __runOriginal is then
    /// false.
    /// </summary>
    static void Record(MethodBase __originalMethod, bool __runOriginal) => Calls.Add((__originalMethod.DeclaringType.Name + "." + __originalMethod.Name, __runOriginal));

    // Sets an option by the name of its field in ValtaVio.
    public static void Set(string option, bool value) =>
        ((ConfigEntry<bool>)typeof(ValtaVio.ValtaVio).GetField(option, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Value = value;

    // Whether the original game method ran when play (one frame by default) called it.
    public static bool Ran(string method, Action play = null)
    {
        Calls.Clear();
        (play ?? (() => PlayerLoop.Frame()))();
        // This throws when play never called the method, which fails the test.
        return Calls.Last(call => call.Method == method).Ran;
    }
}
