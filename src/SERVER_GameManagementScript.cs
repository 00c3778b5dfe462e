/*
 * Holds game-wide state and the scoreboard behind a static Instance. The server spawns
 * server-start prefabs and, when a client asks on joining, per-client prefabs owned by that
 * connection. A server or host switches from lobby to play with the "o" key, telling every player
 * script and observer to start. In the lobby each client orbits the main camera around this
 * object. Kills are stored by index into N_Players, raised on the server and mirrored to clients
 * by RPC, and the scoreboard text is rebuilt from both lists every frame.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

public class SERVER_GameManagementScript : NetworkBehaviour {
    public enum GameState { LOBBY, PLAY, PAUSE }

    // Public Variables
    public static SERVER_GameManagementScript Instance;
    public readonly SyncVar<GameState> currentGameState = new SyncVar<GameState>();

    // Lobby Idle
    [Serialize]
    [Header("Lobby")]
    public float lobby_cameraRotateSpeed = .1f;
    private float lobby_cameraRotatePosition;
    public float lobby_cameraDistance = 20f;
    public Camera lobbycam;

    // Prefabs to spawn
    public List<GameObject> spawnOnServerStart = new List<GameObject>();

    public List<GameObject> spawnOnClientStart = new List<GameObject>();

    // player stuff
    public PLAYER_PlayerScript C_PlayerScr;
    public List<PLAYER_PlayerScript> N_Players;
    /// <summary>
    /// Each entry is the kill count of the player at the same index in N_Players.
    /// </summary>
    public List<int> kills = new List<int>();

    // for scoreboard UI
    public TextMeshProUGUI scoreboard;


    // Private methods
    private void SetGameState(GameState value) {
        currentGameState.Value = value;
    }

    // Callbacks
    public override void OnStartClient() {
        Instance = this;
        if (base.IsClientInitialized)
            onClientJoin(ClientManager.Connection);
    }

    public override void OnStartNetwork() {
        // Every peer fills 64 zeros, so scoreboard indexing stays in range for up to 64 players.
        for (int i = 0; i < 64; i++) {
            kills.Add(0);
        }
    }

    /// <summary>
    /// RequireOwnership false lets any client call this, and the spawned objects are owned by the
    /// connection passed in.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void onClientJoin(NetworkConnection nc) {
        foreach (var prefab in spawnOnClientStart) {
            var go = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            ServerManager.Spawn(go, nc);
            // The player count offsets each new spawn along x, and this position is set after
            // Spawn.
            go.transform.position = new Vector3(N_Players.Count, 0.5f, 0f);
        }
    }

    public override void OnStartServer() {
        Instance = this;
        foreach (var prefab in spawnOnServerStart) {
            var go = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            ServerManager.Spawn(go, null);
        }
    }

    // Update is called once per frame
    void Update() {
        if (base.IsServerInitialized || base.IsHostInitialized) {
            if (Input.GetKeyDown("o")) {
                StartGame();
            }
        }

        if (base.IsClientInitialized) {
            if (currentGameState.Value == GameState.LOBBY) {
                lobby_cameraRotatePosition += lobby_cameraRotateSpeed * Time.deltaTime;
                if (Camera.main == null) {
                    return;
                }
                // The camera moves on a circle of radius lobby_cameraDistance at its current
                // height, and a speed of 0.1 rad/s takes about 63 s per orbit.
                Camera.main.transform.position = new Vector3(Mathf.Cos(lobby_cameraRotatePosition) * lobby_cameraDistance, Camera.main.transform.position.y, Mathf.Sin(lobby_cameraRotatePosition) * lobby_cameraDistance);
                Camera.main.transform.LookAt(transform);
            }
        }
        string str = "KILLS\n";
        for (int i = 0; i < N_Players.Count; i++) {
            str += N_Players[i].Name.Value + " - " + kills[i] + "\n";
        }
        scoreboard.text = str;
    }

    public void S_addKill(PLAYER_PlayerScript player) {
        for (int i = 0; i < N_Players.Count; i++) {
            // Players are matched by name, so players sharing a name each get the kill.
            if (N_Players[i].Name.Value == player.Name.Value) {
                kills[i]++;
                addScoreboardKill_RPC(i);
            }
        }
    }

    [ObserversRpc]
    public void addScoreboardKill_RPC(int index) {
        // The server already counted this kill in S_addKill, so skipping here avoids a double
        // count on the host.
        if (IsServerInitialized)
            return;
        kills[index]++;
    }

    public void StartGame() {
        SetGameState(GameState.PLAY);
        foreach (var player in N_Players) {
            player.S_startGame();
        }
        startGameRpc();
        // The lobby camera is kept in lobbycam so stopGameRpc can turn it back on.
        if(Camera.main != null) {
            lobbycam = Camera.main;
            Camera.main.gameObject.SetActive(false);
        }
    }
    [ObserversRpc]
    public void startGameRpc() {
        foreach (var player in N_Players) {
            player.C_startGame();
        }
        if (Camera.main != null) {
            lobbycam = Camera.main;
            Camera.main.gameObject.SetActive(false);
        }
    }

    public void StopGame() {
        SetGameState(GameState.LOBBY);
        stopGameRpc();
    }

    [ObserversRpc]
    public void stopGameRpc() {
        C_PlayerScr.stopGame();
        // This needs lobbycam, which is only set once a game has started on this peer.
        lobbycam.gameObject.SetActive(true);
    }
}
