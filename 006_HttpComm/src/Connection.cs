/*
 * Carries correlated HTTP-style messages both ways over one socket. A shared synchronized table
 * pairs requests with replies: BeginSendMessage stores a wait object under the request's
 * correlation id, ProcessResponse replaces that entry with the reply keyed by the wait object and
 * signals it, and EndSendMessage waits, takes the reply and removes it. ThreadProc reads a single
 * message and routes it by whether it is a response. Incoming requests are queued and answered on
 * a new thread through DelegateRequest.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections;

namespace HttpComm
{
	public class Connection : IDisposable
	{
		private Socket _socket;
		private NetworkStream _stream;
		/// <summary>
		/// Holds two kinds of key at once: correlation id strings for pending requests and wait
		/// objects for replies that have arrived.
		/// </summary>
		private Hashtable _table = Hashtable.Synchronized(new Hashtable());
		public ProcessRequestDelegate DelegateRequest;
		private Queue _queue = Queue.Synchronized(new Queue());

		public Connection(Socket socket, ProcessRequestDelegate delegateRequest)
		{
			this._socket = socket;
			// False means closing the stream leaves the socket open; Dispose closes the socket
			// itself.
			this._stream = new NetworkStream(this._socket, false);
			this.DelegateRequest = delegateRequest;
		}

		public void Dispose()
		{
			this._socket.Close();
		}

		public HttpMessage SendRequest(HttpMessage request)
		{
			return this.EndSendMessage(this.BeginSendMessage(request));
		}

		public IAsyncResult BeginSendMessage(HttpMessage request)
		{
			// Registered before sending: the response can arrive before Send returns.
			IAsyncResult async = new HttpAsyncResult();
			if(request.CorrelationID == string.Empty) request.CorrelationID = Guid.NewGuid().ToString();
			this._table[request.CorrelationID] = async;
			request.Send(this._stream);

			return async;
		}

		public HttpMessage EndSendMessage(IAsyncResult async)
		{
			if(!async.IsCompleted)
			{
				async.AsyncWaitHandle.WaitOne();
			}

			HttpMessage response = (HttpMessage)this._table[async];
			this._table.Remove(async);
			return response;
		}

		private void ProcessResponse(HttpMessage response)
		{
			HttpAsyncResult async = (HttpAsyncResult)this._table[response.CorrelationID];
			this._table.Remove(response.CorrelationID);
			this._table[async] = response;
			async.Set();
		}

		private void ProcessRequest(HttpMessage request)
		{
			this._queue.Enqueue(request);
			Thread thread = new Thread(new ThreadStart(this.ProcessRequestThreadProc));
			thread.Start();
		}

		private void ProcessRequestThreadProc()
		{
			try
			{
				// The lock keeps replies from concurrent request threads from interleaving on the
				// stream; a thread that finds the queue already drained ends at once.
				lock(this._stream)
				while(this._queue.Count > 0)
				{
					HttpMessage request = (HttpMessage)this._queue.Dequeue();
					HttpMessage response = this.DelegateRequest(request);
					response.CorrelationID = request.CorrelationID;
					response.Send(this._stream);
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
			}
		}

		public void ThreadProc()
		{
			try
			{
				HttpMessage request = new HttpMessage();
				request.Receive(this._stream);

				if(request.IsResponse)
				{
					this.ProcessResponse(request);
				}
				else
				{
					this.ProcessRequest(request);
				}
			}
			catch(HttpMessageException e)
			{
				Console.Error.WriteLine(e.Message);
				// Sends the error response built by the exception back to the peer.
				e.Error.Send(this._stream);
			}
			catch(SocketException e)
			{
				Console.Error.WriteLine(e.Message);
			}
			catch(System.IO.IOException e)
			{
				Console.Error.WriteLine(e.Message);
			}
		}
	}
}
