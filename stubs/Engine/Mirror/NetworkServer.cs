// Stand-in for Mirror's NetworkServer and NetworkClient in one process: messages are handed to
// the other side's handlers at once; the local client holds NetworkServer.localConnection.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        private static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> Handlers = new Dictionary<Type, Action<NetworkConnectionToClient, object>>();
        private static int _nextId = 1;

        public static bool active { get; internal set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static NetworkConnectionToClient localConnection { get; private set; }

        /// <summary>
        /// requireAuthentication is ignored, so every registered message reaches its handler, while
        /// Mirror drops such messages from unauthenticated connections when it is true.
        /// </summary>
        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage => Handlers[typeof(T)] = (conn, msg) => handler(conn, (T)msg);

        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => Handlers.Remove(typeof(T));

        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            conn.identity = player.GetComponent<NetworkIdentity>();
            conn.isReady = true;
            if (conn != localConnection) return;
            foreach (Component c in player.Components.ToArray())
                if (c is NetworkBehaviour b) b.OnStartLocalPlayer();
        }

        internal static void Receive(NetworkConnectionToClient conn, object message)
        {
            if (conn != null && Handlers.TryGetValue(message.GetType(), out var handler)) handler(conn, message);
        }

        internal static NetworkConnectionToClient ConnectLocal()
        {
            localConnection = new NetworkConnectionToClient(_nextId++);
            connections[localConnection.connectionId] = localConnection;
            return localConnection;
        }

        internal static void Disconnect(NetworkConnectionToClient conn)
        {
            if (!connections.Remove(conn.connectionId)) return;
            Console.WriteLine($"[server] connection {conn.connectionId} closed");
            if (conn.identity != null)
            {
                if (conn == localConnection)
                    foreach (Component c in conn.identity.gameObject.Components.ToArray())
                        if (c is NetworkBehaviour b) b.OnStopLocalPlayer();
                UnityEngine.Object.Destroy(conn.identity.gameObject);
            }
            if (conn != localConnection) return;
            localConnection = null;
            NetworkManager.singleton?.StopClient();
        }
    }

    public static class NetworkClient
    {
        private static readonly Dictionary<Type, Action<object>> Handlers = new Dictionary<Type, Action<object>>();

        public static bool active { get; internal set; }
        public static bool isConnected => active && NetworkServer.localConnection != null;

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage => Handlers[typeof(T)] = msg => handler((T)msg);

        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => Handlers.Remove(typeof(T));

        /// <summary>
        /// The message reaches the server handler synchronously, within this call, rather than
        /// through the transport. With no local connection, Receive drops it without notice.
        /// </summary>
        public static void Send<T>(T message) where T : struct, NetworkMessage => NetworkServer.Receive(NetworkServer.localConnection, message);

        internal static void Receive(object message)
        {
            if (Handlers.TryGetValue(message.GetType(), out var handler)) handler(message);
        }
    }
}
