/*
 * Tests that drive the game through EXAMPLE_Scene. Each test starts with a host and a second
 * client joined, then advances whole frames, and each frame is given an input line. The tests then
 * read the game's state, printed output and played sounds. AimAt, Frames and StillDummyAt are
 * small steps that many tests share, and Near compares vectors within a distance.
 */
using System;
using System.IO;
using System.Linq;
using FishNet.Managing.Timing;
using TMPro;
using UnityEngine;
using Xunit;

// The engine stand-in keeps static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as the example joins it: the scene, the host and a second client, then frames.
/// </summary>
public class TEST_Game {
    /// <summary>
    /// xUnit builds a new TEST_Game for each test, so each test gets its own scene and its own host
    /// start from the constructor.
    /// </summary>
    private readonly EXAMPLE_Scene scene = new EXAMPLE_Scene();
    /// <summary>
    /// Player 0 is the host's player; the ownership test checks that only this one is owned
    /// locally.
    /// </summary>
    private PLAYER_PlayerScript Host => scene.manager.N_Players[0];
    private PLAYER_PlayerScript Remote => scene.manager.N_Players[1];
    /// <summary>
    /// The first dummy found is used, so this assumes the scene spawns exactly one.
    /// </summary>
    private SERVER_TargetDummyScript Dummy => All<SERVER_TargetDummyScript>()[0];

    public TEST_Game() {
        scene.StartHost();
    }

    private static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

    /// <summary>
    /// Every frame gets the same input line, so a held input stays held; the empty default sends
    /// none.
    /// </summary>
    private void Frames(int count, string line = "") {
        for (int i = 0; i < count; i++)
            scene.Frame(line);
    }

    /// <summary>
    /// Captures what the action writes to the console by redirecting Console.Out around it and
    /// putting the old writer back afterwards.
    /// </summary>
    private static string Output(Action action) {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        action();
        Console.SetOut(console);
        return output.ToString();
    }

    // One frame that turns the host's view at the point, with the other things held.
    private void AimAt(Vector3 point, string held) {
        // Yaw and pitch toward the point follow the stub's LookRotation signs, where a negative
        // pitch looks up. For example, a point 1 above and 1 ahead gives a pitch of -45.
        Vector3 d = point - Host._camera.position;
        double yaw = Math.Atan2(d.x, d.z) * 180 / Math.PI, pitch = -Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * 180 / Math.PI;
        // Each turn is sent as the difference from the current rotation, and the held inputs go in
        // the same frame so the shot uses the new aim. Invariant formatting keeps the decimal
        // point whatever the culture.
        scene.Frame(FormattableString.Invariant($"mx={yaw - Host.rotation.y} my={Host.rotation.x - pitch} {held}"));
    }

