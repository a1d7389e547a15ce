using System;
using System.Net;
using System.Text;
using System.IO;
using System.Diagnostics;
using LibCommon;

namespace LibHTTP
{
    /// <summary>Base class for representing a request.</summary>
    public class HttpRequest : ErrorResult
    {
        private HttpWebRequest m_webRequest;
        private string m_method = string.Empty;
        private string m_uri = string.Empty;
        private string m_version = string.Empty;
        private string m_Host = string.Empty;
        private string m_Accept = string.Empty;
        private string m_UserAgent = string.Empty;
        private string m_Connection = string.Empty;
        private string m_Referer = string.Empty; 

        // Headers: 
        private WebHeaderCollection m_headers = new WebHeaderCollection();
        HttpWebResponse m_response = null;

        private static TraceSwitch mySwitch =
                 new TraceSwitch("AppSwitch", "LibHTTP");

        /// <summary>Constructor. </summary>
        public HttpRequest()
        {
        }

        /// <summary>Set the method.</summary>
        public string Method
        {
            set
            {
                m_method = value;
            }
        }

        /// <summary>Set the URI.</summary>
        public string Uri
        {
            set
            {
                m_uri = value;
            }
        }

        /// <summary>Set the version.</summary>
        public string Version
        {
            set
            {
                m_version = value;
            }
        }

        /// <summary>Add a header and its value.</summary>
        public void AddHeader(string header, string val)
        {
            // These headers cannot be added through the Headers collection of an HttpWebRequest,
            // so they are kept apart and applied through their own properties in Go. The
            // comparison is case-sensitive, so a name such as "host" falls through to the generic
            // collection.
            if (header.CompareTo("Host") == 0)
            {
                m_Host = val;
            }
            else if (header.CompareTo("Accept") == 0)
            {
                m_Accept = val;
            }
            else if (header.CompareTo("User-Agent") == 0)
            {
                m_UserAgent = val;
            }
            else if (header.CompareTo("Connection") == 0)
            {
                m_Connection = val;
            }
            else if (header.CompareTo("Referer") == 0)
            {
                m_Referer = val;
            }
            else if (header.CompareTo("Accept-Encoding") == 0)
            {
            }
            else
            {
                // Other headers are collected here and copied onto the request in Go.
                m_headers.Add(header, val);
            }
        }

        /// <summary>Do the request and get the response.</summary>
        public void Go()
        {

            try
            {
                this.Error = ERR_SUCCESS;
                Uri resource = new Uri(new Uri("http://"+m_Host), m_uri , true);

                m_webRequest = (HttpWebRequest)WebRequest.Create(resource.AbsoluteUri);

                if (m_method.Length > 0)
                {
                    m_webRequest.Method = m_method;
                }

                if (m_version.Length > 0)
                {
                    // Only the exact string "1.0" selects HTTP/1.0. Any other non-empty value,
                    // such as "2.0", falls back to HTTP/1.1. An empty version leaves the framework
                    // default.
                    if (m_version.CompareTo("1.0") == 0)
                    {
                        m_webRequest.ProtocolVersion = HttpVersion.Version10;
                    }
                    else
                    {
                        m_webRequest.ProtocolVersion = HttpVersion.Version11;
                    }
                }

                if (m_Accept.Length > 0)
                {
                    m_webRequest.Accept = m_Accept;
                }

                if (m_UserAgent.Length > 0)
                {
                    m_webRequest.UserAgent = m_UserAgent;
                }

                if (m_Referer.Length > 0) 
                {
                    m_webRequest.Referer = m_Referer;
                }

                if (m_Connection.Length > 0)
                {
                    if (m_Connection.CompareTo("Keep-Alive") == 0)
                    {
                        m_webRequest.KeepAlive = true;

                        // Sets the behavior of a client or server to use keep-alives
                        // on persistent connections.  In most cases generic behavior is preferred.

                        // Generic Keep-Alive behavior is suitable when you want to delegate
                        // connection management to HttpWebRequest.KeepAlive.  This object
                        // specifies whether connections to Internet resources can be shared.
                        // HttpWebRequest.KeepAlive uses a heuristic to decide whether a given
                        // connection should be kept alive when communicating with an
                        // HTTP/1.1 and later server.  If the server doesn't support
                        // HTTP/1.1 or Keep-Alive, the connection is lost.  This setting applies to
                        // versions of HTTP that include the persistent connection concept.  When
                        // HttpWebRequest.KeepAlive is true, the heuristic normally determines
                        // whether to attempt keeping the connection alive.  In production
                        // environments, you should retry requests that return indications of
                        // a lost connection.  Default value for this setting is true.
                        // Consult ServicePointManager for relevant settings.

                        // Consult your specific system administrator help resources for more details.  Good
                        // places to look include web servers, cache servers, firewalls, and
                        // proxy servers.
                    }
                    else if (String.Compare(m_Connection, "close", true) == 0)
                    {
                        // The Connection property refuses close; KeepAlive sends it.
                        m_webRequest.KeepAlive = false;
                    }
                    else
                    {
                        m_webRequest.Connection = m_Connection;
                    }
                }

                // Headers with empty values are skipped rather than sent blank. A restricted
                // header arriving here makes Add throw, and the whole request then fails as Error
                // 1.
                for (int t = 0; t < m_headers.Count; t++)
                {
                    string key = m_headers.GetKey(t);
                    string val = m_headers[key];
                    if (val.Length > 0)
                    {
                        m_webRequest.Headers.Add(key, val);
                    }
                }

                // Non-success status codes make GetResponse throw a WebException, so m_response is
                // only assigned for a successful reply.
                m_response = (HttpWebResponse)m_webRequest.GetResponse();
            }
            catch (WebException e)
            {
                // An error status carries its response, which holds the connection until closed.
                if (e.Response != null)
                {
                    e.Response.Close();
                }
                // Error codes are 0 for success, 2 for a timeout and 1 for any other failure.
                // Error is cleared at the start of every call.
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    this.Error = ERR_TIMEOUT;
                }
                else
                {
                    this.Error = ERR_ERROR;
                }
            }
            catch (System.Exception )
            {
                this.Error = ERR_ERROR;
            }
        }


        /// <summary>Get the web response.</summary>
        public HttpWebResponse GetResponse()
        {
            // This is null until a request succeeds.
            return m_response;
        }

        /// <summary>
        /// The body is decoded as UTF-8 whatever charset the server declares. An empty string is
        /// returned when there is no response.
        /// </summary>
        public string GetResponseString()
        {
            if (m_response != null)
            {
                // Get the response stream.
                StringBuilder build = new StringBuilder();

                Stream resStream = m_response.GetResponseStream();
                Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader readStream = new StreamReader(resStream, encode);
                Char[] read = new Char[256];
                // The body is read in 256-character chunks. Read returns 0 only at the end of the
                // stream.
                int count = readStream.Read(read, 0, 256);
                while (count > 0)
                {
                    // Append the characters read to the result.
                    String str = new String(read, 0, count);
                    build.Append(str);
                    count = readStream.Read(read, 0, 256);
                }
                // Closing releases the connection, so the body can be read only through this first
                // call.
                m_response.Close();

                return build.ToString();
            }

            return string.Empty;

        }
    }
}
