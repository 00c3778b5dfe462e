/*
 * Singleton that keeps movement, latency and accuracy settings in SyncVars, so that values written
 * on the server reach every client. On server start the serialized default fields are copied into
 * the SyncVars. Peers then read the sv_ values through Instance, as the projectile weapon does
 * with sv_maxClientLatency. The private setters are called only from RevertSettingsToDefault, and
 * that method stops unless the server is initialized.
 */
using UnityEngine;
using UnityEngine.Serialization;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Managing.Timing;

public class SERVER_settingsScript : NetworkBehaviour
{
    #region Public.

    /// <summary>
    /// Assigned in OnStartNetwork, so it is null until a spawned instance has started. If several
    /// instances start, the last one wins.
    /// </summary>
    public static SERVER_settingsScript Instance;

    /// <summary>
    /// FormerlySerializedAs keeps inspector values that were saved under the old def_ names.
    /// </summary>
    [FormerlySerializedAs("def_moveSpeed")]public float defaultMoveSpeed;
    [FormerlySerializedAs("def_jumpForce")]public float defaultJumpForce;
    [FormerlySerializedAs("def_gravityMult")]public float defaultGravityMult;
    [FormerlySerializedAs("def_groundDrag")]public float defaultGroundDrag;
    [FormerlySerializedAs("def_aerialDrag")]public float defaultAerialDrag;
    [FormerlySerializedAs("def_groundedLayers")]public LayerMask defaultGroundedLayers;
    [FormerlySerializedAs("def_safeAccuracy")]public bool defaultSafeAccuracy;

    //IMPORTANT: SYNCVARS CONTROL MOST GAME SETTINGS

    //MOVEMENT
    public readonly SyncVar<float> sv_moveSpeed = new();

    /// <summary>
    /// Each setter only writes its SyncVar's Value. They are not called from outside
    /// RevertSettingsToDefault, so they always run after its server check.
    /// </summary>
    private void set_moveSpeed(float value) { sv_moveSpeed.Value = value; }
    public readonly SyncVar<float> sv_jumpForce = new();
    private void set_jumpForce(float value) { sv_jumpForce.Value = value; }
    public readonly SyncVar<float> sv_gravityMult = new();
    private void set_gravityMult(float value) { sv_gravityMult.Value = value; }
    public readonly SyncVar<float> sv_groundDrag = new();

    private void set_groundDrag(float value) { sv_groundDrag.Value = value; }
    public readonly SyncVar<float> sv_aerialDrag = new SyncVar<float>();
    /// <summary>
    /// Caps the catch-up time, taken from TimePassed, that remote clients give a projectile when a
    /// fire RPC arrives late.
    /// </summary>
    public readonly SyncVar<float> sv_maxClientLatency = new SyncVar<float>();
    /// <summary>
    /// Default copied into sv_maxClientLatency when the settings are reverted.
    /// </summary>
    public float defaultmaxClientLatency = 0.3f;
    public readonly SyncVar<LayerMask> sv_groundedLayers = new();
    private void set_aerialDrag(float value) { sv_aerialDrag.Value = value; }

    private void set_maxClientLatency(float value) { sv_maxClientLatency.Value = value; }
    private void set_groundedLayers(LayerMask value) { sv_groundedLayers.Value = value; }

    //SERVER_settings
    public readonly SyncVar<bool> sv_safeAccuracy = new SyncVar<bool>();
    private void set_safeAccuracy(bool value) { sv_safeAccuracy.Value = value; }

    #endregion

    #region Private.



    #endregion

    /// <summary>
    /// OnStartNetwork runs on both server and clients, so Instance is set on every peer and not
    /// only where the values are written.
    /// </summary>
    public override void OnStartNetwork()
    {
        Instance = this;
    }

    /// <summary>
    /// Fills the SyncVars at startup so that clients receive the defaults as their first synced
    /// values.
    /// </summary>
    public override void OnStartServer()
    {
        RevertSettingsToDefault();
    }


    /// <summary>
    /// The context-menu entry lets the defaults be pushed again from the editor at runtime, but it
    /// only takes effect on the server instance.
    /// </summary>
    [ContextMenu("Set Server Variables")]
    public void RevertSettingsToDefault()
    {
        // Only the server writes these SyncVars; anywhere else this logs a warning and leaves
        // every value unchanged.
        if(!IsServerInitialized)
        {
            Debug.LogWarning("Cannot set server variables from non-server!");
            return;
        }

        set_moveSpeed(defaultMoveSpeed);
        set_jumpForce(defaultJumpForce);
        set_gravityMult(defaultGravityMult);
        set_groundDrag(defaultGroundDrag);
        set_aerialDrag(defaultAerialDrag);
        set_maxClientLatency(defaultmaxClientLatency);
        set_groundedLayers(defaultGroundedLayers);
        set_safeAccuracy(defaultSafeAccuracy);
    }

    /// <summary>
    /// Prints the current synced values.
    /// </summary>
    [ContextMenu("Print Server Variables")]
    public void printSVs()
    {
        print(sv_moveSpeed.Value);
        print(sv_jumpForce.Value);
        print(sv_gravityMult.Value);
        print(sv_groundDrag.Value);
        print(sv_aerialDrag.Value);
        print(sv_maxClientLatency.Value);
        print(sv_groundedLayers.Value);
        print(sv_safeAccuracy.Value);
    }
}
