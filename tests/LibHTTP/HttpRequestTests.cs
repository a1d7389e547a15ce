/*
 * Tests LibHTTP.HttpRequest against a small loopback server. It checks that the method, uri,
 * version and headers reach the server and that a 200 body comes back. A 500 answer or a refused
 * connection must set Error to 1 with an empty response, and Connection header values must not
 * break a request.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LibHTTP;
using Xunit;

namespace Tests.LibHTTP
{
    public class HttpRequestTests
    {
        // Answers requests (one by default) on a free loopback port with the given status and
        // body, keeping the last request's head for the test.
        class OneShotServer
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which is read once the listener has
            /// started.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public string Head;
            public int Port;

            public OneShotServer(string status, int requests = 1)
            {
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // A background thread does not keep the process alive if the expected requests
                // never arrive.
                new Thread(() =>
                {
                    for (int i = 0; i < requests; i++)
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        StringBuilder head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)stream.ReadByte());
                        Head = head.ToString();
                        // Every answer carries the same five-byte body "hello" and closes the
                        // connection.
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello");
                        stream.Write(reply, 0, reply.Length);
                    }
                    // After the set number of requests the listener stops, so later connects are
                    // refused.
                    listener.Stop();
                }) { IsBackground = true }.Start();
            }
        }

        static HttpRequest Request(int port)
        {
            HttpRequest request = new HttpRequest();
            request.Method = "GET";
            request.Uri = "/page?q=1";
            // Version "1.0" must appear as "HTTP/1.0" in the request line.
            request.Version = "1.0";
            request.AddHeader("Host", "127.0.0.1:" + port);
            request.AddHeader("Accept", "text/html");
            request.AddHeader("User-Agent", "agent/1");
            request.AddHeader("Referer", "http://127.0.0.1/from");
            request.AddHeader("X-Test", "yes");
            return request;
        }

        [Fact]
        public void RequestCarriesMethodVersionAndHeadersAndReturnsBody()
        {
            OneShotServer server = new OneShotServer("200 OK");
            HttpRequest request = Request(server.Port);
            request.Go();
            Assert.Equal(0, request.Error);
            Assert.Equal("hello", request.GetResponseString());
            Assert.StartsWith("GET /page?q=1 HTTP/1.0\r\n", server.Head);
            foreach (string header in new[] { "Accept: text/html", "User-Agent: agent/1", "Referer: http://127.0.0.1/from", "X-Test: yes" })
                Assert.Contains("\r\n" + header + "\r\n", server.Head);
        }

        [Fact]
        public void ErrorStatusAndRefusedConnectionGiveError1()
        {
            OneShotServer server = new OneShotServer("500 Internal Server Error");
            HttpRequest request = Request(server.Port);
            request.Go();
            Assert.Equal(1, request.Error);
            // The server sent "hello" with the 500, yet the response reads as empty once the
            // status is an error.
            Assert.Equal(string.Empty, request.GetResponseString());

            // A port is reserved and released with nothing listening on it, so the connect is
            // refused.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            request = Request(port);
            request.Go();
            Assert.Equal(1, request.Error);
        }

        [Fact]
        public void ConnectionHeaderIsSentWithoutAReferer()
        {
            // Mono sends its own keep-alive on the first request to a server, before it knows the
            // server speaks HTTP/1.1, so the header is looked for on the last; close must not fail.
            OneShotServer server = new OneShotServer("200 OK", 3);
            // Each value gets its own connection, because the server closes after every answer.
            foreach (string connection in new[] { "", "close", "Upgrade" })
            {
                HttpRequest request = new HttpRequest();
                request.Method = "GET";
                request.Uri = "/";
                request.AddHeader("Host", "127.0.0.1:" + server.Port);
                request.AddHeader("Connection", connection);
                request.Go();
                Assert.Equal(0, request.Error);
                Assert.Equal("hello", request.GetResponseString());
            }
            // Head holds only the last request, the one sent with Upgrade.
            Assert.Contains("\r\nConnection: Upgrade\r\n", server.Head);
        }
    }
}
