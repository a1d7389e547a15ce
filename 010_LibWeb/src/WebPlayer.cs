using System;
using System.Reflection;
using SHDocVw;
using LibCommon;

namespace LibWeb
{
	/// <summary>
	/// WebPlayer is a simple Internet Explorer manipulation class.
	/// It performs a silent model operation. this will supply the following functions for Web server manipulation.
	/// Supported method: GET, POST, and any custom methods.
	/// </summary>
	public sealed partial class WebPlayer : ErrorResult
	{
		InternetExplorerClass	m_IExplorer = null;
		/// <summary>
		/// Signalled by OnDocumentComplete when the top-level document finishes; Navigate waits on
		/// it.
		/// </summary>
		System.Threading.AutoResetEvent m_are = new System.Threading.AutoResetEvent(false);
		private static System.Diagnostics.TraceSwitch mySwitch = new System.Diagnostics.TraceSwitch("AppSwitch", "LibWeb");

		public WebPlayer() : base()
		{
			// Every instance raises the shared Parameters count; only the finalizer lowers it.
			Parameters.SetParameters();
		}

		~WebPlayer()
		{
			// Finalizers run on the finalizer thread, so Quit here calls the COM browser from
			// another thread; a browser the user already closed makes it throw, which must not
			// end the process.
			try
			{
				Close();
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, e.Message);
			}
			Parameters.UnSetParameters();
		}

		public void Dispose()
		{
			// Dispose only quits the browser; the Parameters count stays raised until
			// finalization.
			System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceVerbose, "Entering " + MethodBase.GetCurrentMethod().ReflectedType.ToString() + "." + MethodBase.GetCurrentMethod());

			if (m_IExplorer != null)
			{
				m_IExplorer.Quit();
				m_IExplorer = null;
			}
		}

		/// <summary>
		/// Close InternetExplorerClass.
		/// </summary>
		public void Close()
		{
			System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceVerbose, "Entering " + MethodBase.GetCurrentMethod().ReflectedType.ToString() + "." + MethodBase.GetCurrentMethod());

			if (m_IExplorer != null)
			{
				m_IExplorer.Quit();
				m_IExplorer = null;
				// Error reports Fail when there was no open browser to close.
				Error = (int)Err.Succeed;
			}
			else
			{
				Error = (int)Err.Fail;
			}
		}

		/// <summary>
		/// Open InternetExplorerClass in silent model.
		/// </summary>
		public void Open()
		{
			System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceVerbose, "Entering " + MethodBase.GetCurrentMethod().ReflectedType.ToString() + "." + MethodBase.GetCurrentMethod());
			Error = (int)Err.Fail;

			try
			{
				// Calling Open on an already open browser leaves Error as Fail and keeps the
				// existing window.
				if (m_IExplorer==null)
				{
					m_IExplorer = new InternetExplorerClass();

					// Common setting.
					m_IExplorer.Silent = true;
					m_IExplorer.RegisterAsBrowser = true;
					m_IExplorer.Visible = true;
					// The window stays visible but is shrunk to 10 by 10 pixels.
					m_IExplorer.Height = 10;
					m_IExplorer.Width = 10;

					SetAllEvents();

					Error = (int)Err.Succeed;
				}
			}
			catch(System.Exception e)
			{
				System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, e.Message);
			}
		}

		/// <summary>This function is for GET method.</summary>
		/// <param name="sURL">A string value of target URL.</param>
		/// <param name="timeout">Number of milliseconds to wait for response.</param>
		public void Navigate(string sURL, int timeout)
		{
			// Passing null post data and headers makes Navigate2 issue a plain GET.
			Navigate(sURL, timeout, 0, null, null, null);
		}

		/// <summary>This function is for POST method.</summary>
		/// <param name="sURL">A string value of target URL.</param>
		/// <param name="timeout">Number of milliseconds to wait for response.</param>
		/// <param name="strFlag">A string value that indicates whether the URL is added to the history list.</param>
		/// <param name="strPostData">A string value that represents POST data.</param>
		/// <param name="strHeader">A string value that represents HTTP protocol Header and will be overwritten by POST data.</param>
		/// <param name="strTargetFrm">A string value that indicates the frame into which the URL is to be loaded.</param>
		public void Navigate(string sURL, int timeout, object strFlag, string strPostData, string strHeader, string strTargetFrm)
		{
			System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceVerbose, "Entering " + MethodBase.GetCurrentMethod().ReflectedType.ToString() + "." + MethodBase.GetCurrentMethod());
			Error = (int)Err.Fail;

			// Reset before navigating so a completion from an earlier page does not end this wait.
			m_are.Reset();

			if (sURL == null) 
			{
				System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceWarning, "URL does not exist in WebPlayer");
				return;
			}

			if (m_IExplorer == null)
			{
				System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceWarning, "Browser not open");
				return;
			}

			try
			{
				byte[]	pData = null;
				if (strPostData!=null && strPostData.Length > 0)
				{
					System.Text.ASCIIEncoding pAsci = new System.Text.ASCIIEncoding();
					// POST data is sent as ASCII; characters outside ASCII become '?', so callers
					// should pass already-encoded text.
					pData = pAsci.GetBytes(strPostData);
				}
				object  post=(object)pData;

				object	aURLObject=(object)sURL;
				object	aHeader=(object)strHeader;
				object	aTargetFrm = (object)strTargetFrm;
				// A non-null post byte array makes the browser send a POST; strHeader supplies
				// extra CRLF-separated headers.
				m_IExplorer.Navigate2(		
					ref aURLObject,
					ref strFlag,
					ref aTargetFrm,
					ref post,
					ref aHeader
					);

				// WaitOne returns false after timeout milliseconds; Error then becomes Timeout
				// even though the page may still load.
				if (m_are.WaitOne(timeout, false))
				{
					Error = (int)Err.Succeed;
				}
				else
				{
					Error = (int)Err.Timeout;
				}
			}
			catch(System.Exception e)
			{
				System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, e.Message);
			}
		}

		private void OnDocumentComplete(object sender, ref object URL)
		{
			System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceVerbose, "Entering " + MethodBase.GetCurrentMethod().ReflectedType.ToString() + "." + MethodBase.GetCurrentMethod());

			IWebBrowser sp = (IWebBrowser)sender;

			// Frames raise their own DocumentComplete; only the top-level browser signals
			// completion.
			if (sp.TopLevelContainer)
			{
				m_are.Set();
			}
		}

		/// <summary>
		/// "Sleep" is actually Thread.Sleep.
		/// </summary>
		/// <param name="timeout"></param>
		public void Sleep(int timeout)
		{
			System.Threading.Thread.Sleep(timeout);
		}
	}
}
