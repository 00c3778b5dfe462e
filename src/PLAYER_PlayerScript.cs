using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.UI;

public class PLAYER_PlayerScript : NetworkBehaviour {
    // Public Fields
    public SERVER_EntityScript escr;
    public readonly SyncVar<string> Name = new SyncVar<string>();

    // view camera: a child whose Camera is off in the lobby
    public Transform _camera;
    // pitch (x) and yaw (y) in degrees
    public Vector2 rotation;

    // weapons, registered by SERVER_WeaponScript.OnStartClient
    public SERVER_WeaponScript weapon0, weapon1;
    public int weaponSlot;

    // the owner's tick at the step of its input
    public PreciseTick CurrentPreciseTick;

    // teleport, done on the server
    public Vector3 S_teleportQueue;
    public bool S_isTeleporting;

    // GUI elements
    public Image damageOverlay;
    public float damageFadeSpeed = 1f;

    // Callbacks
    private void Awake() {
        escr = GetComponent<SERVER_EntityScript>();
        escr.pls = this;
    }

    public override void OnStartServer() {
        Name.Value = "Player" + Owner.ClientId;
    }

    public override void OnStartClient() {
        SERVER_GameManagementScript.Instance.N_Players.Add(this);
        if (IsOwner) {
            CLIENT_ClientManager.Instance.pls = this;
            SERVER_GameManagementScript.Instance.C_PlayerScr = this;
        }
    }

    public void FixedUpdate() {
        if (IsServerInitialized && S_isTeleporting) {
            transform.position = S_teleportQueue;
            S_isTeleporting = false;
        }
        UpdateWeaponTransform(weapon0);
        UpdateWeaponTransform(weapon1);
        if (!IsOwner)
            return;

        if (Input.GetKeyDown("1"))
            weaponSlot = 0;
        if (Input.GetKeyDown("2"))
            weaponSlot = 1;
        rotation += new Vector2(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"));
        CurrentPreciseTick = new PreciseTick(TimeManager.Tick);
        bool mb0 = Input.GetMouseButton(0), mb1 = Input.GetMouseButton(1), mb2 = Input.GetMouseButton(2);

        // A client runs its own weapon at once; the server runs it through the RPC.
        if (!IsServerInitialized)
            UseWeapon(rotation, weaponSlot, mb0, mb1, mb2);
        S_UseWeapon(rotation, weaponSlot, CurrentPreciseTick, mb0, mb1, mb2);
    }

    private void Update() {
        damageOverlay.color = new Color(1, 0, 0, Mathf.Max(0, damageOverlay.color.a - damageFadeSpeed * Time.deltaTime));
    }

    // New Methods
    [ServerRpc]
    public void S_UseWeapon(Vector2 rot, int slot, PreciseTick tick, bool mb0, bool mb1, bool mb2) {
        CurrentPreciseTick = tick;
        UseWeapon(rot, slot, mb0, mb1, mb2);
    }

    private void UseWeapon(Vector2 rot, int slot, bool mb0, bool mb1, bool mb2) {
        rotation = rot;
        weaponSlot = slot;
        transform.rotation = Quaternion.Euler(0, rotation.y, 0);
        _camera.localRotation = Quaternion.Euler(rotation.x, 0, 0);
        weapon().evalMB0(mb0);
        weapon().evalMB1(mb1);
        weapon().evalMB2(mb2);
    }

    public SERVER_WeaponScript weapon() {
        return weaponSlot == 0 ? weapon0 : weapon1;
    }

    public Vector3 GetTotalRotation() {
        return new Vector3(rotation.x, rotation.y, 0);
    }

    public float GetSpreadRand() {
        return Random.Range(-1f, 1f);
    }

    public void UpdateWeaponTransform(SERVER_WeaponScript w) {
        w.transform.parent = _camera;
        w.transform.localPosition = w.pivotPosOnPlayer;
        w.transform.localRotation = Quaternion.Euler(w.pivotRotOnPlayer);
    }

    public void TakeDamage(float fraction) {
        damageOverlay.color = new Color(1, 0, 0, fraction);
    }

    public void S_startGame() {
        escr.SetHealth(escr.maxHealth);
        S_teleportQueue = SERVER_MapScript.Instance.respawns_FFA[Random.Range(0, SERVER_MapScript.Instance.respawns_FFA.Count)].position + Vector3.up;
        S_isTeleporting = true;
    }

    public void C_startGame() {
        if (IsOwner) {
            _camera.GetComponent<Camera>().enabled = true;
        }
    }

    public void stopGame() {
        if (IsOwner) {
            _camera.GetComponent<Camera>().enabled = false;
        }
    }
}
