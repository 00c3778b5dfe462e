/*
 * Networked health for an entity. The server owns the health SyncVar and applies damage, healing
 * and invulnerability frames. When a player dies, the server credits the killer, restores health
 * and queues a respawn teleport. S_iframes counts down every physics step and is mirrored to
 * clients by RPC. The owning client forwards each health change to its player script as a fraction
 * of max health, and LateUpdate drives the health bar plus a trailing bar that eases down after
 * damage.
 */
using UnityEngine;
using UnityEngine.UI;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Connection;
using System;
using FishNet.Managing.Scened;

public class SERVER_EntityScript : NetworkBehaviour {
    // Serialized Fields
    public string entityName;
    

    // Public Fields
    public float maxHealth = 100;
    public readonly FishNet.Object.Synchronizing.SyncVar<float> health = new FishNet.Object.Synchronizing.SyncVar<float>();
    [SerializeField]
    private float i_health; // for debug

    // iframes
    public int S_iframes;

    /// <summary>
    /// Counts down each server tick and is reset to 0 by any hit, so it grows more negative the
    /// longer the entity goes undamaged.
    /// </summary>
    private int S_combatTimer = 0;

    // GUI elements
    [Unity.VisualScripting.Serialize]
    [Header("objectRefs")]
    public Slider healthBar;
    public Image healthBarFill;
    public Slider healthBarFollow;
    public float healthBarSliderFollowSpeed = 1f;
    public float sliderCache;
    public Vector3 lerp3_sliderCache;

    public PLAYER_PlayerScript pls;

    // combat info
    public SERVER_EntityScript killCredit = null;

    // visual assets
    public ParticleSystem headshotParticleSystem;

    // methods
    public void SetHealth(float value) {
        health.Value = value;
    }

    [ObserversRpc]
    public void recieveIFrames_RPC(int newValue) {
        S_iframes = newValue;
    }

    public void setIFrames(int newValue) {
        S_iframes = newValue;
        recieveIFrames_RPC(newValue);
    }

    // callbacks
    public override void OnStartServer() {
        health.Value = maxHealth;
    }

    public override void OnStartClient() {
        if (IsOwner) {
            // Only the owner subscribes, so sendDamage runs on the client that controls this
            // entity.
            health.OnChange += (prev, next, asServer) => sendDamage(prev, next, asServer);
        }
    }

    // New Methods
    public virtual void S_Damage(float damage, SERVER_EntityScript source) {
        // The reset comes before the iframe check, so even blocked hits keep the dummy out of its
        // idle regeneration.
        S_combatTimer = 0;
        if (S_iframes > 0) {
            return;
        }
        // Self-damage keeps the last other attacker as killCredit, so a fall death still credits
        // whoever hit last.
        if (source != this) {
            killCredit = source;
        }

        SetHealth(health.Value - damage);
        if (health.Value <= 0) {
            SetHealth(0);
            if (pls != null) {
                if (killCredit != null) {
                    SERVER_GameManagementScript.Instance.S_addKill(killCredit.pls);
                }
                SetHealth(maxHealth);
                S_combatTimer = 0;
                // The respawn point is picked at random from the free-for-all list, one unit above
                // its position.
                pls.S_teleportQueue = SERVER_MapScript.Instance.respawns_FFA[UnityEngine.Random.Range(0, SERVER_MapScript.Instance.respawns_FFA.Count)].position + Vector3.up;
                pls.S_isTeleporting = true;
                setIFrames(50);
                killCredit = null;
            }
            // A dummy gets 100 iframes instead of respawning, and FixedUpdate heals it 1% of max
            // per tick during them, so it returns to full from 0 in about 100 ticks.
            if(entityName == "dummy") {
                setIFrames(100);
            }
        }
    }

    public void S_SpawnHeadshotParticles() {
        if (headshotParticleSystem != null) {
            headshotParticleSystem.Play();
        }
    }

    public void S_Heal(float heal) {
        SetHealth(Mathf.Clamp(health.Value + heal,0,maxHealth));
    }

    public virtual void FixedUpdate() {
        // This runs on every peer, so the cyan bar colour times out locally between RPCs.
        S_iframes--;
        if (IsServerInitialized) {
            S_combatTimer--;
            if (entityName == "dummy") {
                if (S_iframes > 0) {
                    S_Heal(maxHealth * 0.01f);
                }
                if (S_combatTimer < -200) {
                    S_Heal(maxHealth * 0.01f);
                }
            }
            // Anything below y -10 takes 10 self-inflicted damage per server tick.
            if (transform.position.y < -10) {
                S_Damage(10, this);
            }
        }
    }

    public void LateUpdate() {
        i_health = health.Value;
        float hp = health.Value / maxHealth;
        // lerp3_sliderCache holds (progress, from, to). For example, a drop from 0.8 to 0.5
        // restarts the follow bar sliding from 0.8 to 0.5 over 1/healthBarSliderFollowSpeed
        // seconds.
        if (hp < healthBar.value) {
            lerp3_sliderCache = new Vector3(0, healthBar.value, hp);
        }
        lerp3_sliderCache.x += Time.deltaTime * healthBarSliderFollowSpeed;
        healthBarFollow.value = Mathf.Lerp(lerp3_sliderCache.y, lerp3_sliderCache.z, lerp3_sliderCache.x);
        healthBar.value = hp;

        if (healthBarFill != null) {
            if (S_iframes > 0) {
                healthBarFill.color = Color.cyan;
            } else {
                healthBarFill.color = Color.red;
            }
        }
    }

    public void sendDamage(float prev, float next, bool asServer) {
        // The change becomes a fraction of max health, for example 100 to 75 with max 100 gives
        // 0.25, and healing gives a negative value.
        pls.TakeDamage((prev - next) / maxHealth);
    }
}
