/*
 * Tests the HttpComm server, Sender, Connection and HttpCondTable. The server test starts Server
 * on a free loopback port with an echo handler. It feeds the server malformed and fragmented
 * requests over raw sockets, then concurrent Sender requests and a Connection, and after Stop it
 * checks that the port refuses connections. The HttpCondTable tests check that bodies grouped by
 * host, port and uri are joined and sent once a sixth arrives, when forced, or by a timer after
 * about five seconds.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HttpComm;
using Xunit;

namespace Tests.HttpComm
{
    public class ServerTests
    {
        /// <summary>
        /// Echoes the verb, uri and body joined by spaces, so each assertion shows exactly what the
        /// server parsed.
        /// </summary>
        static HttpMessage Echo(HttpMessage request)
        {
            HttpMessage response = new HttpMessage { Version = "HTTP/1.1", Status = "200", Reason = "OK" };
            response.Body = Encoding.UTF8.GetBytes(request.Verb + " " + request.RequestUri + " " + Encoding.UTF8.GetString(request.Body));
            return response;
        }

        static HttpMessage Request(string body)
        {
            return new HttpMessage { Verb = "POST", RequestUri = "/result", Version = "HTTP/1.1", Body = Encoding.UTF8.GetBytes(body) };
        }

        static Socket Connect(int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // The server may not be listening yet, so the connect is tried up to 101 times, 50 ms
            // apart, before the last SocketException is rethrown.
            for (int i = 0; ; i++)
            {
                try { socket.Connect(IPAddress.Loopback, port); return socket; }
                catch (SocketException) { if (i == 100) throw; Thread.Sleep(50); }
            }
        }

        // Sends each part after a pause (null: closes its sending side) and reads the answer.
        static string Raw(int port, params string[] parts)
        {
            Socket raw = Connect(port);
            raw.ReceiveTimeout = 10000;
            foreach (string part in parts)
            {
                // The 300 ms pause makes the server receive each part as a separate read, which
                // tests its handling of requests split across reads.
                Thread.Sleep(300);
                if (part == null) raw.Shutdown(SocketShutdown.Send); else raw.Send(Encoding.ASCII.GetBytes(part));
            }
            HttpMessage answer = new HttpMessage();
            // The stream owns the socket, so the socket is closed along with the stream.
            answer.Receive(new NetworkStream(raw, true));
            // A 400 answer has an empty body, which leaves the trailing space in the expected
            // strings.
            return answer.Status + " " + answer.Reason + " " + Encoding.UTF8.GetString(answer.Body);
        }

        [Fact]
        public void ServerAnswersSendersConnectionsAndBadRequestsUntilStopped()
        {
            // Port 0 makes the system pick an unused port; the probe is stopped so the server can
            // bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server.Start("127.0.0.1", port, Echo);
            try
            {
                Socket raw = Connect(port);
                raw.Send(Encoding.ASCII.GetBytes("garbage\r\n\r\n"));
                byte[] buffer = new byte[256];
                raw.ReceiveTimeout = 10000;
                // The raw bytes are checked so the exact status line, including its version and
                // reason text, is verified.
                Assert.StartsWith("HTTP/1.1 400 Bad request\r\n", Encoding.ASCII.GetString(buffer, 0, raw.Receive(buffer)));
                raw.Close();
                Assert.Equal("400 Bad request ", Raw(port, "POST /x HTTP/1.1\r\nNoColon\r\n\r\n"));
                // The request line is cut off and the send side is shut down, so the server sees
                // the end of the stream mid-request.
                Assert.Equal("400 Bad request ", Raw(port, "POST /x HT", null));
                // Head and body arrive in four pieces, the body split as "ab" and "c"; the server
                // joins them using Content-Length 3.
                Assert.Equal("200 OK POST /x abc", Raw(port, "POST /x HTTP/1.1\r\n", "Content-Length: 3\r\n", "\r\nab", "c"));
                // Only two of the three announced body bytes arrive before the close, which gives
                // 400.
                Assert.Equal("400 Bad request ", Raw(port, "POST /x HTTP/1.1\r\nContent-Length: 3\r\n\r\nab", null));

                // Sender callbacks run on other threads, so the list is synchronized.
                ArrayList answers = ArrayList.Synchronized(new ArrayList());
                for (int i = 0; i < 20; i++)
                    Sender.SendRequest("127.0.0.1", port, Request("one"), r => answers.Add(r.Status + " " + Encoding.UTF8.GetString(r.Body)));
                // Waits up to 10 s (200 × 50 ms) for all twenty answers.
                for (int i = 0; i < 200 && answers.Count < 20; i++) Thread.Sleep(50);
                Assert.Equal(20, answers.Count);
                Assert.Equal("200 POST /result one", answers[0]);

                Connection connection = new Connection(Connect(port), null);
                // ThreadProc runs on its own thread, started before SendRequest is called.
                new Thread(connection.ThreadProc).Start();
                HttpMessage response = connection.SendRequest(Request("two"));
                Assert.Equal("POST /result two", Encoding.UTF8.GetString(response.Body));
            }
            finally { Server.Stop(); }
            // After Stop, a short pause is followed by a connect that must fail, which shows that
            // the listener was closed.
            Thread.Sleep(200);
            Assert.Throws<SocketException>(() => new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp).Connect(IPAddress.Loopback, port));
        }
    }

    public class HttpCondTableTests
    {
        [Fact]
        public void BodiesAreGroupedAndSentPastFiveOrWhenForced()
        {
            ArrayList sent = ArrayList.Synchronized(new ArrayList());
            // Records host, port and uri, then the joined body; returning null is all this stub
            // does.
            HttpCond.ProcessSendHttpDelegate send = (host, port, uri, body, response) => { sent.Add(host + port + uri + " " + body); return null; };
            HttpCondTable table = new HttpCondTable();
            for (int i = 1; i <= 6; i++)
            {
                // Port 1 receives bodies 1 to 6 and is sent as "123456" when the sixth arrives;
                // port 2's three bodies stay queued.
                table.Add("h", 1, "/a", i.ToString(), send, null);
                if (i <= 3) table.Add("h", 2, "/a", "x", send, null);
            }
            Assert.Equal(new object[] { "h1/a 123456" }, sent.ToArray());
            // ForceSend flushes the three queued "x" bodies of port 2 as one "xxx".
            table.ForceSend();
            Assert.Equal(new object[] { "h1/a 123456", "h2/a xxx" }, sent.ToArray());
        }

        [Fact]
        public void TimerSendsWaitingBodiesAfterFiveSeconds()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            string sent = null;
            DateTime start = DateTime.Now;
            // A single body never reaches the count limit, so only the timer can send it.
            new HttpCondTable().Add("h", 1, "/t", "b", (host, port, uri, body, response) => { sent = body; done.Set(); return null; }, null);
            Assert.True(done.WaitOne(30000));
            Assert.Equal("b", sent);
            // Requires at least 4.5 s to have passed, allowing some slack around the five-second
            // period.
            Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(4.5));
        }
    }
}
