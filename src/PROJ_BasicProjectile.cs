/*
 * Moves a projectile by hand each physics step instead of leaving it to the physics engine.
 * FixedUpdate advances it by its own velocity, which gravity bends a little further down on every
 * step. When missingTimeSeconds is above one step, it also takes one extra catch-up step per tick.
 * The object destroys itself once its life counter of 3600 steps runs out, and PreStart sets the
 * starting velocity.
 */
using UnityEngine;

public class PROJ_BasicProjectile : MonoBehaviour {
    // Serialized Fields
    public SERVER_EntityScript source;

    // Public Variables
    public Vector3 currentVelocity;
    public float gravityScale = 1f;

    // Private Fields
    private int life = 3600;

    private Rigidbody rb;

    [HideInInspector]
    public FishNet.Managing.Timing.PreciseTick _startTick;

    [HideInInspector]
    public float missingTimeSeconds;

    private float _passedTime;

    private void Awake() {
        rb = GetComponent<Rigidbody>();
    }

    public void FixedUpdate() {
        Move();

        // Only one extra step is allowed per tick, so a large backlog of missing time drains over
        // several ticks.
        if (missingTimeSeconds > Time.fixedDeltaTime) {
            missingTimeSeconds -= Time.fixedDeltaTime;
            Move();
        }
        life--;
        if (life < 0) {
            Destroy(gameObject);
        }
    }

    public void Move() {
        rb.MovePosition((currentVelocity * Time.fixedDeltaTime) + transform.position);
        transform.rotation = Quaternion.LookRotation(currentVelocity) * Quaternion.Euler(90, 0, 0);
        // Gravity adds a fixed 0.01 per step scaled by gravityScale, so the fall speed depends on
        // the fixed timestep.
        currentVelocity += .01f * gravityScale * Vector3.down;
    }

    public void PreStart(Vector3 velocity) {
        currentVelocity = velocity;
    }
}
