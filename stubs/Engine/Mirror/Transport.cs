// Stand-in for Mirror's Transport, PortTransport and TelepathyTransport: only the port, as the
// client and server of this process meet without a socket.
using UnityEngine;

namespace Mirror
{
    public abstract class Transport : MonoBehaviour
    {
        public static Transport active;
    }

    public interface PortTransport
    {
        ushort Port { get; set; }
    }

    public class TelepathyTransport : Transport, PortTransport
    {
        public ushort port = 7777;
        public ushort Port { get => port; set => port = value; }
    }
}
