/*
 * Runs TcpRequest against a loopback listener on a port the system chooses. A peer thread reads
 * one message and writes it back prefixed with "pong ", so Send, Receive and Error can be checked
 * end to end.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LibTCP;
using Xunit;

namespace Tests.LibTCP
{
    public class TcpRequestTests
    {
        [Fact]
        public void SendsStringAndReceivesPeersReply()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string heard = null;
            Thread peer = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    byte[] buffer = new byte[64];
                    // One Read of up to 64 bytes is taken as the whole message, which is enough
                    // for the short "ping" sent here.
                    heard = Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
                    byte[] reply = Encoding.ASCII.GetBytes("pong " + heard);
                    client.GetStream().Write(reply, 0, reply.Length);
                }
            });
            peer.Start();
            TcpRequest request = new TcpRequest("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Assert.NotNull(request.Send("ping"));
            Assert.Equal("pong ping", request.Receive());
            Assert.Equal(0, request.Error);
            request.Close();
            // The 10-second Join limit fails the test instead of hanging if the peer thread never
            // finishes.
            Assert.True(peer.Join(10000));
            listener.Stop();
        }
    }
}
