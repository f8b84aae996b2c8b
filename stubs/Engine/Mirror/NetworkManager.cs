// Stand-in for Mirror's NetworkManager: server and client in one process. StartClient connects
// to the server of this process and runs the authenticator on both sides.
using System;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        public string networkAddress = "localhost";
        public Transport transport;
        public NetworkAuthenticator authenticator;

        public void Awake()
        {
            singleton = this;
            Transport.active = transport;
        }

        private void OnDestroy()
        {
            if (singleton == this) singleton = null;
        }

        public void StartServer()
        {
            if (NetworkServer.active) return;
            NetworkServer.active = true;
            Console.WriteLine($"[server] started on port {(transport as PortTransport)?.Port}");
            if (authenticator != null) authenticator.OnStartServer();
            // Every NetworkBehaviour on a live object gets OnStartServer here, while Mirror calls
            // it only on spawned networked objects.
            foreach (NetworkBehaviour b in Behaviours()) b.OnStartServer();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values.ToArray()) conn.Disconnect();
            foreach (NetworkBehaviour b in Behaviours()) b.OnStopServer();
            if (authenticator != null) authenticator.OnStopServer();
            NetworkServer.active = false;
            Console.WriteLine("[server] stopped");
        }

        /// <summary>
        /// Mirror connects through the transport to networkAddress, but this stub succeeds only
        /// when this process's own server is already active. It then admits the client
        /// synchronously, and otherwise stops the client at once.
        /// </summary>
        public void StartClient()
        {
            NetworkClient.active = true;
            if (authenticator != null) authenticator.OnStartClient();
            ushort? port = (Transport.active as PortTransport)?.Port;
            if (!NetworkServer.active)
            {
                Console.WriteLine($"[client] no server at {networkAddress}:{port}");
                StopClient();
                return;
            }
            Console.WriteLine($"[client] connected to {networkAddress}:{port}");
            NetworkServer.ConnectLocal();
            if (authenticator != null) authenticator.OnClientAuthenticate();
        }

        public void StopClient()
        {
            if (!NetworkClient.active) return;
            NetworkClient.active = false;
            NetworkServer.localConnection?.Disconnect();
            if (authenticator != null) authenticator.OnStopClient();
            Console.WriteLine("[client] stopped");
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        private static NetworkBehaviour[] Behaviours() =>
            GameObject.Live.SelectMany(go => go.Components).OfType<NetworkBehaviour>().ToArray();
    }
}
