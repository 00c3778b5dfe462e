// Stand-in for FishNet, in host mode only: server and local client are one process and one scene.
// Spawning, SyncVars, RPCs, ticks and connections, as far as the scripts in src/ call them. A
// [ServerRpc] is a plain call on the server, which is the host; an [ObserversRpc] runs on the
// host's client through the check that the weaver (stubs/Weaver) puts at its start.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Timing;
using FishNet.Object;
using UnityEngine;

namespace FishNet {
    public class NetworkManager : MonoBehaviour {
        public readonly ServerManager ServerManager;
        public readonly ClientManager ClientManager = new ClientManager();
        public readonly TimeManager TimeManager = new TimeManager();
        public readonly RollbackManager RollbackManager = new RollbackManager();

        public NetworkManager() {
            ServerManager = new ServerManager(this);
        }

        // The host's client is connection 0; the scene's own network objects spawn with no owner.
        public void StartHost() {
            ClientManager.Connection = new NetworkConnection(0);
            Managing.Scened.SceneManager.SpawnSceneObjects(this);
        }

        private void FixedUpdate() {
            TimeManager.Tick++;
        }
    }
}

namespace FishNet.Managing.Scened {
    public static class SceneManager {
        internal static void SpawnSceneObjects(NetworkManager manager) {
            manager.ServerManager.Start(UnityEngine.Object.FindObjectsByType<NetworkBehaviour>(FindObjectsSortMode.None), null);
        }
    }
}

namespace FishNet.Managing {
    public class ServerManager {
        private readonly NetworkManager manager;

        internal ServerManager(NetworkManager manager) {
            this.manager = manager;
        }

        public void Spawn(GameObject go, NetworkConnection owner) {
            Start(go.Hierarchy().SelectMany(part => part.components.OfType<NetworkBehaviour>()), owner);
        }

        internal void Start(IEnumerable<NetworkBehaviour> behaviours, NetworkConnection owner) {
            List<NetworkBehaviour> list = behaviours.ToList();
            foreach (NetworkBehaviour nb in list) {
                nb.NetworkManager = manager;
                nb.Owner = owner;
                nb.IsServerInitialized = nb.IsClientInitialized = nb.IsHostInitialized = true;
                nb.IsOwner = owner != null && owner == manager.ClientManager.Connection;
            }
            list.ForEach(nb => nb.OnStartNetwork());
            list.ForEach(nb => nb.OnStartServer());
            list.ForEach(nb => nb.OnStartClient());
        }
    }

    public class ClientManager {
        // The host client's connection.
        public NetworkConnection Connection;
    }
}

namespace FishNet.Connection {
    public class NetworkConnection {
        public readonly int ClientId;

        public NetworkConnection(int clientId) {
            ClientId = clientId;
        }
    }
}

namespace FishNet.Managing.Timing {
    public struct PreciseTick {
        public uint Tick;

        public PreciseTick(uint tick) {
            Tick = tick;
        }
    }

    // A tick is one physics step.
    public class TimeManager {
        public uint Tick;
        public double TickDelta = 0.02;

        public double TimePassed(PreciseTick preciseTick) {
            return ((long)Tick - preciseTick.Tick) * TickDelta;
        }
    }
}

namespace FishNet.Component.ColliderRollback {
    public enum RollbackPhysicsType { Physics }

    // In one process there is no latency to undo: colliders already stand where the shooter saw them,
    // so rolling back and returning leave them as they are.
    public class RollbackManager {
        public void Rollback(PreciseTick preciseTick, RollbackPhysicsType physicsType, bool asOwner) { }

        public void Return() { }
    }
}

namespace FishNet.Object {
    public class ServerRpcAttribute : Attribute {
        public bool RequireOwnership { get; set; } = true;
    }

    public class ObserversRpcAttribute : Attribute {
        public bool ExcludeOwner { get; set; }
        public bool BufferLast { get; set; }
    }

    public class NetworkBehaviour : MonoBehaviour {
        public NetworkConnection Owner { get; internal set; }
        public bool IsServerInitialized { get; internal set; }
        public bool IsClientInitialized { get; internal set; }
        public bool IsHostInitialized { get; internal set; }
        public bool IsOwner { get; internal set; }
        internal NetworkManager NetworkManager;

        public ServerManager ServerManager => NetworkManager.ServerManager;
        public ClientManager ClientManager => NetworkManager.ClientManager;
        public TimeManager TimeManager => NetworkManager.TimeManager;
        public RollbackManager RollbackManager => NetworkManager.RollbackManager;

        public virtual void OnStartNetwork() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
    }
}

namespace FishNet.Object.Synchronizing {
    public class SyncVar<T> : ICloneable {
        private T value;

        public event Action<T, T, bool> OnChange;

        public T Value {
            get => value;
            set {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;
                T prev = this.value;
                this.value = value;
                OnChange?.Invoke(prev, value, true);
            }
        }

        public object Clone() {
            return new SyncVar<T> { value = value };
        }
    }
}

namespace FishNet.CodeGenerating {
    public static class RpcGuard {
        // Called first in each [ObserversRpc] method: it runs on the host's client, but not for the
        // host's own object when the RPC excludes the owner.
        public static bool SkipObserversRpc(NetworkBehaviour nb, bool excludeOwner) {
            return !nb.IsClientInitialized || (excludeOwner && nb.IsOwner);
        }
    }
}
