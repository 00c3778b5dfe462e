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

public class WEAPON_BasicProjectileWeapon : SERVER_WeaponScript
{
    //should be server side, but for some reason that keeps messing up sound
    [Serialize, Header("Projectile Weapon Settings")]
    public PROJ_BasicProjectile projectilePrefab;
    public float projectileMuzzleVelocity;

    public AudioClip SFX_FireClip;
    public float SFX_FireVolume = 0.5f;


    public Vector2 spreadLerp;


    /// <summary>
    /// Same cooldown and recoil decay as WEAPON_BasicGun.
    /// </summary>
    public virtual void FixedUpdate()
    {
        attackDelayTicks--;


        spreadLerp *= wv_recoilControl;
        spread += 0.02f * (spreadLerp - spread);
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

    protected virtual void FireGun()
    {
        if (attackDelayTicks > 0)
            return;

        attackDelayTicks = wv_attackSpeed;

        // Only the owner spawns its own projectile right away, aimed with the player's full
        // rotation.
        if(IsOwner)
        {
            PROJ_BasicProjectile newProjectile = Instantiate(projectilePrefab, tracerPos.position, transform.rotation);

            newProjectile.PreStart((Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized
                * projectileMuzzleVelocity);

            //sound effect on all clients
            SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume);

            //increase spread
            spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);

            newProjectile.source = source.escr;
        }
        
        //tell all clients to fire this weapon
        if (IsServerInitialized)
            FireGunRPC(source.CurrentPreciseTick);
    }

    //all clients spawn a projectile at the appropriate time based on player latency
    [ObserversRpc(ExcludeOwner = true)]
    protected virtual void FireGunRPC(PreciseTick pt)
    {
        //start firing sequence on all peers, from the weapon
        PROJ_BasicProjectile newProjectile = Instantiate(projectilePrefab, tracerPos.position, transform.rotation);

        // Remote peers aim with the player's full rotation too.
        newProjectile.PreStart((Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized
            * projectileMuzzleVelocity);

        //sound effect on all clients
        SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume);

        //increase spread
        spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);

        newProjectile.source = source.escr;
        // Elapsed time since the shot, capped by the server setting. For example, 0.45 s elapsed
        // with a 0.3 cap gives 0.3.
        newProjectile.missingTimeSeconds = Mathf.Min((float) TimeManager.TimePassed(pt), SERVER_settingsScript.Instance.sv_maxClientLatency.Value);
    }
}
