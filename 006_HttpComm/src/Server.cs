/*
 * Accepts TCP connections on a resolved host and port and serves each on its own Connection thread
 * using the supplied request delegate. Start keeps a single static instance, replacing any earlier
 * reference. Stop sets the stop flag and stops the listener, which ends the blocking accept with
 * an exception so the loop exits.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace HttpComm
{
	/// <summary>
	/// Called on a worker thread for each incoming request; the message it returns is sent back
	/// with the request's correlation id.
	/// </summary>
	public delegate HttpMessage ProcessRequestDelegate(HttpMessage request);

	public class Server
	{
		private int _port;
		private ProcessRequestDelegate _request;
		private string _hostname;

		public static void Start(string hostname, int port, ProcessRequestDelegate request)
		{
			m_server = new Server(hostname, port, request);

			Thread thread = new Thread(new ThreadStart(m_server.ThreadProc));
			thread.Start();
		}

		public static void Stop()
		{
			if(m_server != null)
			{
				m_server.m_bStop = true;
				if(m_server.listener != null) 
					m_server.listener.Stop();  //Stop of TCP listener will cause thread to get fall out of loop.
			}
		}

		private static Server m_server = null;

		public volatile bool m_bStop = false;
		public TcpListener listener = null;

		public Server(string hostname, int port, ProcessRequestDelegate request)
		{
			this._hostname = hostname;
			this._port = port;
			this._request = request;
		}

		public void ThreadProc()
		{
			try 
			{
				IPAddress addr = Dns.Resolve(this._hostname).AddressList[0];
				listener = new TcpListener(addr, this._port);
				listener.Start();

				while (!m_bStop)
				{
					Socket socket = listener.AcceptSocket();
					Connection connection = new Connection(socket, this._request);
					Thread thread = new Thread(new ThreadStart(connection.ThreadProc));
					thread.Start();
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
			}
			finally 
			{
				//Notify that server has been stopped.
				Console.WriteLine("Server stopped.");
			}
		}
	}
}
