// Stand-in for Mirror's NetworkBehaviour, NetworkIdentity, NetworkMessage and the attributes the
// weaver reads. With no weaver, a [Command] or an Rpc runs where it is called.
using System;
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }
    }

    public class NetworkIdentity : MonoBehaviour { }

    public interface NetworkMessage { }

    public class SyncVarAttribute : Attribute { }
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    public class ClientRpcAttribute : Attribute { }
    public class TargetRpcAttribute : Attribute { }
    public class ServerAttribute : Attribute { }
}
