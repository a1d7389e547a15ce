// Stands in for Interop.SHDocVw, the COM interop assembly of Internet Explorer's browser
// (InternetExplorerClass), with only the members LibWeb's WebPlayer calls. It shows no window:
// Navigate2 fetches the URL over HTTP on a background thread (GET, or POST with the given post
// data bytes and CRLF-separated header lines) and then raises DocumentComplete as the top-level
// browser.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace SHDocVw
{
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

	public interface IWebBrowser
	{
		bool TopLevelContainer { get; }
	}

	public class InternetExplorerClass : IWebBrowser
	{
		HttpWebRequest m_request;

		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		public bool Silent { get; set; }
		public bool RegisterAsBrowser { get; set; }
		public bool Visible { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }

		/// <summary>This browser has no frames: it is always the top-level container.</summary>
		public bool TopLevelContainer
		{
			get { return true; }
		}

		/// <summary>Closes the browser: a page still loading is stopped and completes no more.</summary>
		public void Quit()
		{
			HttpWebRequest request = Interlocked.Exchange(ref m_request, null);
			if (request != null)
			{
				request.Abort();
			}
		}

		public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create((string)URL);
			byte[] post = PostData as byte[];
			request.Method = post != null ? "POST" : "GET";
			// The browser sends a POST body at once, without asking for "100 Continue" first.
			request.ServicePoint.Expect100Continue = false;
			if (post != null)
			{
				request.ContentType = "application/x-www-form-urlencoded";
			}
			SetHeaders(request, Headers as string);

			HttpWebRequest previous = Interlocked.Exchange(ref m_request, request);
			if (previous != null)
			{
				previous.Abort();
			}

			string url = (string)URL;
			Thread thread = new Thread(delegate() { Load(request, post, url); });
			thread.IsBackground = true;
			thread.Start();
		}

		void Load(HttpWebRequest request, byte[] post, string url)
		{
			try
			{
				if (post != null)
				{
					request.ContentLength = post.Length;
					using (Stream stream = request.GetRequestStream())
					{
						stream.Write(post, 0, post.Length);
					}
				}
				using (WebResponse response = request.GetResponse())
				{
					ReadAll(response);
				}
			}
			catch (WebException e)
			{
				// An error status still brings a page (the server's or the browser's own).
				if (e.Response != null)
				{
					ReadAll(e.Response);
					e.Response.Close();
				}
			}

			// A request stopped by Quit or by a newer Navigate2 completes nothing.
			if (Interlocked.CompareExchange(ref m_request, null, request) != request)
			{
				return;
			}
			DWebBrowserEvents2_DocumentCompleteEventHandler handler = DocumentComplete;
			if (handler != null)
			{
				object urlObject = url;
				handler(this, ref urlObject);
			}
		}

		static void ReadAll(WebResponse response)
		{
			using (Stream stream = response.GetResponseStream())
			{
				byte[] buffer = new byte[8192];
				while (stream.Read(buffer, 0, buffer.Length) > 0)
				{
				}
			}
		}

		/// <summary>Headers come as "Name: value" lines, each ended by CRLF.</summary>
		static void SetHeaders(HttpWebRequest request, string headers)
		{
			if (headers == null)
			{
				return;
			}
			foreach (string line in headers.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = line.IndexOf(':');
				if (colon <= 0)
				{
					continue;
				}
				string name = line.Substring(0, colon).Trim();
				string value = line.Substring(colon + 1).Trim();
				// The headers HttpWebRequest keeps for itself are set through its properties.
				switch (name.ToLowerInvariant())
				{
					case "content-type": request.ContentType = value; break;
					case "accept": request.Accept = value; break;
					case "referer": request.Referer = value; break;
					case "user-agent": request.UserAgent = value; break;
					case "content-length": break;
					default: request.Headers[name] = value; break;
				}
			}
		}
	}
}
