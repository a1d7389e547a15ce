/*
 * Drives WebPlayer against a one-shot loopback HTTP server. The tests check the raw request it
 * sends, its Error codes for success, timeout and misuse, and the text built by Header and
 * PostData. OneRequestServer accepts one connection on a background task and reads until the
 * headers and any Content-Length body have arrived. It then optionally replies with a fixed page
 * and hands back what it read as the Request task's result. One test reaches internal types by
 * reflection to check that nested SetParameters/UnSetParameters calls leave a queried option as it
 * was before.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LibWeb;
using Xunit;

namespace Tests.LibWeb
{
    public class WebPlayerTests
    {
        /// <summary>Takes one HTTP request on a free loopback port; answers it with a page unless told not to.</summary>
        sealed class OneRequestServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, and Url reads the chosen port back from
            /// LocalEndpoint.
            /// </summary>
            readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Serve sets this on the worker task and Dispose closes it, so a connection the server
            /// never answers is still released.
            /// </summary>
            TcpClient m_client;
            public readonly Task<string> Request;

            public OneRequestServer(bool answer)
            {
                m_listener.Start();
                // Listening starts before the task runs, so a client may connect right after
                // construction. Serve runs on the thread pool, which leaves the test thread free
                // to drive the player.
                Request = Task.Run(() => Serve(answer));
            }

            public string Url
            {
                get { return "http://127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port + "/page"; }
            }

            string Serve(bool answer)
            {
                m_client = m_listener.AcceptTcpClient();
                NetworkStream stream = m_client.GetStream();
                MemoryStream seen = new MemoryStream();
                byte[] buffer = new byte[4096];
                int n, end = -1, length = 0;
                // Reading goes on while the end of the headers is unknown or fewer than end +
                // length bytes have been seen. It stops early when a read returns 0 because the
                // client closed.
                while ((end < 0 || seen.Length < end + length) && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    seen.Write(buffer, 0, n);
                    // All bytes seen so far are decoded again on each pass, so a blank line split
                    // across two reads is still found.
                    string text = Encoding.ASCII.GetString(seen.ToArray());
                    end = text.IndexOf("\r\n\r\n");
                    if (end >= 0)
                    {
                        // end becomes the offset of the first body byte. For example, a 120-byte
                        // header block with Content-Length: 17 keeps the loop going until 137
                        // bytes have been seen.
                        end += 4;
                        int at = text.IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase);
                        // A Content-Length found past the blank line is body text and counts as 0.
                        // The 15 skips the characters of "Content-Length:" itself.
                        length = at < 0 || at > end ? 0 : int.Parse(text.Substring(at + 15, text.IndexOf('\r', at) - at - 15).Trim());
                    }
                }
                if (answer)
                {
                    // Content-Length 13 matches "<html></html>". Connection: close, together with
                    // closing the client, marks the end of the response.
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: 13\r\nConnection: close\r\n\r\n<html></html>");
                    stream.Write(reply, 0, reply.Length);
                    m_client.Close();
                }
                return Encoding.ASCII.GetString(seen.ToArray());
            }

            public void Dispose()
            {
                // This runs whether or not Serve finished. Closing the client breaks off the
                // connection that was never answered in the timeout test.
                m_listener.Stop();
                if (m_client != null)
                {
                    m_client.Close();
                }
            }
        }

        [Fact]
        public void NavigateGetsPageAndCloseTwiceFails()
        {
            using (OneRequestServer server = new OneRequestServer(true))
            {
                WebPlayer player = new WebPlayer();
                player.Open();
                Assert.Equal((int)WebPlayer.Err.Succeed, player.Error);
                player.Navigate(server.Url, 10000);
                Assert.Equal((int)WebPlayer.Err.Succeed, player.Error);
                // The server's record of the request is read only after Navigate has returned,
                // with a 10-second bound on the task.
                Assert.True(server.Request.Wait(10000));
                Assert.StartsWith("GET /page HTTP/1.1\r\n", server.Request.Result);
                player.Close();
                Assert.Equal((int)WebPlayer.Err.Succeed, player.Error);
                // Closing a player that is already closed is expected to report Fail rather than
                // Succeed.
                player.Close();
                Assert.Equal((int)WebPlayer.Err.Fail, player.Error);
            }
        }

        [Fact]
        public void PostNavigateSendsBodyAndCookies()
        {
            using (OneRequestServer server = new OneRequestServer(true))
            {
                Header header = new Header();
                header.AddCookie("a", "1");
                header.AddCookie("b", "2");
                PostData data = new PostData();
                data.Add("name", "x y");
                data.Add("n", "1&2");
                WebPlayer player = new WebPlayer();
                player.Open();
                // This overload takes the encoded form body and the header text as strings. The
                // request that reaches the server must then be a POST carrying both.
                player.Navigate(server.Url, 10000, 0, data.ToString(), header.ToString(), null);
                Assert.Equal((int)WebPlayer.Err.Succeed, player.Error);
                Assert.True(server.Request.Wait(10000));
                string request = server.Request.Result;
                Assert.StartsWith("POST /page HTTP/1.1\r\n", request);
                Assert.Contains("\r\nCookie: a=1; b=2\r\n", request);
                // The body comes last, after the blank line. The space in "x y" becomes + and the
                // & inside "1&2" becomes %26, while the & between pairs stays.
                Assert.EndsWith("\r\n\r\nname=x+y&n=1%262", request);
                player.Close();
            }
        }

        [Fact]
        public void ServerThatNeverAnswersGivesTimeout()
        {
            using (OneRequestServer server = new OneRequestServer(false))
            {
                WebPlayer player = new WebPlayer();
                player.Open();
                // The server reads but never replies, so the 1000 ms limit should end in Timeout
                // rather than Fail.
                player.Navigate(server.Url, 1000);
                Assert.Equal((int)WebPlayer.Err.Timeout, player.Error);
                player.Close();
            }
        }

        [Fact]
        public void NavigateBeforeOpenOrWithoutUrlFails()
        {
            WebPlayer player = new WebPlayer();
            // Navigate before Open is expected to report Fail, whatever the URL.
            player.Navigate("http://127.0.0.1:1/", 1000);
            Assert.Equal((int)WebPlayer.Err.Fail, player.Error);
            player.Open();
            player.Navigate(null, 1000);
            Assert.Equal((int)WebPlayer.Err.Fail, player.Error);
            player.Close();
        }

        [Fact]
        public void NestedParametersRestoreTheSettingFoundFirst()
        {
            // Finalizers left by earlier tests run here, not between the two reads of the option.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            System.Reflection.Assembly lib = typeof(WebPlayer).Assembly;
            Type parameters = lib.GetType("LibWeb.Parameters"), wrapper = lib.GetType("LibWeb.Wininetwrapper");
            Func<int> bypass = () =>
            {
                // args[1] fills the by-ref slot, and Invoke writes the queried value back into the
                // array, where it is read.
                object[] args = { 64, 0 };
                wrapper.GetMethod("InternetQueryOption", new[] { typeof(int), typeof(int).MakeByRefType() }).Invoke(null, args);
                return (int)args[1];
            };
            int before = bypass();
            // Two sets followed by two unsets must end with the setting found before the first
            // set, not the one the second set found.
            foreach (string call in new[] { "SetParameters", "SetParameters", "UnSetParameters", "UnSetParameters" })
                parameters.GetMethod(call).Invoke(null, null);
            Assert.Equal(before, bypass());
        }

        [Fact]
        public void HeaderKeepsOneCookieLineAfterOtherHeaders()
        {
            Header header = new Header();
            header.AddCookie("a", "1");
            header.Add("X-Test", "v");
            header.AddCookie("b", "2");
            // Cookies added before and after another header still come out as one Cookie line,
            // placed last and joined by "; ".
            Assert.Equal("X-Test: v\r\nCookie: a=1; b=2\r\n", header.ToString());
        }

        [Fact]
        public void PostDataEncodesAndJoinsPairs()
        {
            PostData data = new PostData();
            data.Add("a b", "x&y");
            data.Add("c=d");
            // Keys and values are both encoded. The single string "c=d" has its = escaped as
            // lower-case %3d. After Clear, a lone key gives just "k", with no = or &.
            Assert.Equal("a+b=x%26y&c%3dd", data.ToString());
            data.Clear();
            data.Add("k");
            Assert.Equal("k", data.ToString());
        }
    }
}
