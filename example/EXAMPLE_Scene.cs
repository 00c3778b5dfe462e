using System;
using System.Collections.Generic;
using System.Globalization;
using FishNet;
using FishNet.Connection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part: builds from the project's own classes the scene that the engine would load,
/// starts the network as host, and runs one frame per line of input.
/// </summary>
public class EXAMPLE_Scene {
    public const int hitboxLayer = 6;

    public NetworkManager network;
    public SERVER_GameManagementScript manager;
    public SERVER_settingsScript settings;
    public Camera lobbyCamera;

    public EXAMPLE_Scene() {
        Engine.Reset();
        network = new GameObject("NetworkManager").AddComponent<NetworkManager>();

        SERVER_MapScript map = new GameObject("Map").AddComponent<SERVER_MapScript>();
        map.respawns_FFA = new List<Transform> { Child(map.gameObject, "FFA1", new Vector3(-5, 0, 5)).transform, Child(map.gameObject, "FFA2", new Vector3(5, 0, 5)).transform };
        GameObject ground = Child(map.gameObject, "Ground", new Vector3(0, -0.5f, 0));
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);

        lobbyCamera = new GameObject("LobbyCamera") { tag = "MainCamera" }.AddComponent<Camera>();
        lobbyCamera.transform.position = new Vector3(0, 10, -20);

        new GameObject("ClientManager").AddComponent<CLIENT_ClientManager>().universalMask = 1 | 1 << hitboxLayer;
        GameObject hitMarker = new GameObject("HitMarker");
        Image hitMarkerImage = hitMarker.AddComponent<Image>();
        hitMarkerImage.color = new Color(1, 1, 1, 0);
        hitMarker.AddComponent<CLIENT_HitMarkerScript>().hitMarker = hitMarkerImage;

        settings = new GameObject("Settings").AddComponent<SERVER_settingsScript>();

