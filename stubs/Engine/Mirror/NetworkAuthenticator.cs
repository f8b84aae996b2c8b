// Stand-in for Mirror's NetworkAuthenticator: client accept raises OnClientAuthenticated, reject
// closes the connection.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mirror
{
    /// <summary>
    /// ServerAccept only prints a line here, while Mirror's also marks the connection authenticated
    /// and raises OnServerAuthenticated.
    /// </summary>
    public abstract class NetworkAuthenticator : MonoBehaviour
    {
        public UnityEvent OnClientAuthenticated = new UnityEvent();

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnClientAuthenticate() { }

        protected void ServerAccept(NetworkConnectionToClient conn) =>
            Console.WriteLine($"[server] connection {conn.connectionId} admitted");

        protected void ServerReject(NetworkConnectionToClient conn)
        {
            Console.WriteLine($"[server] connection {conn.connectionId} rejected");
            conn.Disconnect();
        }

        protected void ClientAccept() => OnClientAuthenticated.Invoke();

        protected void ClientReject() => NetworkServer.localConnection?.Disconnect();
    }
}
