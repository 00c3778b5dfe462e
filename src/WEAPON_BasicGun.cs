using UnityEngine;
using Unity.VisualScripting;
using System.Runtime.CompilerServices;
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using System.Linq;
using FishNet.Connection;
using FishNet.CodeGenerating;
using FishNet.Managing.Timing;

public class WEAPON_BasicGun : SERVER_WeaponScript
{
    //should be server side, but for some reason that keeps messing up sound
    [Serialize,Header("Basic Gun Script")] 
    public GameObject bullet;

    public AudioClip SFX_FireClip;
    public float SFX_FireVolume = 0.5f;
    public float inaccuracy;

    public int wv_maxRange = 50;
    public float wv_damageBody = 10f;
    public float wv_damageHead = 15f;

    public Vector2 spreadLerp;

    public ParticleSystem PAS_onFire;

    /// <summary>
    /// Per physics step the cooldown counts down, the recoil target decays (0.9 leaves about 35%
    /// after 10 steps), and spread closes 2% of its gap to that target.
    /// </summary>
    public virtual void FixedUpdate()
    {
        // This keeps going below zero, and FireGun only checks for a value above 0.
        attackDelayTicks--;


        spreadLerp *= wv_recoilControl;
        spread += 0.02f * (spreadLerp - spread);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
    }

    protected override void FireMain()
    {
        if (!wv_isFullAuto)
            FireGun();
        
    }
    protected override void HeldMain()
    {
        if (wv_isFullAuto)
            FireGun();
    }
    
    public virtual void FireGun()
    {
        if (attackDelayTicks > 0)
            return;

        // With wv_attackSpeed 5, a shot is possible every 5 physics steps.
        attackDelayTicks = wv_attackSpeed;

        //only issue rollback if its serverside
        if (IsServerInitialized)
            base.RollbackManager.Rollback(source.CurrentPreciseTick, FishNet.Component.ColliderRollback.RollbackPhysicsType.Physics, IsOwner);

        FireBulletRaycast();

        if (IsServerInitialized)
            base.RollbackManager.Return();

        // x is pitch, so negative x kicks the aim up. Horizontal kick is random and scaled by
        // wv_spread.x.
        spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);

        //sound effect on all clients
        SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume);
        if (PAS_onFire != null)
            PAS_onFire.Play();
    }

    //this code actually sucks. splitting this function into server-side and client-side versions would look better.
    // -> this will probably incur garbage collection. making the overall function below more efficient would help
    public void FireBulletRaycast(bool isDuplicate = false)
    {
        CLIENT_PRJ_Bullet bullet_instance = Instantiate(bullet).GetComponent<CLIENT_PRJ_Bullet>();

        // Aim is the player rotation plus the current spread, with roll held at zero.
        var aimDirection = Quaternion.Euler(new Vector3(source.rotation.x + spread.x, spread.y + source.rotation.y,0)) * Vector3.forward;

        Ray ray = new(start: source._camera.position, direction: aimDirection);
        Vector3 hitPosition;
        Collider hitCollider;

        //check for hit
        var targetEntity = PerformSingleRaycast(ray, out hitPosition, out hitCollider);

        //retry ray from the other side of geometry
        if (targetEntity == null)
        {
            // Back-face hits are a global physics setting, so they are enabled only for this
            // second cast and then turned off again.
            Physics.queriesHitBackfaces = true;
            // The retry starts one unit behind the muzzle and aims at the first ray's end point.
            var newDir = Quaternion.LookRotation(hitPosition - tracerPos.position, Vector3.up) * Vector3.forward;
            ray = new(start: tracerPos.position - newDir, direction: newDir);
            targetEntity = PerformSingleRaycast(ray, out hitPosition, out hitCollider);
            Physics.queriesHitBackfaces= false;
        }

        if (targetEntity != null)
            ProcessHit(targetEntity, hitCollider, hitPosition);

        //After all formatting we can send this back to all clients
        if(IsServerInitialized)
            syncBullet_RPC(hitPosition, isDuplicate);

        bullet_instance.UpdatePositions(tracerPos.position, hitPosition);
    }

    private SERVER_EntityScript PerformSingleRaycast(Ray ray, out Vector3 hitPosition, out Collider hitCollider)
    {
        return SingleRaycastOneTarget(ray, out hitPosition, out hitCollider);
    }

    private SERVER_EntityScript SingleRaycastOneTarget(Ray ray, out Vector3 hitPosition, out Collider hitCollider)
    {
        var initialParent = source.transform; // The Transform from which the ray is cast (e.g., player or AI)
        // Default end point at wv_maxRange along the ray, used when nothing was hit.
        hitPosition = source._camera.position + ray.direction * wv_maxRange; // Initial hit position at maximum range

        RaycastHit[] hits = Physics.RaycastAll(ray, wv_maxRange,
        CLIENT_ClientManager.Instance.universalMask, QueryTriggerInteraction.Collide
        );

        // Sort hits by distance to prioritize closer targets //its important
        System.Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));

        foreach (var hit in hits)
        {
            // Rejected hits still overwrite hitPosition, so with no valid hit it ends at the
            // farthest hit point, not at max range.
            hitPosition = hit.point;
            hitCollider = hit.collider;

            // Validate the hit against the initial parent
            if (IsHitValid(hitCollider, initialParent))
                return hitCollider.transform.parent.GetComponent<SERVER_EntityScript>();
        }

        // No valid hit was found
        hitCollider = null;
        return null;
    }

    private void ProcessHit(SERVER_EntityScript targetEntity, Collider hitCollider, Vector3 hitPosition)
    {


        // Handle damage based on the type of hit
        if (hitCollider.transform.name == "HB_head")
        {
            if (IsServerInitialized) 
                targetEntity.S_Damage(wv_damageHead, source.escr);
            targetEntity.S_SpawnHeadshotParticles();
        }
        else  if (IsServerInitialized) //just determine if its head or not on the server
            targetEntity.S_Damage(wv_damageBody, source.escr);

        // Optional: Play a generic hit sound
        onHitImmediate(hitPosition);
    }

    /// <summary>
    /// Only the collider's direct parent is checked, and it must hold an entity script and not be
    /// the shooter.
    /// </summary>
    private bool IsHitValid(Collider hitCollider, Transform sourceTransform)
    {
        // Check if the hit collider is not part of the initial parent hierarchy
        if (hitCollider.transform.parent == null) return false;
        return hitCollider.transform.parent != sourceTransform &&
                    hitCollider.transform.parent.GetComponent<SERVER_EntityScript>() != null;
    }

    [ObserversRpc(BufferLast = false)]
    public virtual void syncBullet_RPC(Vector3 hitPos, bool isDupe = false)
    {
        // The server and the shooter already ran FireBulletRaycast, so they skip this to avoid a
        // second tracer.
        if (IsServerInitialized)
            return;

        if (IsOwner)
            return;

        CLIENT_PRJ_Bullet bullet_instance = Instantiate(bullet).GetComponent<CLIENT_PRJ_Bullet>();
        bullet_instance.UpdatePositions(tracerPos.position, hitPos);

        //spread
        spreadLerp += new Vector2(-wv_spread.y, 0f);

        if(!isDupe)
        {
            //sound effect on all clients
            SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume);
            if (PAS_onFire != null)
                PAS_onFire.Play();
        }



    }
}
