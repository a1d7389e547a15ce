/*
 * Relays three kinds of results to whoever subscribes to the static events: an error status, a
 * measured delay, or a set of performance figures. Each Send overload stamps the result with
 * DateTime.Now at the moment of the call and raises its event synchronously on the caller's
 * thread. With no subscriber the result is dropped. An exception from a handler reaches the
 * caller.
 */
using System;
using LibPerf;
using System.Reflection;

namespace LibCommon
{

	/// <summary>
	/// Summary description for Results.
	/// </summary>
	public class Results
	{ 
		static System.Diagnostics.TraceSwitch mySwitch = new System.Diagnostics.TraceSwitch("AppSwitch", "LibCommon");
		/// <summary>
		/// The parameter i carries the int that generated code passes as user.
		/// </summary>
		public delegate void SendError(string name, ErrorResult errorRes, int i, DateTime timestamp);
		public delegate void SendTimer(string name, TimeSpan delay, int i, DateTime timestamp);
		public delegate void SendPerf(string name, float v1, float v2, float v3, float v4, float v5, float v6, float v7, DateTime timestamp);

		static public event SendError m_sendError;
		static public event SendTimer m_sendTimer;
		static public event SendPerf m_sendPerf;

		public Results()
		{
		}

		static public void Send(string name, int i, ErrorResult errorRes)
		{
            System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceVerbose, "Entering " + MethodInfo.GetCurrentMethod().ReflectedType.ToString()
    + "." + MethodInfo.GetCurrentMethod().ToString());

			// The null check skips raising the event when nothing is subscribed.
			if (m_sendError != null)
				m_sendError(name, errorRes, i, DateTime.Now);
		}

		static public void Send(string name, int i, TimeSpan delay)
		{
            System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceVerbose, "Entering " + MethodInfo.GetCurrentMethod().ReflectedType.ToString()
    + "." + MethodInfo.GetCurrentMethod().ToString());

			if (m_sendTimer != null)
				m_sendTimer(name, delay, i, DateTime.Now);
		}

		/// <summary>
		/// Forwards seven figures from the performance object, in order: min, average and max of
		/// the Ref values, then of the Roll values, then Current.
		/// </summary>
		static public void Send(string name, CPerf p)
		{
            System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceVerbose, "Entering " + MethodInfo.GetCurrentMethod().ReflectedType.ToString()
    + "." + MethodInfo.GetCurrentMethod().ToString());

			if (m_sendPerf != null)
				m_sendPerf(name, p.MinRef, p.MoyRef, p.MaxRef, p.MinRoll, p.MoyRoll, p.MaxRoll, p.Current, DateTime.Now);
		}
	}
}
