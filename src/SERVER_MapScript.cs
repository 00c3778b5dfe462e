/*
 * Scene-wide holder of respawn points by mode, published through a static Instance set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class SERVER_MapScript : MonoBehaviour {
    public static SERVER_MapScript Instance;

    public List<Transform> respawns_FFA;
    public List<Transform> respawns_BLUE;
    public List<Transform> respawns_RED;
    private void Awake() {
        Instance = this;
    }
}
