/*
 * Adds on/off switches for many of the game's per-frame routines and uses Harmony patches to skip
 * or replace those routines when a switch is on. Awake binds the switches in the BepInEx config
 * and gathers them into one list. An in-game menu, opened with F10, draws that list and toggles
 * the switches. Awake then applies all patches nested in this class. Most patches read their
 * switch's value on each call, so a change made in the menu applies at once without re-patching.
 * One patch takes over the piece-wear updater and runs its work from a coroutine on the plugin
 * instance, so that instance must be stored before patching starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BepInEx;
using HarmonyLib;
using BepInEx.Configuration;
using System.Reflection.Emit;
using System.Linq;

namespace ValtaVio
{
    /// <summary>
    /// BepInEx identifies the plugin by the GUID "ValtaVio" and names the config file that Awake
    /// binds into after it.
    /// </summary>
    [BepInPlugin("ValtaVio", "ValtaVio", "4.0.0")]
    public class ValtaVio : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake. The nested patch classes are static and have no MonoBehaviour of their
        /// own, so WearNTearUpdaterOptimize starts its coroutine on this instance.
        /// </summary>
        static ValtaVio _instance;

        /// <summary>
        /// PatchAll in Awake uses this Harmony id to apply every [HarmonyPatch] class nested below.
        /// </summary>
        Harmony harmony = new Harmony("ValtaVio");
        /// <summary>
        /// F10 in Update flips this flag. OnGUI returns at once while it is false.
        /// </summary>
        static bool _shouldDisplayMenu;
        static Rect menu;

        static ConfigEntry<bool> RemoveWaterMechanics;
        static ConfigEntry<bool> RemoveGrass;
        static ConfigEntry<bool> RemoveFish;
        static ConfigEntry<bool> RemoveBirds;
        static ConfigEntry<bool> RemoveSmokeEmitters;
        static ConfigEntry<bool> RemoveRagdoll;
        static ConfigEntry<bool> RemoveInstanceRendering;
        static ConfigEntry<bool> RemoveStaticPhysics;
        static ConfigEntry<bool> RemoveFloating;
        static ConfigEntry<bool> RemoveWindmillMechanics;
        static ConfigEntry<bool> OptimizePieceObjects;
        static ConfigEntry<bool> OptimizeNET;
        static ConfigEntry<bool> RemoveFootstep;
        static ConfigEntry<bool> RemoveReflections;
        static ConfigEntry<bool> RemoveHuginRaven;
        static ConfigEntry<bool> RemoveTailMechanics;
        static ConfigEntry<bool> RemoveLightFlickering;
        static ConfigEntry<bool> RemoveAllParticleEffects;
        static ConfigEntry<bool> RemoveWeatherEffects;
        static ConfigEntry<bool> RemoveWeaponTrail;
        static ConfigEntry<bool> RemoveWindUpdate;
        /// <summary>
        /// DrawMenuWindow draws one row per entry, in the order the entries are added in Awake.
        /// </summary>
        static List<ConfigEntry<bool>> configs = new List<ConfigEntry<bool>>();
        GUIStyle button;
        GUIStyle text;

        private void Awake()
        {
            // BepInEx stores these keys under the "Options" section. Several keys differ from
            // their field names, such as RemoveGrassRendering and RemoveInstanceRenderer. Renaming
            // a key resets its saved value to the default of true. The description string also
            // serves as the row label in the menu.
            RemoveWaterMechanics = Config.Bind<bool>("Options", "RemoveWaterMechanics", true, "Removes water wave calculation + other water related stuff (VERY HEAVY)");
            RemoveGrass = Config.Bind<bool>("Options", "RemoveGrassRendering", true, "Removes grass render (HEAVY)");
            RemoveFish = Config.Bind<bool>("Options", "RemoveFish", true, "Removes fish. (Fish update/move mechanics are kinda heavy too)");
            RemoveBirds = Config.Bind<bool>("Options", "RemoveBirds", true, "Removes birds. (Birds update/move mechanics are kinda heavy too)");
            RemoveSmokeEmitters = Config.Bind<bool>("Options", "RemoveSmokeEmitters", true, "Removes smoke from fireplaces / distance smoke renderer / random smoke emitters mechanics (VERY HEAVY)");
            RemoveRagdoll = Config.Bind<bool>("Options", "RemoveRagdoll", true, "Removes ragdoll mechanics (Not Heavy)");
            RemoveInstanceRendering = Config.Bind<bool>("Options", "RemoveInstanceRenderer", true, "Removes some additional rendering (Not Heavy)");
            RemoveStaticPhysics = Config.Bind<bool>("Options", "RemoveStaticPhysics", true, "Removes static physics mechanics (Heavy)");
            RemoveFloating = Config.Bind<bool>("Options", "RemoveFloating", true, "Removes floating on water mechanics (Heavy)");
            RemoveWindmillMechanics = Config.Bind<bool>("Options", "RemoveWindmillMechanics", true, "Removes windmill animation mechanics (Slight Heavy)");
            OptimizePieceObjects = Config.Bind<bool>("Options", "OptimizePieceObjects", true, "Optimize piece (buildings) mechanics (VERY HEAVY)");
            OptimizeNET = Config.Bind<bool>("Options", "OptimizeNET", true, "Optimize NET stuff. Most of multiplayer mechanics working even when you're alone. (Slight Heavy)");
            RemoveFootstep = Config.Bind<bool>("Options", "RemoveFootstep", true, "Removes footstep effects (Slight heavy)");
            RemoveReflections = Config.Bind<bool>("Options", "RemoveReflections", true, "Remove light/water reflections (Heavy)");
            RemoveHuginRaven= Config.Bind<bool>("Options", "RemoveHuginRaven", true, "Remove Hugin Raven mechanics (Slight Heavy)");
            RemoveTailMechanics = Config.Bind<bool>("Options", "RemoveTailMechanics", true, "Remove creatures tail moving mechanics (Not heavy)");
            RemoveLightFlickering = Config.Bind<bool>("Options", "RemoveLightFlickering", true, "Remove light flickering mechanic (Heavy)");
            RemoveAllParticleEffects = Config.Bind<bool>("Options", "RemoveAllObjectsParticleEffectsOnInit", true, "Remove All Objects particle effect on first init (VERY HEAVY)");
            RemoveWeatherEffects = Config.Bind<bool>("Options", "RemoveWeatherEffects", true, "Remove Weather Particle Effects (VERY HEAVY, especially WindStorm)");
            RemoveWeaponTrail = Config.Bind<bool>("Options", "RemoveWeaponTrailEffect", true, "Remove weapon trail effect on attack (Slight heavy)");
            RemoveWindUpdate = Config.Bind<bool>("Options", "RemoveGlobalWindUpdate", true, "Remove global wind update (VERY HEAVY). Wind update will work only when you staying on boat");

            // The menu reads only this list, so a new switch must be added here as well as bound
            // before it appears in the menu.
            configs.Add(RemoveWaterMechanics);
            configs.Add(RemoveGrass);
            configs.Add(RemoveFish);
            configs.Add(RemoveBirds);
            configs.Add(RemoveSmokeEmitters);
            configs.Add(RemoveRagdoll);
            configs.Add(RemoveInstanceRendering);
            configs.Add(RemoveStaticPhysics);
            configs.Add(RemoveFloating);
            configs.Add(RemoveWindmillMechanics);
            configs.Add(OptimizePieceObjects);
            configs.Add(OptimizeNET);
            configs.Add(RemoveFootstep);
            configs.Add(RemoveReflections);
            configs.Add(RemoveHuginRaven);
            configs.Add(RemoveTailMechanics);
            configs.Add(RemoveLightFlickering);
            configs.Add(RemoveAllParticleEffects);
            configs.Add(RemoveWeatherEffects);
            configs.Add(RemoveWeaponTrail);
            configs.Add(RemoveWindUpdate);

            // These two steps come after binding. Patched methods read the static entries when
            // they run, and WearNTearUpdaterOptimize needs _instance to start its coroutine.
            _instance = this;
            harmony.PatchAll();

        }
        /// <summary>
        /// WearNTearUpdaterOptimize starts this loop in place of the game's wear updater. Each pass
        /// fetches the instance list, calls UpdateWear on one batch per frame, then waits half a
        /// second. With OptimizePieceObjects on, a batch is 5 pieces, so 120 pieces take 24 frames
        /// per pass. With it off, a batch is 50 pieces, so the same 120 take 3 frames.
        /// </summary>
        static IEnumerator WearNTearUpdateCoroutine()
        {
            while (true)
            {
                List<WearNTear> cache = WearNTear.GetAllInstaces();
                int i = 0;
                // The batch size is read once per pass, so toggling the switch mid-pass takes
                // effect on the next pass.
                int iterations = OptimizePieceObjects.Value ? 5 : 50;
                while (i < cache.Count)
                {
                    for (int j = 0; j < iterations; j++)
                    {
                        // Count is checked before every step, so a list that has shrunk between
                        // frames ends the batch, and the outer condition then ends the pass.
                        if (cache.Count <= 0 || i >= cache.Count)
                            break;


                        // While OptimizePieceObjects is on, WearNTearOptimize intercepts this call
                        // and runs its reduced check instead of the game's wear logic.
                        cache[i].UpdateWear();

                        i++;
                    }

                    // Yielding here spreads one pass across several frames instead of updating
                    // every piece at once.
                    yield return null;
                }

                yield return new WaitForSeconds(0.5f);
            }


        }
        /// <summary>
        /// Opening the menu frees the mouse and disables the camera and the player's controller,
        /// and closing it reverses both. This needs GameCamera.instance and a local player to
        /// exist; Update calls it only when a local player exists.
        /// </summary>
        public static void ShowCursor(bool flag)
        {
            if (flag)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                GameCamera.instance.enabled = false;
                Player.m_localPlayer.GetComponent<PlayerController>().enabled = false;
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                GameCamera.instance.enabled = true;
                Player.m_localPlayer.GetComponent<PlayerController>().enabled = true;

            }

        }

        private void OnGUI()
        {
            if (!_shouldDisplayMenu)
                return;

            // The styles are rebuilt from the current skin on every OnGUI call, because GUI.skin
            // can only be read inside OnGUI.
            button = new GUIStyle(GUI.skin.button);
            button.fontSize = 30;
            button.alignment = TextAnchor.MiddleCenter;
            button.fixedHeight = 100;
            button.fixedWidth = 180;
            text = new GUIStyle(GUI.skin.label);
            text.alignment = TextAnchor.MiddleLeft;
            text.fontSize = 30;
            GUI.backgroundColor = Color.black;
            // The rectangle is centred at half the screen size. On a 1920x1080 screen it starts at
            // (480, 270) and is 960 by 540. It is recomputed every call, so it follows resolution
            // changes.
            menu = new Rect(Screen.width / 4f, Screen.height / 4f, Screen.width / 2f, Screen.height / 2f);
            // DrawMenuWindow fills this window. It uses the button and text styles just set above.
            GUI.Window(4312245, menu, DrawMenuWindow, "ValtaVio options");

            GUI.Window(431224533, menu, DrawEmptyWindow, "");
            GUI.Window(431224522, menu, DrawEmptyWindow, "");
            GUI.Window(431224511, menu, DrawEmptyWindow, "");
        }
        static int PREVSECTOR = 0;
        static bool CANUPDATE = true;
        static int CheckFrame = 0;
        private void DrawEmptyWindow(int id)
        {

        }

        Vector2 scrollPos;
        /// <summary>
        /// Each row pairs a state button with the entry's description. A click flips the value and
        /// saves the config file at once, and patches see the new value on their next call.
        /// </summary>
        private void DrawMenuWindow(int id)
        {
            // scrollPos is a field, so the scroll offset survives between frames. The vertical
            // scrollbar stays visible even when the list fits.
            scrollPos = GUILayout.BeginScrollView(scrollPos, false, true);
            GUILayout.BeginVertical();
            foreach (var item in configs)
            {
                GUILayout.BeginHorizontal();
                // Unity rich-text tags colour the label green for enabled and red for disabled.
                if (GUILayout.Button(item.Value ? "<color=green><b>ENABLED</b></color>" : "<color=red><b>DISABLED</b></color>", button))
                {
                    item.Value = !item.Value;
                    Config.Save();
                }
                GUILayout.Label(item.Description.Description, text);
                GUILayout.EndHorizontal();


            }
            GUILayout.EndVertical();
            GUILayout.EndScrollView();

        }

        private void Update()
        {
            // The menu flag toggles even without a local player. In that case the cursor and the
            // controls are left untouched.
            if (Input.GetKeyDown(KeyCode.F10))
            {
                _shouldDisplayMenu = !_shouldDisplayMenu;
                if (Player.m_localPlayer)
                {
                    ShowCursor(_shouldDisplayMenu);
                }
            }
        }








        /// <summary>
        /// While RemoveWaterMechanics is on, this replaces WaterVolume.Update. No waves are
        /// computed, and each tracked interactable with a live transform gets a flat liquid level
        /// of 30 from this volume. Returning false makes Harmony skip the original method;
        /// returning true runs it unchanged.
        /// </summary>
        [HarmonyPatch(typeof(WaterVolume), "Update")]
        static class WaterVolumeUpdatePatch
        {
            static bool Prefix(WaterVolume __instance)
            {
                if (!RemoveWaterMechanics.Value)
                    return true;
                // With nothing in the water, the whole update is skipped.
                if (__instance.m_inWater.Count == 0)
                    return false;
                IWaterInteractable removeIt = null;
                foreach (var item in __instance.m_inWater)
                {
                    if (item.GetTransform() != null)
                    {
                        item.SetLiquidLevel(30f, LiquidType.Water, __instance);
                    }
                    else
                    {
                        // Removing from m_inWater inside the foreach would throw because the
                        // collection changed, so the entry is held and removed after the loop.
                        // Only the last entry found with a missing transform is held.
                        removeIt = item;
                    }
                }
                if (removeIt != null)
                {
                    __instance.m_inWater.Remove(removeIt);
                }
                return false;
            }
        }
        [HarmonyPatch(typeof(WaterTrigger), "Update")]
        static class WaterTriggerUpdatePatch
        {
            /// <summary>
            /// This bool prefix, like the others below, returns false while its switch is on, and
            /// Harmony then skips the original method for that call.
            /// </summary>
            static bool Prefix()
            {
                return !RemoveWaterMechanics.Value;
            }
        }
        [HarmonyPatch(typeof(ClutterSystem), "LateUpdate")]
        static class ClutterSystemLateUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveGrass.Value;
            }
        }
        [HarmonyPatch(typeof(Fish), "FixedUpdate")]
        static class FishFixedUpdatePatch
        {
            /// <summary>
            /// After each FixedUpdate, the fish is destroyed through ZNetScene, but only when its
            /// view is valid and has an owner.
            /// </summary>
            static void Postfix(Fish __instance)
            {
                if (RemoveFish.Value && __instance.m_nview.IsValid() && __instance.m_nview.HasOwner())
                {
                    ZNetScene.instance.Destroy(__instance.gameObject);
                }
            }
        }
        [HarmonyPatch(typeof(SmokeSpawner), "Update")]
        static class SmokeSpawnerUpdatePatch
        {
            /// <summary>
            /// SmokeSpawner, MistEmitter and DistantFogEmitter all read the same
            /// RemoveSmokeEmitters switch.
            /// </summary>
            static bool Prefix()
            {
                return !RemoveSmokeEmitters.Value;
            }
        }
        [HarmonyPatch(typeof(Ragdoll), "FixedUpdate")]
        static class RagdollFixedUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveRagdoll.Value;
            }
        }
        [HarmonyPatch(typeof(RandomFlyingBird), "FixedUpdate")]
        static class RandomFlyingBirdFixedUpdatePatch
        {
            /// <summary>
            /// Birds are removed the same way as fish: after FixedUpdate, through ZNetScene, and
            /// only for a valid view with an owner.
            /// </summary>
            static void Postfix(RandomFlyingBird __instance)
            {
                if (RemoveBirds.Value && __instance.m_nview.IsValid() && __instance.m_nview.HasOwner())
                {
                    ZNetScene.instance.Destroy(__instance.gameObject);
                }
            }
        }
        [HarmonyPatch(typeof(InstanceRenderer), "Update")]
        static class InstanceRendererUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveInstanceRendering.Value;
            }
        }
        [HarmonyPatch(typeof(StaticPhysics), "SUpdate")]
        static class StaticPhysicsSUpdatePatch
        {
            /// <summary>
            /// Only the SUpdate method of StaticPhysics is skipped.
            /// </summary>
            static bool Prefix()
            {
                return !RemoveStaticPhysics.Value;
            }
        }
        [HarmonyPatch(typeof(Floating), "FixedUpdate")]
        static class FloatingFixedUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveFloating.Value;
            }
        }
        [HarmonyPatch(typeof(FootStep), "Update")]
        static class FootStepUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveFootstep.Value;
            }
        }
        [HarmonyPatch(typeof(ReflectionUpdate), "Update")]
        static class ReflectionUpdateUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveReflections.Value;
            }
        }
        [HarmonyPatch(typeof(Windmill), "Update")]
        static class WindmillUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveWindmillMechanics.Value;
            }
        }
        [HarmonyPatch(typeof(Raven), "Update")]
        static class RavenUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveHuginRaven.Value;
            }
        }
        [HarmonyPatch(typeof(MistEmitter), "Update")]
        static class MistEmitterUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveSmokeEmitters.Value;
            }
        }
        [HarmonyPatch(typeof(Tail), "LateUpdate")]
        static class TailLateUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveTailMechanics.Value;
            }
        }
        [HarmonyPatch(typeof(WearNTear), "UpdateVisual")]
        static class WearNTearUpdateVisualPatch
        {
            /// <summary>
            /// This skips only the visual wear update. The wear check itself goes to
            /// WearNTearOptimize.
            /// </summary>
            static bool Prefix()
            {
                return !OptimizePieceObjects.Value;
            }
        }
        [HarmonyPatch(typeof(LightFlicker), "Update")]
        static class LightFlickerUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveLightFlickering.Value;
            }
        }
        [HarmonyPatch(typeof(ParticleDecal), "OnParticleCollision")]
        static class ParticleDecalOnParticleCollisionPatch
        {
            /// <summary>
            /// Particle decals stop reacting to particle collisions while RemoveAllParticleEffects
            /// is on.
            /// </summary>
            static bool Prefix()
            {
                return !RemoveAllParticleEffects.Value;
            }
        }
        [HarmonyPatch(typeof(Thunder), "Update")]
        static class ThunderUpdatePatch
        {
            /// <summary>
            /// Only Thunder.Update is skipped here. The weather particle systems themselves are
            /// switched off once by EnvManAwakePatch.
            /// </summary>
            static bool Prefix()
            {
                return !RemoveWeatherEffects.Value;
            }
        }
        [HarmonyPatch(typeof(EnvMan), "UpdateWind")]
        static class EnvManUpdateWindPatch
        {
            /// <summary>
            /// While RemoveWindUpdate is on, wind updates only while the local player stands on a
            /// ship. With no local player the expression is null, so the update is skipped.
            /// </summary>
            static bool Prefix()
            {
                if (RemoveWindUpdate.Value)
                {
                    Player player = Player.m_localPlayer;
                    return (player != null ? player.GetStandingOnShip() : null) != null;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(DistantFogEmitter), "Update")]
        static class DistantFogEmitterUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveSmokeEmitters.Value;
            }
        }
        [HarmonyPatch(typeof(EnvMan), "Awake")]
        static class EnvManAwakePatch
        {
            /// <summary>
            /// After EnvMan.Awake, this deactivates particle objects in every environment's
            /// m_psystems list. A listed object is turned off if it carries a ParticleSystem, and
            /// so is each object beneath it that holds one; GetComponentsInChildren includes the
            /// object itself. It runs once per EnvMan.Awake, so toggling the switch later has no
            /// effect until a new EnvMan wakes.
            /// </summary>
            static void Postfix(EnvMan __instance)
            {
                if (RemoveWeatherEffects.Value)
                foreach (var item in __instance.m_environments)
                {
                    foreach (var item2 in item.m_psystems)
                    {
                        if (item2.GetComponent<ParticleSystem>())
                        {
                            item2.SetActive(false);
                        }
                        foreach (var item3 in item2.GetComponentsInChildren<ParticleSystem>())
                        {
                            item3.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(MeleeWeaponTrail), "FixedUpdate")]
        static class MeleeWeaponTrailFixedUpdatePatch
        {
            static bool Prefix()
            {
                return !RemoveWeaponTrail.Value;
            }
        }

        [HarmonyPatch(typeof(WearNTearUpdater), "Awake")]
        static class WearNTearUpdaterOptimize
        {
            /// <summary>
            /// This skips the game's WearNTearUpdater.Awake and runs WearNTearUpdateCoroutine
            /// instead. StopAllCoroutines first ends a loop started by an earlier Awake, so only
            /// one pass loop runs on the plugin at a time.
            /// </summary>
            static bool Prefix()
            {             
                _instance.StopAllCoroutines();
                _instance.StartCoroutine(WearNTearUpdateCoroutine());
                return false;
            }


        }
        [HarmonyPatch(typeof(ZNetView), "Awake")]
        static class RemoveParticles
        {
            /// <summary>
            /// Each ZNetView that wakes has every object holding a ParticleSystem beneath it
            /// deactivated. This covers networked objects as they enter the scene.
            /// </summary>
            static void Postfix(ZNetView __instance)
            {
                if (RemoveAllParticleEffects.Value)
                    foreach (var item in __instance.GetComponentsInChildren<ParticleSystem>())
                    {
                        item.gameObject.SetActive(false);
                    }
            }
        }
        [HarmonyPatch(typeof(UnityEngine.Object), nameof(UnityEngine.Object.Instantiate), new System.Type[]
{
                typeof(UnityEngine.Object),
                typeof(Vector3),
                typeof(Quaternion)
})]
        static class RemoveInstantiatedParticles
        {
            // This handles objects created through the Instantiate(Object, Vector3, Quaternion)
            // overload. The overload returns any Object, so only GameObject results are searched
            // for particle systems.
            static void Postfix(UnityEngine.Object __result)
            {
                if (RemoveAllParticleEffects.Value)
                    if (__result is GameObject game)
                        foreach (var item in game.GetComponentsInChildren<ParticleSystem>())
                        {
                            item.gameObject.SetActive(false);
                        }
            }
            
        }




        [HarmonyPatch(typeof(UnityEngine.Object), nameof(UnityEngine.Object.Instantiate), new System.Type[]
{
                typeof(UnityEngine.Object),
                typeof(Vector3),
                typeof(Quaternion),
                typeof(Transform)
})]
        static class RemoveInstantiatedParentedParticles
        {
            // This is the same particle removal for the overload that also takes a parent
            // Transform.
            static void Postfix(UnityEngine.Object __result)
            {
                if (RemoveAllParticleEffects.Value)
                    if (__result is GameObject game)
                        foreach (var item in game.GetComponentsInChildren<ParticleSystem>())
                        {
                            item.gameObject.SetActive(false);
                        }
            }
        }
        [HarmonyPatch(typeof(Fireplace), "UpdateState")]
        static class FireplaceOptimize
        {
            /// <summary>
            /// While the switch is on, this replaces UpdateState. Fire visuals follow only the fuel
            /// value stored in the ZDO: a fuel of 0.5 turns them on and 0 turns them off. The high
            /// and low objects are set only when both of them exist.
            /// </summary>
            static bool Prefix(Fireplace __instance)
            {
                if (RemoveWaterMechanics.Value)
                {
                    bool flag = __instance.m_nview.GetZDO().GetFloat("fuel", 0f) > 0;

                    if (flag)
                    {
                        __instance.m_enabledObject.SetActive(true);
                    } else
                    {
                        __instance.m_enabledObject.SetActive(false);
                    }
                    if (__instance.m_enabledObjectHigh != null && __instance.m_enabledObjectLow != null)
                    {
                        __instance.m_enabledObjectHigh.SetActive(flag);
                        __instance.m_enabledObjectLow.SetActive(flag);
                    }
                    return false;
                }
                return true;
            }
        }




        [HarmonyPatch(typeof(ZSyncAnimation), "FixedUpdate")]
        static class AnimationSyncOptimize
        {
            static bool Prefix()
            {
                // While OptimizeNET is on, animation sync runs only when Player.m_players holds
                // more than one player; with one or none it is skipped.
                return !OptimizeNET.Value || Player.m_players.Count > 1;
            }
        }
        [HarmonyPatch(typeof(ZSyncTransform), "FixedUpdate")]
        static class TransformSyncOptimize
        {
            static bool Prefix()
            {
                // Transform sync in FixedUpdate uses the same player-count rule as the animation
                // sync above.
                return !OptimizeNET.Value || Player.m_players.Count > 1;
            }
        }
        [HarmonyPatch(typeof(ZSyncTransform), "LateUpdate")]
        static class TransformLateSyncOptimize
        {
            static bool Prefix(ZSyncTransform __instance)
            {
                // In solo play this replaces LateUpdate. The ZDO receives the current position and
                // velocity. For characters, it also receives the parent, joint and relative
                // position when the character is attached to something; otherwise the parent is
                // cleared to ZDOID.None and the joint name to an empty string.
                if (OptimizeNET.Value && Player.m_players.Count <= 1)
                {
                    ZDO zDO = __instance.m_nview.GetZDO();
                    if (__instance.m_syncPosition)
                    {
                        zDO.SetPosition(__instance.GetPosition());
                        zDO.Set(ZSyncTransform.m_velHash, __instance.GetVelocity());
                        if (__instance.m_characterParentSync)
                        {
                            ZDOID zdoid;
                            string jointName;
                            Vector3 vector;
                            Vector3 vector2;
                            if (__instance.m_character.GetRelativePosition(out zdoid, out jointName, out vector, out vector2))
                            {
                                zDO.Set(ZSyncTransform.m_parentIDHash, zdoid);
                                zDO.Set(ZSyncTransform.m_attachJointHash, jointName);
                                zDO.Set(ZSyncTransform.m_relPosHash, vector);
                                zDO.Set(ZSyncTransform.m_velHash, vector2);
                            }
                            else
                            {
                                zDO.Set(ZSyncTransform.m_parentIDHash, ZDOID.None);
                                zDO.Set(ZSyncTransform.m_attachJointHash, "");
                            }
                        }
                    }
                    // hasChanged is reset so that the next frame's change tracking starts from
                    // this sync.
                    __instance.transform.hasChanged = false;
                    return false;
                }
                return true;

            }
        }
        [HarmonyPatch(typeof(WearNTear), "UpdateWear")]
        static class WearNTearOptimize
        {
            /// <summary>
            /// While OptimizePieceObjects is on, only the no-support check remains. An owned,
            /// updatable piece that has lost support and may be removed takes damage equal to its
            /// whole m_health. For example, m_health 400 gives num 100 and damage 100/100*400 =
            /// 400. Pieces that fail CanBeRemoved take no damage.
            /// </summary>
            static bool Prefix(WearNTear __instance)
            {
                if (OptimizePieceObjects.Value)
                {
                    if (__instance.m_nview.IsValid() && __instance.m_nview.IsOwner() && __instance.ShouldUpdate())
                    {
                        float num = 0f;
                        if (__instance.m_noSupportWear)
                        {
                            __instance.UpdateSupport();
                            if (!__instance.HaveSupport())
                            {
                                num = 100;
                            }
                        }
                        if (num > 0f && !__instance.CanBeRemoved())
                        {
                            num = 0f;
                        }
                        if (num > 0f)
                        {
                            float damage = num / 100f * __instance.m_health;
                            __instance.ApplyDamage(damage);
                        }
                    }
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Windmill), "GetPowerOutput")]
        static class FixWindmillPower
        {
            /// <summary>
            /// While RemoveWindmillMechanics is on, the reported power output is fixed at 0.2, so
            /// windmills still give output while their Update is skipped.
            /// </summary>
            static void Postfix(ref float __result)
            {
                if (RemoveWindmillMechanics.Value)
                {
                    __result = 0.2f;
                }
            }
        }
    }
}
