/*
 * Keeps one HttpCond per destination and routes each body to it, creating the batch on first use.
 */
using System;
using System.Collections;

namespace HttpComm
{
	public class HttpCondTable
	{
		private Hashtable m_hashHttpCond = new Hashtable();


		public HttpCondTable()
		{
		}

		public void Add(string host, int port, string uri, string body, HttpCond.ProcessSendHttpDelegate sender, Sender.ProcessResponseDelegate response)
		{
			// Parts are joined without separators, so host "a", port 80 and uri "/x" give "a80/x".
			string key = host + port + uri;
			HttpCond httpCond;

			lock(this)
			{
				if(this.m_hashHttpCond.Contains(key))
				{
					httpCond = (HttpCond)this.m_hashHttpCond[key];
					httpCond.Add(body);
				}
				else
				{
					httpCond = new HttpCond(host, port, uri, response);
					// Assigned before the first Add so that body can be flushed; for an existing
					// key the sender and response arguments are not used.
					httpCond.m_sendHttp = sender;
					httpCond.Add(body);
					this.m_hashHttpCond.Add(key, httpCond);
				}
			}
		}

		public void ForceSend()
		{
			System.Collections.IDictionaryEnumerator enumerator = m_hashHttpCond.GetEnumerator();
			while (enumerator.MoveNext())
			{
				HttpCond cond = (HttpCond)enumerator.Value;
				if(cond != null)
				{
					cond.ForceSend();
				}
			}
		}
	}
}