    private void StillDummyAt(Vector3 position) {
        // Speed 0 stops the dummy's patrol, which otherwise moves it every step, as the pos1/pos2
        // test shows.
        Dummy.speed = 0;
        Dummy.transform.position = position;
    }

    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) {
        // The message prints both vectors, each to two decimals.
        Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " != " + actual);
    }

    [Fact]
    public void HostStartSpawnsTheDummyAndEachClientsPlayerWithWeaponsInTheirSlots() {
        Assert.True(Dummy.IsServerInitialized);
        Assert.Equal(new[] { "Player0", "Player1" }, scene.manager.N_Players.Select(p => p.Name.Value));
        Assert.Same(Host, CLIENT_ClientManager.Instance.pls);
        Assert.Same(Host, scene.manager.C_PlayerScr);
        Assert.Equal(new[] { true, false }, scene.manager.N_Players.Select(p => p.IsOwner));
        foreach (PLAYER_PlayerScript p in scene.manager.N_Players) {
            Assert.IsType<WEAPON_BasicGun>(p.weapon0);
            Assert.IsType<WEAPON_BasicProjectileWeapon>(p.weapon1);
            Assert.All(new[] { p.weapon0, p.weapon1 }, w => Assert.Same(p, w.source));
            // The projectile weapon shares its player's network owner.
            Assert.Same(p.Owner, p.weapon1.Owner);
        }
    }

    [Fact]
    public void LobbyCameraCirclesTheManagerLookingAtIt() {
        scene.Frame("");
        float firstZ = Camera.main.transform.position.z;
        scene.Frame("");
        Transform cam = Camera.main.transform;
        // The camera moves between two frames, so it is not standing still.
        Assert.NotEqual(firstZ, cam.position.z);
        // The distance is taken in the horizontal plane only and compared to three decimals.
        Assert.Equal(scene.manager.lobby_cameraDistance, new Vector3(cam.position.x, 0, cam.position.z).magnitude, 3);
        Near((scene.manager.transform.position - cam.position).normalized, cam.rotation * Vector3.forward);
    }

    [Fact]
    public void StartWithOThenStopGame() {
        // The damage comes before the game starts, so the health of 100 after the start proves it
        // was restored.
        Host.escr.S_Damage(30, null);
        scene.Frame("o");
        Assert.Equal(SERVER_GameManagementScript.GameState.PLAY, scene.manager.currentGameState.Value);
        Assert.Null(Camera.main);
        Assert.True(Host._camera.GetComponent<Camera>().enabled);
        scene.Frame("");
        foreach (PLAYER_PlayerScript p in scene.manager.N_Players) {
            Assert.Equal(100, p.escr.health.Value);
            // Each player stands one unit above a free-for-all respawn point.
            Assert.Contains(SERVER_MapScript.Instance.respawns_FFA, r => Vector3.Distance(r.position + Vector3.up, p.transform.position) < 1e-3f);
        }

        scene.manager.StopGame();
        Assert.Equal(SERVER_GameManagementScript.GameState.LOBBY, scene.manager.currentGameState.Value);
        Assert.Same(scene.lobbyCamera, Camera.main);
        Assert.False(Host._camera.GetComponent<Camera>().enabled);
    }

    [Fact]
    public void KillCreditsTheKillerOnTheScoreboardAndRespawnsWithIframes() {
        // The damage of 100 takes all of the host's health, and the kill is credited to the remote
        // player, Player1.
        Host.escr.S_Damage(100, Remote.escr);
        scene.Frame("");
        Assert.Equal("KILLS\nPlayer0 - 0\nPlayer1 - 1\n", scene.manager.scoreboard.text);
        Assert.Equal(100, Host.escr.health.Value);
        Assert.Contains(SERVER_MapScript.Instance.respawns_FFA, r => Vector3.Distance(r.position + Vector3.up, Host.transform.position) < 1e-3f);
        // One frame after the respawn, the invulnerability counter reads 49.
        Assert.Equal(49, Host.escr.S_iframes);
        Host.escr.S_Damage(30, Remote.escr);
        // Damage taken during invulnerability changes nothing.
        Assert.Equal(100, Host.escr.health.Value);
    }

    [Fact]
    public void DummyHealsAfterDeathAndOutOfCombatAndFallingHurts() {
        Dummy.S_Damage(100, Host.escr);
        // The dummy's death sets 100 frames of invulnerability.
        Assert.Equal(100, Dummy.S_iframes);
        scene.Frame("");
        Assert.Equal(1, Dummy.health.Value, 3);
        // Killing the dummy gives the host no kill.
        Assert.Equal(0, scene.manager.kills[0]);

        Frames(100);
        float health = Dummy.health.Value - 10;
        Dummy.S_Damage(10, Host.escr);
        // For 200 frames after being hit, the dummy's health stays put; on the next frame it heals
        // by 1.
        Frames(200);
        Assert.Equal(health, Dummy.health.Value, 3);
        scene.Frame("");
        Assert.Equal(health + 1, Dummy.health.Value, 3);

        // Dropping the host to y = -20 costs it 10 health on the next frame.
        Host.transform.position = new Vector3(0, -20, 0);
        scene.Frame("");
        Assert.Equal(90, Host.escr.health.Value);
    }

    [Fact]
    public void HealthBarsFollowHealthAndOnlyTheOwnerFeelsTheDamage() {
        Host.escr.S_Damage(30, null);
        Remote.escr.S_Damage(30, null);
        // The overlay alpha follows the damage: 30 damage gives 0.3. It shows only on the owner's
        // own player.
        Assert.Equal(0.3f, Host.damageOverlay.color.a, 3);
        Assert.Equal(0f, Remote.damageOverlay.color.a);
        scene.Frame("");
        // The bar shows 70 of 100 health only after a frame has passed.
        Assert.Equal(0.7f, Host.escr.healthBar.value, 3);
        Assert.Equal(Color.red, Host.escr.healthBarFill.color);
        Host.escr.setIFrames(5);
        scene.Frame("");
        // The fill turns cyan while invulnerability lasts.
        Assert.Equal(Color.cyan, Host.escr.healthBarFill.color);
    }

    [Fact]
    public void DummyGoesToPos2AndBackToPos1In200Steps() {
        // The dummy reaches pos2 in 100 frames and pos1 again 100 frames later, within 0.05.
        Frames(100);
        Near(Dummy.pos2, Dummy.transform.position, 0.05f);
        Frames(100);
        Near(Dummy.pos1, Dummy.transform.position, 0.05f);
    }

    [Fact]
    public void HitscanBodyShotHitsWithMarkerSoundTracerAndRecoilThenFullAuto() {
        StillDummyAt(new Vector3(1, 0.5f, 10));
        WEAPON_BasicGun gun = (WEAPON_BasicGun)Host.weapon0;
        AimAt(Dummy.transform.Find("HB_body").position, "mouse0");
        // A body shot takes 10 health.
        Assert.Equal(90, Dummy.health.Value);
        Assert.True(CLIENT_HitMarkerScript.Instance.hitMarker.color.a > 0);
        Assert.Equal(new[] { "hit", "shot" }, Host.transform.Find("SFX_AudioSource").GetComponent<AudioSource>().played.Select(c => c.name));
        Transform tracer = All<CLIENT_PRJ_Bullet>().Single().transform;
        Vector3 half = tracer.rotation * Vector3.forward * (tracer.localScale.z / 2);
        // The tracer is stretched along its forward direction. Its back end sits at tracerPos, and
        // its front end stops 0.4 short of the dummy's centre in z.
        Near(gun.tracerPos.position, tracer.position - half);
        Assert.Equal(Dummy.transform.position.z - 0.4f, (tracer.position + half).z, 3);
        // Recoil pushes spread.x below zero.
        Assert.True(gun.spread.x < 0);

        float[] health = Enumerable.Range(0, 5).Select(_ => { scene.Frame("mouse0"); return Dummy.health.Value; }).ToArray();
        // With fire held, the next four frames do no damage and the fifth hits again.
        Assert.Equal(new float[] { 90, 90, 90, 90, 80 }, health);
    }

    [Fact]
    public void HeadshotTakes15AndPlaysItsParticles() {
        StillDummyAt(new Vector3(1, 0.5f, 10));
        AimAt(Dummy.transform.Find("HB_head").position, "mouse0");
        // A headshot takes 15 health.
        Assert.Equal(85, Dummy.health.Value);
        Assert.True(Dummy.headshotParticleSystem.isPlaying);
    }

    [Fact]
    public void ShotsNeverHitTheShootersOwnHitboxes() {
        AimAt(Host.transform.position, "mouse0");
        Assert.Single(All<CLIENT_PRJ_Bullet>());
        // Aiming at the host's own position fires a tracer but takes no health from the host.
        Assert.Equal(100, Host.escr.health.Value);
    }

    [Fact]
    public void GrenadeExplodesAtItsContactWithTheGroundAndDamagesEachEntityOnce() {
        StillDummyAt(new Vector3(1.3f, 0.5f, 3));
        scene.Frame("2");
        scene.Frame("my=-30 mouse0");
        Assert.Single(All<PROJ_GrenadeLauncher_GrenadeScript>());
        Frames(10);
        Assert.Empty(All<PROJ_GrenadeLauncher_GrenadeScript>());
        Assert.Equal(0, All<SERVER_ExplosionScript>().Single().transform.position.y, 3);
        Frames(15);
        Assert.Empty(All<SERVER_ExplosionScript>());
        Assert.Equal(new float[] { 60, 80, 60 }, new SERVER_EntityScript[] { Dummy, Host.escr, Remote.escr }.Select(e => e.health.Value));
        // The grenade damages each entity once: 40 to the dummy, 20 to the host and 40 to the
        // remote player. Weapon1's source plays "hit" twice.
        Assert.Equal(2, Host.weapon1.SFX_MainAudioSource.played.Count(c => c.name == "hit"));
    }

    [Fact]
    public void RemoteGrenadeIsAdvancedByTheTimeSinceItsShotCappedByTheSetting() {
        // A launcher held turned on the player still fires along the player's aim.
        Remote.weapon1.pivotRotOnPlayer = new Vector3(0, 30, 0);
        // Thirty frames make the tick large enough to subtract 10 and 23 from it below.
        Frames(30);
        uint now = scene.network.TimeManager.Tick;
        Remote.S_UseWeapon(new Vector2(), 1, new PreciseTick(now - 10), false, false, false);
        Remote.S_UseWeapon(new Vector2(), 1, new PreciseTick(now - 10), true, false, false);
        PROJ_BasicProjectile grenade = All<PROJ_BasicProjectile>().Single();
        // 10 ticks back gives 0.2 s, that is 0.02 s for each tick.
        Assert.Equal(0.2f, grenade.missingTimeSeconds, 3);
        // Despite the 30-degree pivot, the velocity points straight along z at speed 20.
        Near(new Vector3(0, 0, 20), grenade.currentVelocity);
        Vector3 start = grenade.transform.position;
        scene.Frame("");
        // In the first frame the grenade travels two steps' worth of distance at speed 20,
        // compared to two decimals.
        Assert.Equal(2 * 20 * Time.fixedDeltaTime, Vector3.Distance(start, grenade.transform.position), 2);
        Assert.Equal(-0.02f, grenade.currentVelocity.y, 4);

        Frames(30);
        Remote.S_UseWeapon(new Vector2(), 1, new PreciseTick(scene.network.TimeManager.Tick - 23), false, false, false);
        Remote.S_UseWeapon(new Vector2(), 1, new PreciseTick(scene.network.TimeManager.Tick - 23), true, false, false);
        // 23 ticks would be 0.46 s, but the time is capped at 0.3, the sv_maxClientLatency default
        // checked in the settings test.
        Assert.Equal(0.3f, All<PROJ_BasicProjectile>().Last().missingTimeSeconds, 3);
    }

    [Fact]
    public void ProjectileIsDestroyedAfter3600Steps() {
        scene.Frame("2");
        scene.Frame("my=90 mouse0");
        Frames(3600);
        // The projectile still exists after 3600 frames and is gone on the next one.
        Assert.Single(All<PROJ_BasicProjectile>());
        scene.Frame("");
        Assert.Empty(All<PROJ_BasicProjectile>());
    }

    [Fact]
    public void ColliderForwardListsOnlyTheMasksLayersInsideItsTrigger() {
        GameObject zone = new GameObject("zone");
        zone.transform.position = new Vector3(0, 20, 0);
        BoxCollider trigger = zone.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        // The trigger box is 2 units wide, so it reaches out to x = 1 from its centre.
        trigger.size = new Vector3(2, 2, 2);
        SERVER_colliderForwardScript forward = zone.AddComponent<SERVER_colliderForwardScript>();
        forward.layerMask = 1 << 6;
        GameObject inside = new GameObject("inside") { layer = 6 };
        BoxCollider box = inside.AddComponent<BoxCollider>();
        // Only turned 45 degrees does its corner reach into the trigger.
        inside.transform.position = new Vector3(1.65f, 20, 0);
        inside.transform.rotation = Quaternion.Euler(0, 45, 0);
        // The sphere sits inside the trigger but stays on layer 0, which the mask leaves out.
        new GameObject("other").AddComponent<SphereCollider>().transform.position = new Vector3(0, 20, 0);
        scene.Frame("");
        Assert.Equal(new Collider[] { box }, forward.hits);
        Assert.True(forward.hasHits());
        inside.transform.rotation = Quaternion.identity;
        scene.Frame("");
        // Turning the box back ends the overlap, so the list empties.
        Assert.False(forward.hasHits());
    }

    [Fact]
    public void SettingsHoldTheDefaultsOnTheServerOnlyAndPrintThemAll() {
        Assert.Equal(0.3f, scene.settings.sv_maxClientLatency.Value);
        string printed = Output(scene.settings.printSVs);
        // printSVs prints eight non-empty lines.
        Assert.Equal(8, printed.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Contains("0.3", printed);
        SERVER_settingsScript offline = new GameObject("offline").AddComponent<SERVER_settingsScript>();
        Assert.Equal("Cannot set server variables from non-server!", Output(offline.RevertSettingsToDefault).Trim());
        // The object is not a server, so the call prints a refusal and leaves the value at 0.
        Assert.Equal(0, offline.sv_maxClientLatency.Value);
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrAsksForASelection() {
        GameObject ui = new GameObject("ui");
        DropdownSample sample = ui.AddComponent<DropdownSample>();
        TextMeshProUGUI text = ui.AddComponent<TextMeshProUGUI>();
        TMP_Dropdown without = ui.AddComponent<TMP_Dropdown>(), with = ui.AddComponent<TMP_Dropdown>();
        foreach ((string field, object value) in new (string, object)[] { ("text", text), ("dropdownWithoutPlaceholder", without), ("dropdownWithPlaceholder", with) })
            typeof(DropdownSample).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(sample, value);
        without.value = 2;
        with.value = 0;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 0", text.text);
        // A value of -1 in the dropdown with a placeholder counts as no selection.
        with.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }

    [Fact]
    public void DeserializeUintPutsBitIAtIndexI() {
        // 5 is binary 101, so bits 0 and 2 are true.
        Assert.Equal(new[] { true, false, true, false }, Helpers.DeserializeUint(5).Take(4));
        // The top bit lands at index 31.
        Assert.True(Helpers.DeserializeUint(1u << 31)[31]);
    }

    [Fact]
    public void TestingScriptLogsOneLineAPhysicsStep() {
        new GameObject("testing").AddComponent<testingScript>();
        // Only lines exactly equal to the string are counted, so three frames must print it three
        // times.
        Assert.Equal(3, Output(() => Frames(3)).Split('\n').Count(l => l == "abababababalaba"));
    }

    [Fact]
    public void ReadmeIsAnAssetWhoseSectionsSerialize() {
        Assert.True(typeof(ScriptableObject).IsAssignableFrom(typeof(Readme)));
        Assert.True(typeof(Readme.Section).IsDefined(typeof(SerializableAttribute), false));
    }
}