        manager = new GameObject("GameManager").AddComponent<SERVER_GameManagementScript>();
        manager.lobbycam = lobbyCamera;
        manager.N_Players = new List<PLAYER_PlayerScript>();
        manager.scoreboard = new GameObject("Scoreboard").AddComponent<TextMeshProUGUI>();
        manager.spawnOnServerStart.Add(Dummy());
        manager.spawnOnClientStart.AddRange(new[] { Player(), Gun(), Launcher() });
    }

    // The host starts, then a second client joins, sending the join RPC as its manager does.
    public void StartHost() {
        network.StartHost();
        manager.onClientJoin(new NetworkConnection(1));
    }

    // One frame: key names, mouse0 to mouse2, and mouse axes as mx=DEG and my=DEG.
    public void Frame(string line) {
        List<string> held = new List<string>();
        float mx = 0, my = 0;
        foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
            if (word.StartsWith("mx="))
                mx = float.Parse(word.Substring(3), CultureInfo.InvariantCulture);
            else if (word.StartsWith("my="))
                my = float.Parse(word.Substring(3), CultureInfo.InvariantCulture);
            else
                held.Add(word);
        }
        Input.Set(held, mx, my);
        Engine.Step();
    }

    public string Report() {
        string report = manager.scoreboard.text;
        foreach (SERVER_EntityScript e in UnityEngine.Object.FindObjectsByType<SERVER_EntityScript>(FindObjectsSortMode.None))
            report += (e.pls != null ? e.pls.Name.Value : e.entityName) + " " + e.health.Value.ToString(CultureInfo.InvariantCulture) + " " + e.transform.position + "\n";
        return report;
    }

    // Prefabs
    private static GameObject Prefab(string name) {
        return new GameObject(name) { prefab = true };
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition) {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = localPosition;
        return go;
    }

    private static T Entity<T>(string name) where T : SERVER_EntityScript, new() {
        GameObject go = Prefab(name);
        T entity = go.AddComponent<T>();
        entity.entityName = name;
        entity.healthBar = Child(go, "HealthBar", new Vector3(0, 1.5f, 0)).AddComponent<Slider>();
        entity.healthBarFill = entity.healthBar.gameObject.AddComponent<Image>();
        entity.healthBarFollow = Child(go, "HealthBarFollow", new Vector3(0, 1.5f, 0)).AddComponent<Slider>();
        entity.headshotParticleSystem = Child(go, "HeadshotParticles", new Vector3(0, 0.75f, 0)).AddComponent<ParticleSystem>();
        foreach ((string part, float y, Vector3 size) in new[] { ("HB_head", 0.75f, new Vector3(0.5f, 0.5f, 0.5f)), ("HB_body", 0f, new Vector3(0.8f, 1f, 0.8f)) }) {
            GameObject hitbox = Child(go, part, new Vector3(0, y, 0));
            hitbox.layer = hitboxLayer;
            BoxCollider box = hitbox.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = true;
        }
        return entity;
    }

    private static GameObject Dummy() {
        SERVER_TargetDummyScript dummy = Entity<SERVER_TargetDummyScript>("dummy");
        dummy.speed = 0.01f;
        dummy.pos1 = new Vector3(1, 0.5f, 10);
        dummy.pos2 = new Vector3(-3, 0.5f, 10);
        return dummy.gameObject;
    }

    private static GameObject Player() {
        GameObject go = Entity<SERVER_EntityScript>("player").gameObject;
        PLAYER_PlayerScript player = go.AddComponent<PLAYER_PlayerScript>();
        GameObject view = Child(go, "Camera", new Vector3(0, 0.75f, 0));
        view.AddComponent<Camera>().enabled = false;
        player._camera = view.transform;
        Child(go, "SFX_AudioSource", Vector3.zero).AddComponent<AudioSource>();
        player.damageOverlay = Child(go, "DamageOverlay", Vector3.zero).AddComponent<Image>();
        player.damageOverlay.color = new Color(1, 0, 0, 0);
        return go;
    }

    private static T Weapon<T>(string name, int slot) where T : SERVER_WeaponScript, new() {
        T weapon = Prefab(name).AddComponent<T>();
        weapon.slot.Value = slot;
        weapon.pivotPosOnPlayer = new Vector3(0.3f, -0.2f, 0.5f);
        weapon.tracerPos = Child(weapon.gameObject, "Muzzle", new Vector3(0, 0, 0.5f)).transform;
        weapon.SFX_GenericHitSound = new AudioClip { name = "hit" };
        weapon.wv_spread = new Vector2(1, 1);
        return weapon;
    }

    private static GameObject Gun() {
        WEAPON_BasicGun gun = Weapon<WEAPON_BasicGun>("gun", 0);
        gun.wv_isFullAuto = true;
        gun.bullet = Prefab("tracer");
        gun.bullet.AddComponent<CLIENT_PRJ_Bullet>();
        gun.SFX_FireClip = new AudioClip { name = "shot" };
        return gun.gameObject;
    }

    private static GameObject Launcher() {
        WEAPON_BasicProjectileWeapon launcher = Weapon<WEAPON_BasicProjectileWeapon>("launcher", 1);
        launcher.wv_attackSpeed = 25;
        launcher.projectileMuzzleVelocity = 20;
        launcher.SFX_FireClip = new AudioClip { name = "launch" };

        GameObject grenade = Prefab("grenade");
        grenade.AddComponent<Rigidbody>();
        grenade.AddComponent<SphereCollider>().radius = 0.1f;
        PROJ_GrenadeLauncher_GrenadeScript script = grenade.AddComponent<PROJ_GrenadeLauncher_GrenadeScript>();
        script.child = Child(grenade, "Model", Vector3.zero).transform;
        launcher.projectilePrefab = script;

        SERVER_ExplosionScript explosion = Prefab("explosion").AddComponent<SERVER_ExplosionScript>();
        explosion.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        explosion.explosionAudioSource = explosion.gameObject.AddComponent<AudioSource>();
        explosion.explosionSound = new AudioClip { name = "explosion" };
        explosion.explosionParticles.Add(Child(explosion.gameObject, "Particles", Vector3.zero).AddComponent<ParticleSystem>());
        explosion.explosionLength = 0.2f;
        explosion.explosionWidthMultiplier = 4;
        explosion.damage = 40;
        explosion.selfDamage = 20;
        script.explosionObj = explosion;
        return launcher.gameObject;
    }
}
