// Stand-in for Mirror's NetworkConnection and NetworkConnectionToClient: Send reaches the client
// of this process when this is its connection.
namespace Mirror
{
    public class NetworkConnection
    {
        public int connectionId { get; }
        public bool isReady;
        public NetworkIdentity identity { get; internal set; }

        public NetworkConnection(int networkConnectionId) => connectionId = networkConnectionId;
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId) { }

        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            if (this == NetworkServer.localConnection) NetworkClient.Receive(message);
        }

        public void Disconnect() => NetworkServer.Disconnect(this);
    }
}
