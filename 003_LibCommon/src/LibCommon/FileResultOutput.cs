/*
 * Appends result text to a per-day file under a process-wide writer lock. Write errors are traced
 * rather than thrown back to the caller.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;


namespace LibCommon
{
	/// <summary>
	/// Summary description for FileResultOutput.
	/// </summary>
	public sealed class FileResultOutput
	{
        /// <summary>
        /// Every class uses the same "AppSwitch" switch, so one configuration setting controls
        /// their trace levels together.
        /// </summary>
        static System.Diagnostics.TraceSwitch mySwitch = new System.Diagnostics.TraceSwitch("AppSwitch", "LibCommon");

        static ReaderWriterLock rwl = new ReaderWriterLock();
		
		public FileResultOutput()
		{
		}

		public static void WriteResult(string resLine)
		{
            System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceInfo,
    "Entering " + MethodInfo.GetCurrentMethod().ReflectedType.ToString()
    + "." + MethodInfo.GetCurrentMethod().ToString());

            // Waits at most 5000 ms for the writer lock, so concurrent callers do not interleave
            // their appends.
            rwl.AcquireWriterLock(5000);
            try
			{
				// The true argument appends instead of truncating. Disposing the writer flushes
				// and closes the file before the lock is released.
				using (StreamWriter sw = new StreamWriter(FileName(), true))
				{
					sw.Write(resLine);
				}
			}

			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLineIf(mySwitch.TraceError, e.Message);
			}
			finally 
			{
				rwl.ReleaseWriterLock();
			}
		}

		static string FileName()
		{
			// The name comes from the local date, so writes go to a new file after midnight. The
			// relative path resolves against the current working directory.
			return "output" + DateTime.Now.ToString("yyyyMMdd") + ".xml";
		}
	}
}
