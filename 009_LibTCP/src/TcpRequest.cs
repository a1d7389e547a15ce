/*
 * Keeps one TCP connection, opened when the object is built, and sends raw bytes or ASCII text
 * over it and reads ASCII replies from it. A missing client or an unreadable stream sets the
 * inherited Error to ERR_ERROR rather than throwing, so callers check Error after each call.
 */
using System.Net.Sockets;

namespace LibTCP
{
    using System.Diagnostics;
    using System;
    using System.Text;
    using LibCommon;

    /// <summary>
    /// Represents client class that supports TCP protocol
    /// </summary>
    public class TcpRequest : ErrorResult
    {
        TcpClient m_client = null;
        static TraceSwitch mySwitch = new TraceSwitch("AppSwitch", "LibTCP");

        public TcpRequest(string hostname, int port)
        {
            // The TcpClient constructor connects at once, so an unreachable host fails here, not
            // at Send.
            m_client = new TcpClient(hostname,port);
        }

        public NetworkStream Send(Byte[] data)
        {
            if (m_client != null)
            {
                NetworkStream stream = m_client.GetStream();
                stream.Write(data, 0, data.Length);
                return stream;
            }
            else
            {
                // ERR_ERROR marks a missing connection; no exception is thrown.
                Error = ERR_ERROR;
                return null;
            }
        }

        public NetworkStream Send(string message)
        {
            // ASCII encoding replaces characters outside ASCII with '?', so such text is not sent
            // unchanged.
            Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);
            return Send(data);
        }

        public void Close()
        {
            if (m_client != null)
            {
                m_client.Close();
            }
        }
        /// <summary>
        /// Receive string from TCPClient
        /// </summary>
        public string Receive()
        {
            string rs = String.Empty;
            if (m_client != null)
            {
                NetworkStream stream = m_client.GetStream();

                if (stream.CanRead)
                {
                    Byte[] buffer = new Byte[1024];
                    int bReads = 0;
                    // Reads repeat only while bytes are already buffered; e.g. 3000 buffered bytes
                    // take three reads of up to 1024 bytes.
                    do
                    {
                        bReads = stream.Read(buffer, 0, buffer.Length);
                        rs += System.Text.Encoding.ASCII.GetString(buffer, 0, bReads);

                    }
                    while (stream.DataAvailable);
                }
                else
                {
                    Error = ERR_ERROR;
                }
            } 
            else // no client
            {
                Error = ERR_ERROR;
            }
            // On error this is still the empty string, so callers must check Error.
            return rs;
        }
    }
}
