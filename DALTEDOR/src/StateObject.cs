using System.Text;
using System.Net.Sockets;

namespace DALTEDOR
{
    /// <summary>
    /// Holds one socket's receive state; each read fills at most BufferSize bytes.
    /// </summary>
    public class StateObject
    {
        // Client  socket.
        public Socket workSocket = null;
        // Size of receive buffer.
        public const int BufferSize = 1024;
        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];
        // Received data string.
        public StringBuilder sb = new StringBuilder();
    }
}
