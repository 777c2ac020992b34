// The host's part, as BepInEx and Unity play it in the game: BepInEx adds the ValtaVio component to its
// manager GameObject (Awake binds the options and applies the patches), the game makes the local player
// and the camera, then each argument plays one frame: F10 presses F10, a number N clicks the N-th option.
using HarmonyLib;
using UnityEngine;

// AddComponent runs Awake at once, so the options are bound and the patches applied before the
// listing below.
var plugin = new GameObject().AddComponent<ValtaVio.ValtaVio>();
Console.WriteLine("Config file: " + Path.GetFullPath(plugin.Config.ConfigFilePath));
var patched = Harmony.GetAllPatchedMethods().ToList();
Console.WriteLine($"Harmony patched {patched.Count} game methods:");
foreach (var method in patched)
    Console.WriteLine($"  {method.DeclaringType.Name}.{method.Name}({string.Join(", ", method.GetParameters().Select(p => p.ParameterType.Name))})");

var player = new GameObject();
var controller = player.AddComponent<PlayerController>();
Player.m_localPlayer = player.AddComponent<Player>();
new GameObject().AddComponent<GameCamera>();
foreach (string arg in args)
{
    if (arg == "F10")
        PlayerLoop.Frame(-1, KeyCode.F10);
    else
        PlayerLoop.Frame(int.Parse(arg));
    Console.WriteLine($"Frame {arg}: cursor {Cursor.lockState}, visible {Cursor.visible}; camera enabled {GameCamera.instance.enabled}, controller enabled {controller.enabled}");
    var drawn = PlayerLoop.Drawn.Where(text => text != "").ToList();
    if (drawn.Count > 0)
        Console.WriteLine("  " + drawn[0]);
    // Pairs follow the title: a button's state, then its label. i / 2 numbers them from 0, so i =
    // 3 is option 1, the number to pass.
    for (int i = 1; i + 1 < drawn.Count; i += 2)
        Console.WriteLine($"  {i / 2,2} {drawn[i]} {drawn[i + 1]}");
}
