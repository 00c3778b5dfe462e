/*
 * Turns a projectile into a grenade that explodes where it first touches something. Collision
 * enter and collision stay both pass the first contact point to OnCollide. OnCollide spawns the
 * explosion prefab at that point, hands the shooter on as its source, and destroys the grenade.
 * LateUpdate spins the child model.
 */
using UnityEngine;

public class PROJ_GrenadeLauncher_GrenadeScript : PROJ_BasicProjectile {
    // Serialized Fields
    public Transform child;
    public SERVER_ExplosionScript explosionObj;

    // Private Fields
    private bool expended;

    public void OnCollisionEnter(Collision collision) {
        var contact = collision.GetContact(0);
        OnCollide(contact.point);
    }

    public void OnCollisionStay(Collision collision) {
        var contact = collision.GetContact(0);
        OnCollide(contact.point);
    }

    protected virtual void OnCollide(Vector3 pos) {
        // expended stops a second explosion when several collision callbacks arrive before the
        // deferred Destroy removes the object.
        if (expended)
            return;
        expended = true;
        SERVER_ExplosionScript explosion = Instantiate(explosionObj, pos, Quaternion.identity);
        explosion.source = source;
        Destroy(gameObject);
    }

    public void LateUpdate() {
        child.Rotate(0, 800f * Time.deltaTime, 0);
    }
}
