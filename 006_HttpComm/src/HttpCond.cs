/*
 * Batches string bodies for one destination and posts them concatenated through the m_sendHttp
 * delegate. A flush happens when Add leaves more than COUNT_SEND bodies waiting, on each timer
 * tick every TIMER_SEND milliseconds, or on ForceSend. The body list and flag are guarded by
 * locking the instance because the timer fires on another thread.
 */
using System;
using System.Timers;
using System.Collections;

namespace HttpComm
{
	public class HttpCond
	{
		private const int TIMER_SEND = 5000;
		private const int COUNT_SEND = 5;

		private bool m_bMustSend = false;
		private string m_Host;
		private string m_Uri;
		private int m_Port;
		private Sender.ProcessResponseDelegate m_Response;

		public delegate string ProcessSendHttpDelegate(string host, int port, string uri, string body, Sender.ProcessResponseDelegate response);
		public ProcessSendHttpDelegate m_sendHttp = null;

		private System.Timers.Timer m_aTimer = new System.Timers.Timer(); // timer to send HTTP every configured interval.
		private ArrayList m_Body = new ArrayList();

		public HttpCond(string host, int port, string uri, Sender.ProcessResponseDelegate response)
		{
			this.m_Host = host;
			this.m_Port = port;
			this.m_Uri = uri;
			this.m_Response = response;
			this.m_bMustSend = false;

			this.StartTimer();
		}

		public void Add(string body)
		{
			lock(this)
			{
				this.m_Body.Add(body);
			}
			// With COUNT_SEND at 5, the sixth pending body makes Check true and flushes all six;
			// fewer wait for the timer.
			this.Send(this.Check());
		}

		private void StartTimer()
		{
			this.m_aTimer.Elapsed += new ElapsedEventHandler(OnTimer);   
			this.m_aTimer.Interval = TIMER_SEND;   
			this.m_aTimer.Enabled = true;   
		}

		public void OnTimer(Object source, ElapsedEventArgs e)
		{
			lock(this)
			{
				this.m_bMustSend = true; 
			}
			this.Send(true);
		}

		public void ForceSend()
		{
			this.Send(true);
		}

		private void Send(bool check)
		{
			// Send(false) does nothing; only a true check flushes.
			if(check)
			{
				string strBody;
				int x;

				lock(this)
				{
					this.m_bMustSend = false;

					if(this.m_Body.Count > 0)
					{
						// Stopping and restarting the timer around a flush restarts the interval,
						// so the next tick comes a full TIMER_SEND after it.
						this.m_aTimer.Stop(); // stop timer
						
						// over-ride for sending COND
						if(m_sendHttp != null)
						{
							strBody = string.Empty;

							//Prepare Body
							for(x = 0; x < this.m_Body.Count; x++)
							{
								strBody = strBody + ((string) this.m_Body[x]);						
							}

							m_sendHttp(m_Host, m_Port, m_Uri, strBody, m_Response);
						}

						this.m_Body.Clear();

						this.m_aTimer.Start(); //re-start timer 
					}
				}
			}
		}

		private bool Check()
		{
			return (this.m_bMustSend || m_Body.Count > COUNT_SEND);
		}
	}
}
