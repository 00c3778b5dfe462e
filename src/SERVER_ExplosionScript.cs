/*
 * Runs one explosion that detaches and scales its particle effects, plays a sound, and grows its
 * trigger volume before destroying itself. Start calls Explode, which starts the growth counter at
 * 0 for FixedUpdate to advance. Only on the server, each entity whose head or body hitbox enters
 * the trigger is damaged once. The source takes selfDamage and others take damage, and a hit on
 * another entity notifies the source's weapon.
 */
using System.Collections.Generic;
using UnityEngine;

public class SERVER_ExplosionScript : MonoBehaviour {
    // Serialized Fields
    public SERVER_EntityScript source;
    public List<ParticleSystem> explosionParticles = new List<ParticleSystem>();
    public AudioClip explosionSound;
    public AudioSource explosionAudioSource;
    public float explosionSoundVolume = .5f;
    public float explosionSize = .5f;
    public Transform explosiveCollider;
    public float explosionLength;
    public float explosionWidthMultiplier;

    public float damage;
    public float selfDamage;
    // Private Fields
    private List<SERVER_EntityScript> targetsHit = new List<SERVER_EntityScript>();

    private void Start() {
        foreach (ParticleSystem ps in explosionParticles) {
            var main = ps.main;
            main.scalingMode = ParticleSystemScalingMode.Local;
            ps.transform.localScale *= explosionSize;
            // Unparenting lets the particles keep playing after this object destroys itself.
            ps.transform.parent = null;
        }
        Explode();
    }
    public Vector3 sizeLerpXZ;
    private void FixedUpdate() {
        // sizeLerpXZ.z runs from 0 to 1 over explosionLength seconds, for example 0.5 s at a 0.02
        // s step adds 0.04 per tick and takes about 25 ticks, while a negative value halts growth.
        if (sizeLerpXZ.z > 1) {
            Destroy(gameObject);
        }
        if (sizeLerpXZ.z < 0)
            return;
        sizeLerpXZ.z += Time.fixedDeltaTime / explosionLength;
        float s = sizeLerpXZ.z * explosionWidthMultiplier;
        transform.localScale = new Vector3(s, s, s);
    }

    protected virtual void Explode() {
        foreach(ParticleSystem p in explosionParticles) {
            p.Play();
        }
        sizeLerpXZ = new Vector3(0, 1, 0);
        explosionAudioSource.PlayOneShot(explosionSound, explosionSoundVolume);
        print(transform.position);
    }

    private void OnTriggerEnter(Collider other) {
        if (!source.IsServerInitialized)
            return;
        print(other.transform.name);
        SERVER_EntityScript s = null;
        // Only child colliders with these names count, and the entity is read from their parent.
        if(other.transform.name == "HB_head" || other.transform.name == "HB_body") {
            s = other.transform.parent.GetComponent<SERVER_EntityScript>();
        }
        if (s != null) {
            // targetsHit keeps an entity whose head and body both touch the blast from being
            // damaged twice.
            if (targetsHit.Contains(s))
                return;
            targetsHit.Add(s);
            s.S_Damage((source == s) ? selfDamage : damage,source);
            if(s != source) {
                source.pls.weapon().onHitImmediate(transform.position);
            }
        }
    }
}
