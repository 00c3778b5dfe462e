/*
 * Tracks the colliders on layers in layerMask that are inside this trigger, adding them on enter
 * and removing them on exit. hasHits first prunes stale entries and then reports whether any
 * remain.
 */
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Scened;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using UnityEngine;

public class SERVER_colliderForwardScript : NetworkBehaviour {
    // Serialized Fields
    public LayerMask layerMask;

    // Public Fields
    public List<Collider> hits = new List<Collider>();

    // Callbacks
    private void OnTriggerEnter(Collider other) {
        // Layer 8 gives 1 << 8 = 256, and the collider passes only if that bit is set in the mask.
        if ((layerMask.value & (1 << other.gameObject.layer)) == (1 << other.gameObject.layer)) {
            hits.Add(other);
        }
    }

    private void OnTriggerExit(Collider other) {
        if ((layerMask.value & (1 << other.gameObject.layer)) == (1 << other.gameObject.layer)) {
            // Remove drops only the first matching entry, so a collider added twice stays listed
            // once.
            hits.Remove(other);
        }
    }

    // Public methods
    public bool hasHits() {
        // a collider destroyed or switched off inside the trigger sends no exit
        hits.RemoveAll(hit => hit == null || !hit.enabled || !hit.gameObject.activeInHierarchy);
        return (hits.Count > 0);
    }
}
