/*
 * Sends one request over a new connection and hands the reply to a callback. SendRequest resolves
 * the host, connects to its first address and starts a Connection reading thread. Send then stamps
 * a fresh correlation id and starts a worker whose ThreadProc begins the send, waits on the
 * completion handle, ends it and invokes the callback. Failures are written to standard error; if
 * connecting fails the socket is closed.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections;

namespace HttpComm
{
	public class Sender
	{
		private Connection _conn;
		private HttpMessage _request;
		private ProcessResponseDelegate _response;

		public delegate void ProcessResponseDelegate(HttpMessage response);

		public Sender(Connection conn, HttpMessage request, ProcessResponseDelegate response)
		{
			this._conn = conn;
			this._request = request;
			this._response = response;
		}

		protected void Wait(IAsyncResult[] asyncList)
		{
			ArrayList waitHandleList = new ArrayList();
			for(int i = 0; i < asyncList.Length; i++)
			{
				waitHandleList.Add(asyncList[i].AsyncWaitHandle);
			}
			WaitHandle[] waitHandleArray = (WaitHandle[])waitHandleList.ToArray(typeof(WaitHandle));
			// Returns as soon as any one of the handles is signalled, with no timeout.
			WaitHandle.WaitAny(waitHandleArray);
		}

		protected void Wait(IAsyncResult async)
		{
			ArrayList waitHandleList = new ArrayList();
			waitHandleList.Add(async.AsyncWaitHandle);
			WaitHandle[] waitHandleArray = (WaitHandle[])waitHandleList.ToArray(typeof(WaitHandle));
			WaitHandle.WaitAny(waitHandleArray);
		}

		public virtual void ThreadProc()
		{
			try
			{
				IAsyncResult async = this._conn.BeginSendMessage(this._request);

				// Entered even when the response is already in: Wait then returns at once.
				while(true)
				{
					this.Wait(async);

					if(async.IsCompleted)
					{
						HttpMessage response = this._conn.EndSendMessage(async);
						if(this._response != null)
						{
							this._response(response);
						}

						break;
					}
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
			}
		}

		private static void Send(Connection conn, HttpMessage request, Sender.ProcessResponseDelegate response)
		{
			// Overwrites any id the caller set, so every call gets a new one.
			request.CorrelationID = Guid.NewGuid().ToString();
			Sender worker = new Sender(conn, request, response);
			Thread aThread = new Thread(new ThreadStart(worker.ThreadProc));
			aThread.Start();
		}

		public static void SendRequest(string hostname, int port, HttpMessage request, Sender.ProcessResponseDelegate response)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				IPHostEntry hostEntry = Dns.GetHostByName(hostname);
				IPAddress[] addr = hostEntry.AddressList;
				IPEndPoint endPoint = new IPEndPoint(addr[0], port);

				socket.Connect(endPoint);
				Connection conn = new Connection(socket, null);
				Thread thread = new Thread(new ThreadStart(conn.ThreadProc));

				// Started before the send so the connection is already reading when the reply
				// arrives.
				thread.Start();

				Sender.Send(conn, request, response);
			}
			catch(Exception e)
			{
				socket.Close();
				Console.Error.WriteLine(e.Message);
			}
		}
	}
}
