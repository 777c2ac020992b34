/*
 * Tests that drive the plug-in through the engine and game classes: each test builds GameObjects
 * with New, turns options on or off through Host.Set, then plays frames or calls game methods. It
 * then checks the game state, or uses Host.Ran to see whether a patched original ran. All tests of
 * the class share the Host fixture, so the plug-in loads once and an option set by one test stays
 * set for the next, which is why tests set the options they rely on. Dispose destroys what New
 * made and resets the static game lists.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;
using static Host;
using Object = UnityEngine.Object;

public class ValtaVioTests : IClassFixture<Host>, IDisposable
{
    readonly Host host;
    /// <summary>
    /// Every GameObject built through New; Dispose destroys them, so the next Frame drops their
    /// behaviours from the shared loop.
    /// </summary>
    readonly List<GameObject> made = new List<GameObject>();

    public ValtaVioTests(Host host)
    {
        this.host = host;
    }

    /// <summary>
    /// When a ZDO is given, the ZNetView holding it is added before any other component, so Awake
    /// methods that look up ZNetView (Fireplace, Fish, WearNTear, ZSyncTransform) find it.
    /// </summary>
    GameObject New(ZDO zdo = null)
    {
        var gameObject = new GameObject();
        if (zdo != null)
            gameObject.AddComponent<ZNetView>().m_zdo = zdo;
        made.Add(gameObject);
        return gameObject;
    }

    /// <summary>
    /// The ParticleSystem sits on a child, not on the root, so a check on it shows whether particle
    /// objects found below a root are switched off.
    /// </summary>
    static GameObject ParticleChild(GameObject root)
    {
        var child = new GameObject();
        child.transform.parent = root.transform;
        child.AddComponent<ParticleSystem>();
        return child;
    }

    public void Dispose()
    {
        made.ForEach(Object.Destroy);
        // The local player and the player list are static and change what the wind and
        // transform-sync tests expect, so they are reset here.
        Player.m_localPlayer = null;
        Player.m_players.Clear();
        // Each WearNTear's Awake adds itself to this static list, so without clearing it the next
        // test's piece updater would also walk this test's pieces.
        WearNTear.GetAllInstaces().Clear();
    }

    [Fact]
    public void LoadBindsTheOptionsKeepsASavedValueAndPatchesTheGame()
    {
        Assert.StartsWith("[Options]", host.SavedAtLoad);
        // 21 options each write one description line, and at load all but RemoveFish hold true,
        // which gives 20 ' = True' occurrences.
        Assert.Equal(21, host.SavedAtLoad.Split('\n').Count(line => line.StartsWith("## ")));
        Assert.Equal(20, host.SavedAtLoad.Split(" = True").Length - 1);
        // Host saved RemoveFish as lowercase false; Bind parsed it with Convert.ChangeType, and
        // Save wrote it back as Convert.ToString gives it, False.
        Assert.Contains("## Removes fish. (Fish update/move mechanics are kinda heavy too)\nRemoveFish = False\n", host.SavedAtLoad);
        // Only patches made under the Harmony id ValtaVio are counted, not the recording postfixes
        // that Host adds under its own id; both Instantiate overloads are among the 34.
        var patched = new Harmony("ValtaVio").GetPatchedMethods().ToList();
        Assert.Equal(34, patched.Count);
        Assert.Equal(2, patched.Count(method => method.Name == "Instantiate"));
    }

    [Fact]
    public void F10OpensTheMenuAClickFlipsAndSavesAnOptionAndF10Closes()
    {
        var player = New();
        var controller = player.AddComponent<PlayerController>();
        Player.m_localPlayer = player.AddComponent<Player>();
        var camera = New().AddComponent<GameCamera>();
        // RemoveGrass is set on so that the second option's status is known to read ENABLED before
        // the click.
        Set("RemoveGrass", true);
        (Cursor.visible, Cursor.lockState) = (false, CursorLockMode.Locked);
        PlayerLoop.Frame(-1, KeyCode.F10);
        Assert.Equal("ValtaVio options", PlayerLoop.Drawn[0]);
        Assert.Equal(21, PlayerLoop.Drawn.Count(text => text.EndsWith("ABLED</b></color>")));
        // Drawn[0] is the window title, and each option then adds its status and its description,
        // so Drawn[3] and Drawn[4] belong to the second option.
        Assert.Equal(new[] { "<color=green><b>ENABLED</b></color>", "Removes grass render (HEAVY)" }, PlayerLoop.Drawn.Skip(3).Take(2));
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None && !camera.enabled && !controller.enabled);
        // Buttons count from 0, so click 1 hits the second status button, RemoveGrass; its config
        // key is RemoveGrassRendering, and the file holds the new value right after this frame.
        PlayerLoop.Frame(1);
        Assert.Contains("RemoveGrassRendering = False", File.ReadAllText(ConfigPath));
        // In the clicked frame the button text was added to Drawn before the click was handled, so
        // Drawn still read ENABLED then; only this next frame shows DISABLED.
        PlayerLoop.Frame();
        Assert.Equal("<color=red><b>DISABLED</b></color>", PlayerLoop.Drawn[3]);
        // Closing restores the hidden, locked cursor set above and leaves the menu closed for the
        // tests after this one.
        PlayerLoop.Frame(-1, KeyCode.F10);
        Assert.Empty(PlayerLoop.Drawn);
        Assert.True(!Cursor.visible && Cursor.lockState == CursorLockMode.Locked && camera.enabled && controller.enabled);
    }

    [Fact]
    public void F10WithoutALocalPlayerOnlyTogglesTheMenu()
    {
        // Cursor.visible is static and may have been left true earlier; with it false, the test
        // shows the menu leaves the cursor alone while Player.m_localPlayer is null, as Dispose
        // leaves it.
        Cursor.visible = false;
        PlayerLoop.Frame(-1, KeyCode.F10);
        Assert.Equal("ValtaVio options", PlayerLoop.Drawn[0]);
        Assert.False(Cursor.visible);
        PlayerLoop.Frame(-1, KeyCode.F10);
        Assert.Empty(PlayerLoop.Drawn);
    }

    [Fact]
    public void WaterGivesEachObjectLevel30AndDropsADestroyedOne()
    {
        var volume = New().AddComponent<WaterVolume>();
        New().AddComponent<WaterTrigger>();
        Set("RemoveWaterMechanics", true);
        Assert.False(Ran("WaterVolume.Update"));
        var swimmer = New().AddComponent<Character>();
        var gone = New().AddComponent<Character>();
        volume.m_inWater.AddRange(new[] { swimmer, gone });
        // Destroy marks the character gone at once, and the asserts below expect the next frame to
        // drop it from m_inWater instead of giving it a level.
        Object.Destroy(gone.gameObject);
        // This is the first frame since the characters were added, so the asserts after it check
        // what that frame did to them.
        Assert.False(Ran("WaterTrigger.Update"));
        Assert.Equal((30f, LiquidType.Water, (Component)volume), (swimmer.m_liquidLevel, swimmer.m_liquidType, swimmer.m_liquid));
        Assert.Equal(new[] { swimmer }, volume.m_inWater);
        Set("RemoveWaterMechanics", false);
        Assert.True(Ran("WaterVolume.Update"));
        Assert.True(Ran("WaterTrigger.Update"));
    }

    [Fact]
    public void FireplaceShowsItsObjectsExactlyWhileFuelIsAboveZero()
    {
        // The ZDO keeps fuel under "fuel".GetHashCode(), the same key that ZDO.GetFloat looks up
        // by name.
        var fireplace = New(new ZDO()).AddComponent<Fireplace>();
        (fireplace.m_enabledObject, fireplace.m_enabledObjectHigh, fireplace.m_enabledObjectLow) = (New(), New(), New());
        Set("RemoveWaterMechanics", true);
        // Fireplace has no Update, so Ran is handed UpdateState itself to call instead of a frame;
        // with no fuel value yet, all three objects end up hidden.
        Assert.False(Ran("Fireplace.UpdateState", fireplace.UpdateState));
        Assert.False(fireplace.m_enabledObject.activeSelf || fireplace.m_enabledObjectHigh.activeSelf || fireplace.m_enabledObjectLow.activeSelf);
        fireplace.m_nview.GetZDO().Set("fuel".GetHashCode(), 0.5f);
        fireplace.UpdateState();
        Assert.True(fireplace.m_enabledObject.activeSelf && fireplace.m_enabledObjectHigh.activeSelf && fireplace.m_enabledObjectLow.activeSelf);
        fireplace.m_nview.GetZDO().Set("fuel".GetHashCode(), 0f);
        // A null m_enabledObjectLow must not stop UpdateState from handling the other objects.
        fireplace.m_enabledObjectLow = null;
        fireplace.UpdateState();
        Assert.False(fireplace.m_enabledObject.activeSelf);
        Assert.True(fireplace.m_enabledObjectHigh.activeSelf);
        Set("RemoveWaterMechanics", false);
        Assert.True(Ran("Fireplace.UpdateState", fireplace.UpdateState));
    }

    [Fact]
    public void FishAndBirdsWithAValidOwnedViewAreDestroyed()
    {
        // A ZNetScene is added first so that ZNetScene.instance is set before any frame.
        New().AddComponent<ZNetScene>();
        // Four objects: a view owned by session 2 (this session is 1), one owned by this session,
        // one with no owner (0), and a ZNetView without a ZDO, which IsValid rejects.
        GameObject[] Spawn()
        {
            var invalid = New();
            invalid.AddComponent<ZNetView>();
            return new[] { New(new ZDO { m_owner = 2 }), New(new ZDO { m_owner = 1 }), New(new ZDO()), invalid };
        }
        var fish = Spawn();
        var birds = Spawn();
        Array.ForEach(fish, gameObject => gameObject.AddComponent<Fish>());
        Array.ForEach(birds, gameObject => gameObject.AddComponent<RandomFlyingBird>());
        Set("RemoveFish", true);
        Set("RemoveBirds", true);
        PlayerLoop.Frame();
        // Casting to bool tells destroyed objects from live ones: with both options on, owners 2
        // and 1 are destroyed while the ownerless and invalid views stay, so any owner counts, not
        // only this session.
        Assert.Equal(new[] { false, false, true, true }, fish.Select(gameObject => (bool)gameObject));
        Assert.Equal(new[] { false, false, true, true }, birds.Select(gameObject => (bool)gameObject));
        Set("RemoveFish", false);
        Set("RemoveBirds", false);
        fish = Spawn();
        fish[0].AddComponent<Fish>();
        fish[1].AddComponent<RandomFlyingBird>();
        PlayerLoop.Frame();
        Assert.True(fish[0] && fish[1]);
    }

    [Fact]
    public void WindmillIsNotAnimatedAndGives02Power()
    {
        var windmill = New().AddComponent<Windmill>();
        Set("RemoveWindmillMechanics", true);
        Assert.False(Ran("Windmill.Update"));
        // GetPowerOutput returns m_power, 1, so the 0.2 seen here comes from the patch on it while
        // the option is on.
        Assert.Equal(0.2f, windmill.GetPowerOutput());
        Set("RemoveWindmillMechanics", false);
        Assert.True(Ran("Windmill.Update"));
        Assert.Equal(1f, windmill.GetPowerOutput());
    }

    [Fact]
    public void PieceUpdaterWalksFivePiecesAFrameAndWearsDownUnsupportedOnes()
    {
        WearNTear Piece(float support, bool removable)
        {
            var piece = New(new ZDO { m_owner = ZNetView.m_sessionID }).AddComponent<WearNTear>();
            (piece.m_support, piece.m_removable) = (support, removable);
            return piece;
        }
        // Twelve owned pieces: the first is unsupported and removable, the second supported, and
        // the third unsupported but not removable; the other nine are supported.
        var pieces = new[] { Piece(0f, true), Piece(1f, true), Piece(0f, false) }.Concat(Enumerable.Range(0, 9).Select(i => Piece(1f, true))).ToArray();
        int Walked(Action play)
        {
            Calls.Clear();
            play();
            return Calls.Count(call => call.Method == "WearNTear.UpdateWear");
        }
        Set("OptimizePieceObjects", true);
        // Adding the updater walks the first five pieces during its Awake, before any frame; in
        // that walk only the unsupported, removable piece loses its 1000 health.
        Assert.Equal(5, Walked(() => New().AddComponent<WearNTearUpdater>()));
        Assert.Equal(new[] { 0f, 1000f, 1000f }, pieces.Take(3).Select(piece => piece.m_health));
        // Frames go on five at a time over the twelve: after Awake took pieces 0–4, a frame takes
        // 5–9, then 10–11 (2), then a frame walks none, then a new pass takes five.
        Assert.Equal(new[] { 5, 2, 0, 5 }, new[] { 0, 1, 2, 3 }.Select(i => Walked(() => PlayerLoop.Frame())));
        // Calls still holds the last frame's records, and none of them ran its original,
        // UpdateWear included.
        Assert.DoesNotContain(Calls, call => call.Ran);
        Assert.False(Ran("WearNTear.UpdateVisual", pieces[0].UpdateVisual));
        Set("OptimizePieceObjects", false);
        // With the option off, a new updater's Awake calls UpdateWear for all 12 pieces at once,
        // and each call runs the original.
        Assert.Equal(12, Walked(() => New().AddComponent<WearNTearUpdater>()));
        Assert.All(Calls.Where(call => call.Method == "WearNTear.UpdateWear"), call => Assert.True(call.Ran));
        Assert.True(Ran("WearNTear.UpdateVisual", pieces[0].UpdateVisual));
    }

    [Fact]
    public void AloneTheTransformSyncWritesItsZdoWithTwoPlayersTheGameRuns()
    {
        // The ZNetView comes before Character and ZSyncTransform, so ZSyncTransform's Awake finds
        // both.
        var gameObject = New(new ZDO());
        var character = gameObject.AddComponent<Character>();
        (character.m_parent, character.m_attachJoint, character.m_relativePosition, character.m_relativeVelocity) = (new ZDOID(7, 3), "Hips", new Vector3(1f, 2f, 3f), new Vector3(4f, 5f, 6f));
        var sync = gameObject.AddComponent<ZSyncTransform>();
        (sync.m_characterParentSync, sync.m_velocity, gameObject.transform.position) = (true, new Vector3(0f, 0f, 9f), new Vector3(8f, 8f, 8f));
        gameObject.AddComponent<ZSyncAnimation>();
        var values = sync.m_nview.GetZDO().m_values;
        Set("OptimizeNET", true);
        // Alone here means one entry in Player.m_players; the second player is added further down.
        Player.m_players.Add(New().AddComponent<Player>());
        gameObject.transform.hasChanged = true;
        // With one player the original LateUpdate is skipped, yet the ZDO gets position 8,8,8 and,
        // as the character has a parent, the parent id, joint, relative position and the relative
        // velocity 4,5,6 under the velocity hash.
        Assert.False(Ran("ZSyncTransform.LateUpdate"));
        Assert.Equal(new Vector3(8f, 8f, 8f), sync.m_nview.GetZDO().m_position);
        Assert.Equal(new object[] { new ZDOID(7, 3), "Hips", new Vector3(1f, 2f, 3f), new Vector3(4f, 5f, 6f) },
            new[] { ZSyncTransform.m_parentIDHash, ZSyncTransform.m_attachJointHash, ZSyncTransform.m_relPosHash, ZSyncTransform.m_velHash }.Select(hash => values[hash]));
        Assert.False(gameObject.transform.hasChanged);
        Assert.False(Calls.Single(call => call.Method == "ZSyncTransform.FixedUpdate").Ran || Calls.Single(call => call.Method == "ZSyncAnimation.FixedUpdate").Ran);
        // Without a parent, the next frame writes ZDOID.None, an empty joint and, under the
        // velocity hash, the ZSyncTransform's own velocity 0,0,9.
        character.m_parent = ZDOID.None;
        PlayerLoop.Frame();
        Assert.Equal(new object[] { ZDOID.None, "", new Vector3(0f, 0f, 9f) },
            new[] { ZSyncTransform.m_parentIDHash, ZSyncTransform.m_attachJointHash, ZSyncTransform.m_velHash }.Select(hash => values[hash]));
        Player.m_players.Add(New().AddComponent<Player>());
        gameObject.transform.hasChanged = true;
        // With two players the original LateUpdate runs, hasChanged stays true because nothing
        // clears it now, and every patched method in the frame runs its original.
        Assert.True(Ran("ZSyncTransform.LateUpdate"));
        Assert.True(gameObject.transform.hasChanged);
        Assert.All(Calls, call => Assert.True(call.Ran));
    }

    [Fact]
    public void ParticlesUnderNetViewsAndInstantiatedObjectsAreDeactivated()
    {
        var prefab = New();
        var prefabParticles = ParticleChild(prefab);
        var decal = New().AddComponent<ParticleDecal>();
        foreach (bool on in new[] { true, false })
        {
            Set("RemoveAllParticleEffects", on);
            var viewed = New();
            var viewedParticles = ParticleChild(viewed);
            // The view is added after the particle child exists, and no frame is played before the
            // check, so the child is expected to be switched off when the view is added.
            viewed.AddComponent<ZNetView>();
            // Both Instantiate overloads are used, the second with a parent transform; the
            // prefab's own particle child must stay active while the copies' are switched off.
            var copies = new[] { Object.Instantiate(prefab, default, default), Object.Instantiate(prefab, default, default, New().transform) };
            Assert.Equal(!on, viewedParticles.activeSelf);
            Assert.All(copies, copy => Assert.Equal(!on, ((GameObject)copy).GetComponentsInChildren<ParticleSystem>().Single().gameObject.activeSelf));
            Assert.True(prefabParticles.activeSelf);
            Assert.Equal(!on, Ran("ParticleDecal.OnParticleCollision", () => decal.OnParticleCollision(prefab)));
        }
    }

    [Fact]
    public void WeatherParticlesAreDeactivatedAtEnvManAwakeAndThunderIsSkipped()
    {
        New().AddComponent<Thunder>();
        foreach (bool on in new[] { true, false })
        {
            Set("RemoveWeatherEffects", on);
            var system = New();
            system.AddComponent<ParticleSystem>();
            var holder = New();
            var holderParticles = ParticleChild(holder);
            var plain = New();
            var prefab = New();
            // The list is filled after AddComponent, so the prefab's own Awake sees it empty;
            // Instantiate copies EnvMan with MemberwiseClone, which shares the list, so the copy's
            // Awake sees these three objects.
            prefab.AddComponent<EnvMan>().m_environments.Add(new EnvSetup { m_psystems = new[] { system, holder, plain } });
            made.Add((GameObject)Object.Instantiate(prefab, default, default));
            // An object with its own ParticleSystem is switched off; one with particles only on a
            // child stays active while that child is switched off; one with no particles stays.
            Assert.Equal(new[] { !on, true, !on, true }, new[] { system, holder, holderParticles, plain }.Select(g => g.activeSelf));
            Assert.Equal(!on, Ran("Thunder.Update"));
        }
    }

    [Fact]
    public void GlobalWindUpdatesOnlyWhileTheLocalPlayerStandsOnAShip()
    {
        var envMan = New().AddComponent<EnvMan>();
        Set("RemoveWindUpdate", true);
        // With the option on, UpdateWind is skipped with no local player and again with a player
        // on no ship; it runs only while the player stands on a ship.
        Assert.False(Ran("EnvMan.UpdateWind", envMan.UpdateWind));
        Player.m_localPlayer = New().AddComponent<Player>();
        Assert.False(Ran("EnvMan.UpdateWind", envMan.UpdateWind));
        Player.m_localPlayer.m_standingOnShip = New().AddComponent<Ship>();
        Assert.True(Ran("EnvMan.UpdateWind", envMan.UpdateWind));
        // The ship is cleared before the option goes off, so the last check shows that turning the
        // option off alone lets UpdateWind run.
        Player.m_localPlayer.m_standingOnShip = null;
        Set("RemoveWindUpdate", false);
        Assert.True(Ran("EnvMan.UpdateWind", envMan.UpdateWind));
    }

    [Fact]
    public void EachPlainSwitchSkipsOnlyItsOwnMethodsWhileOn()
    {
        var switches = new (string Option, string[] Methods)[]
        {
            ("RemoveGrass", new[] { "ClutterSystem.LateUpdate" }),
            ("RemoveSmokeEmitters", new[] { "SmokeSpawner.Update", "MistEmitter.Update", "DistantFogEmitter.Update" }),
            ("RemoveRagdoll", new[] { "Ragdoll.FixedUpdate" }),
            ("RemoveInstanceRendering", new[] { "InstanceRenderer.Update" }),
            ("RemoveStaticPhysics", new[] { "StaticPhysics.SUpdate" }),
            ("RemoveFloating", new[] { "Floating.FixedUpdate" }),
            ("RemoveFootstep", new[] { "FootStep.Update" }),
            ("RemoveReflections", new[] { "ReflectionUpdate.Update" }),
            ("RemoveHuginRaven", new[] { "Raven.Update" }),
            ("RemoveTailMechanics", new[] { "Tail.LateUpdate" }),
            ("RemoveLightFlickering", new[] { "LightFlicker.Update" }),
            ("RemoveWeaponTrail", new[] { "MeleeWeaponTrail.FixedUpdate" }),
        };
        var gameObject = New();
        // Each type is found by the name before the dot, in the assembly holding the game classes
        // such as Fish, and is added through AddComponent<T> by reflection.
        foreach (var method in switches.SelectMany(s => s.Methods))
            typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(typeof(Fish).Assembly.GetType(method.Split('.')[0])).Invoke(gameObject, null);
        // StaticPhysics.SUpdate is not one of the messages a Frame sends, so Play calls it
        // directly after each frame.
        void Play()
        {
            PlayerLoop.Frame();
            gameObject.GetComponent<StaticPhysics>().SUpdate();
        }
        // All switches start on; each turn switches one off, checks that only its methods ran
        // while every other switch's methods stayed skipped, then turns it back on: 12 turns of 14
        // checks.
        foreach (var option in switches)
            Set(option.Option, true);
        foreach (var option in switches)
        {
            Set(option.Option, false);
            foreach (var other in switches)
                Assert.All(other.Methods, method => Assert.Equal(other == option, Ran(method, Play)));
            Set(option.Option, true);
        }
    }
}
