/*
 * Base weapon that binds itself to its owning player on client start, stores itself in that
 * player's slot and caches the player's audio source. Each evalMB method receives a button's
 * current state and turns it into two hooks: a Fire call on the press edge and a Held call on
 * every call while the button is down. Subclasses override those hooks and the hit callbacks.
 */
using UnityEngine;
using FishNet.Managing.Timing;
using System;
using FishNet.Object;
using FishNet.Object.Synchronizing;

public class SERVER_WeaponScript : NetworkBehaviour
{
    //MISC
    [HideInInspector] public bool m1d, m2d, m3d;
    [HideInInspector] public PLAYER_PlayerScript source;
    [HideInInspector] public AudioSource SFX_MainAudioSource;
    public AudioClip SFX_GenericHitSound;

    //WEAPON SETTINGS
    public Vector3 pivotPosOnPlayer;
    public Vector3 pivotRotOnPlayer;
    /// <summary>
    /// Cooldown counter that subclasses set and count down; the base class never reads it.
    /// </summary>
    protected int attackDelayTicks;
    /// <summary>
    /// Decides which player field holds this weapon: 0 is weapon0, 1 is weapon1, and any other
    /// value is stored in neither.
    /// </summary>
    public readonly SyncVar<int> slot = new SyncVar<int>();
    public bool wv_isFullAuto;
    public int wv_magazineSize = 30;
    public int wv_attackSpeed = 5;
    public float wv_recoilControl = 0.9f;

    public Vector2 wv_spread, spread;

    public Transform tracerPos;

    public override void OnStartClient()
    {
        // The owning pure client takes its local player from the client manager; the server and
        // other peers search every player for one with the same Owner.
        if (base.IsOwner && !base.IsServerInitialized)
        {
            source = CLIENT_ClientManager.Instance.pls;
        }
        else
            foreach (var pls in UnityEngine.Object.FindObjectsByType<PLAYER_PlayerScript>(FindObjectsSortMode.None))
            {
                if (pls.Owner == Owner)
                {
                    if (IsOwner && !IsServerInitialized)
                    {
                        CLIENT_ClientManager.Instance.pls.UpdateWeaponTransform(this);
                    }
                    source = pls;
                }
            }

        source.UpdateWeaponTransform(this);

        switch (slot.Value)
        {
            case 0:
                source.weapon0 = this;
                break;
            case 1:
                source.weapon1 = this;
                break;
        }

        // Looks up a child named SFX_AudioSource on the player; fire and hit sounds play through
        // it.
        SFX_MainAudioSource = source.transform.Find("SFX_AudioSource").GetComponent<AudioSource>();
    }

    /// <summary>
    /// Marking every button as already down means a button held when the weapon is enabled triggers
    /// no Fire hook until it is released and pressed again.
    /// </summary>
    private void OnEnable()
    {
        m1d = true;
        m2d = true;
        m3d = true;
    }

    /// <summary>
    /// For states false, true, true, false, true, FireMain runs on the 2nd and 5th calls and
    /// HeldMain on the 2nd, 3rd and 5th.
    /// </summary>
    public void evalMB0(bool state)
    {
        if (!state)
        {
            m1d = false;
            return;
        }

        // Logs the player's rotation and position on the press edge only.
        if(!m1d) print(source.transform.rotation + " " + source.transform.position);

        if (!m1d)
            FireMain();
        HeldMain();
        m1d = true;
    }
    protected virtual void FireMain()
    {

    }
    protected virtual void HeldMain()
    {

    }

    /// <summary>
    /// Same edge logic as evalMB0, using m2d for the secondary hooks.
    /// </summary>
    public void evalMB1(bool state)
    {
        if (!state)
        {
            m2d = false;
            return;
        }

        if (!m2d)
            FireSec();
        HeldSec();
        m2d = true;
    }
    protected virtual void FireSec()
    {

    }
    protected virtual void HeldSec()
    {

    }

    /// <summary>
    /// Same edge logic again, using m3d for the third hooks.
    /// </summary>
    public void evalMB2(bool state)
    {
        if (!state)
        {
            m3d = false;
            return;
        }

        if (!m3d)
            FireThird();
        HeldThird();
        m3d = true;
    }
    protected virtual void FireThird()
    {

    }
    protected virtual void HeldThird()
    {

    }

    /// <summary>
    /// Gives local feedback at once: a hit marker and the generic hit clip at volume 0.1. It needs
    /// OnStartClient to have set the audio source.
    /// </summary>
    public virtual void onHitImmediate(Vector3 hitPoint)
    {
        CLIENT_HitMarkerScript.Instance.TriggerHitMarkerBasic();
        SFX_MainAudioSource.PlayOneShot(SFX_GenericHitSound, 0.1f);
    }

    protected virtual void onHitValidated(Vector3 hitPoint)
    {

    }
}
