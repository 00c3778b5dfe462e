using UnityEngine;

public class CLIENT_ClientManager : MonoBehaviour {
    public static CLIENT_ClientManager Instance;

    // The local player, set by that player when it starts as owner.
    public PLAYER_PlayerScript pls;

    // Layers that weapon rays can hit.
    public LayerMask universalMask;

    private void Awake() {
        Instance = this;
    }
}
