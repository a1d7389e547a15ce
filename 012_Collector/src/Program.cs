/*
 * Runs the back end. Main reads Host, Port and ConnectionString from appSettings and calls Start.
 * Start gives each DBComm table class the connection string, subscribes its methods to the static
 * events of the matching XmlComm class, and starts the HttpComm Server with ProcessRequest. Each
 * request is dispatched by its url to an XmlComm method, which reaches the database through those
 * events, and the XML it yields is sent back. Main then blocks until the stop command's event runs
 * Stop, which stops the server and releases it.
 */
using System;
using System.Configuration;
using System.Text;
using System.Threading;
using DBComm;
using HttpComm;
using XmlComm;

namespace Collector
{
	/// <summary>
	/// The back end: answers the XmlComm requests over HttpComm, each through its DBComm method.
	/// </summary>
	public sealed class Program
	{
		// Bodies go both ways one byte per character, as the Capturer decodes them.
		private static Encoding m_encoding = Encoding.GetEncoding("iso-8859-1");
		/// <summary>
		/// Starts unset. Only Stop sets it, and only that lets Main return, so the process stays
		/// alive while the server answers requests.
		/// </summary>
		private static ManualResetEvent m_stopped = new ManualResetEvent(false);

		/// <summary>
		/// Command-line arguments are ignored; every setting comes from the program's config file.
		/// </summary>
		public static int Main(string[] args)
		{
			// Convert.ToInt32 turns a missing Port setting (null) into 0.
			Start(ConfigurationManager.AppSettings["Host"], Convert.ToInt32(ConfigurationManager.AppSettings["Port"]), ConfigurationManager.AppSettings["ConnectionString"]);
			m_stopped.WaitOne();
			return 0;
		}

		/// <summary>
		/// Subscribes every XmlComm event to its DBComm method and starts the server.
		/// </summary>
		public static void Start(string host, int port, string cnx)
		{
			// Every table repeats one pattern. A DB object is built with the same connection
			// string, then its Get, Create, Modify and List methods go on the get, set, modify and
			// list events. All tables but tests also add a list filtered by a parent id.
			DBTest test = new DBTest();
			test.ConnexionStringBuild(cnx);
			// The events are static, so these handlers stay subscribed for the rest of the
			// process, and ProcessRequest reaches them without holding the DB objects.
			XmlDataTest.m_getTest += new XmlDataTest.TestDelegate(test.Get);
			XmlDataTest.m_setTest += new XmlDataTest.TestDelegate(test.Create);
			XmlDataTest.m_modifyTest += new XmlDataTest.TestDelegate(test.Modify);
			XmlDataTest.m_listTest += new XmlDataTest.ListTestDelegate(test.List);

			DBFile file = new DBFile();
			file.ConnexionStringBuild(cnx);
			XmlDataFile.m_getFile += new XmlDataFile.FileDelegate(file.Get);
			XmlDataFile.m_setFile += new XmlDataFile.FileDelegate(file.Create);
			XmlDataFile.m_modifyFile += new XmlDataFile.FileDelegate(file.Modify);
			XmlDataFile.m_listFile += new XmlDataFile.ListFileDelegate(file.List);
			XmlDataFile.m_listFileWithTestId += new XmlDataFile.ListFileWithTestIdDelegate(file.ListWithTestId);

			DBRun run = new DBRun();
			run.ConnexionStringBuild(cnx);
			XmlDataRun.m_getRun += new XmlDataRun.RunDelegate(run.Get);
			XmlDataRun.m_setRun += new XmlDataRun.RunDelegate(run.Create);
			XmlDataRun.m_modifyRun += new XmlDataRun.RunDelegate(run.Modify);
			XmlDataRun.m_listRun += new XmlDataRun.ListRunDelegate(run.List);
			XmlDataRun.m_listRunWithTestId += new XmlDataRun.ListRunWithTestIdDelegate(run.ListWithTestId);

			DBInjector injector = new DBInjector();
			injector.ConnexionStringBuild(cnx);
			XmlDataInjector.m_getInjector += new XmlDataInjector.InjectorDelegate(injector.Get);
			XmlDataInjector.m_setInjector += new XmlDataInjector.InjectorDelegate(injector.Create);
			XmlDataInjector.m_modifyInjector += new XmlDataInjector.InjectorDelegate(injector.Modify);
			XmlDataInjector.m_listInjector += new XmlDataInjector.ListInjectorDelegate(injector.List);
			XmlDataInjector.m_listInjectorWithRunId += new XmlDataInjector.ListInjectorWithRunIdDelegate(injector.ListWithRunId);

			DBUser user = new DBUser();
			user.ConnexionStringBuild(cnx);
			XmlDataUser.m_getUser += new XmlDataUser.UserDelegate(user.Get);
			XmlDataUser.m_setUser += new XmlDataUser.UserDelegate(user.Create);
			XmlDataUser.m_modifyUser += new XmlDataUser.UserDelegate(user.Modify);
			XmlDataUser.m_listUser += new XmlDataUser.ListUserDelegate(user.List);
			XmlDataUser.m_listUserWithInjectorId += new XmlDataUser.ListUserWithInjectorIdDelegate(user.ListWithInjectorId);

			DBPerformance performance = new DBPerformance();
			performance.ConnexionStringBuild(cnx);
			// These three classes name their events m_getFile, m_setFile and so on, but each event
			// takes its own class's delegate type.
			XmlDataPerformance.m_getFile += new XmlDataPerformance.PerformanceDelegate(performance.Get);
			XmlDataPerformance.m_setFile += new XmlDataPerformance.PerformanceDelegate(performance.Create);
			XmlDataPerformance.m_modifyFile += new XmlDataPerformance.PerformanceDelegate(performance.Modify);
			XmlDataPerformance.m_listFile += new XmlDataPerformance.ListPerformanceDelegate(performance.List);
			XmlDataPerformance.m_listPerformanceWithInjectorId += new XmlDataPerformance.ListPerformanceWithInjectorIdDelegate(performance.ListWithInjectorId);

			DBPerfAlarm alarm = new DBPerfAlarm();
			alarm.ConnexionStringBuild(cnx);
			XmlDataPerfAlarm.m_getFile += new XmlDataPerfAlarm.PerfAlarmDelegate(alarm.Get);
			XmlDataPerfAlarm.m_setFile += new XmlDataPerfAlarm.PerfAlarmDelegate(alarm.Create);
			XmlDataPerfAlarm.m_modifyFile += new XmlDataPerfAlarm.PerfAlarmDelegate(alarm.Modify);
			XmlDataPerfAlarm.m_listFile += new XmlDataPerfAlarm.ListPerfAlarmDelegate(alarm.List);
			XmlDataPerfAlarm.m_listPerfAlarmWithPerformanceId += new XmlDataPerfAlarm.ListPerfAlarmWithPerformanceIdDelegate(alarm.ListWithPerformanceId);

			DBScheduler scheduler = new DBScheduler();
			scheduler.ConnexionStringBuild(cnx);
			XmlDataScheduler.m_getFile += new XmlDataScheduler.SchedulerDelegate(scheduler.Get);
			XmlDataScheduler.m_setFile += new XmlDataScheduler.SchedulerDelegate(scheduler.Create);
			XmlDataScheduler.m_modifyFile += new XmlDataScheduler.SchedulerDelegate(scheduler.Modify);
			XmlDataScheduler.m_listFile += new XmlDataScheduler.ListSchedulerDelegate(scheduler.List);
			XmlDataScheduler.m_listSchedulerWithPerformanceId += new XmlDataScheduler.ListSchedulerWithPerformanceIdDelegate(scheduler.ListWithPerformanceId);

			DBResultOutput result = new DBResultOutput();
			result.ConnexionStringBuild(cnx);
			// Results sent by test runs go to DBResultOutput, one method per kind of result:
			// error, new user, deleted user, timer, performance and alarm.
			XmlResult.m_sendErrorResult += new XmlResult.SendErrorResultDelegate(result.AddError);
			XmlResult.m_sendNewUserResult += new XmlResult.SendErrorNewUserResultDelegate(result.AddNewUser);
			XmlResult.m_sendDeleteUserResult += new XmlResult.SendErrorDeleteUserResultDelegate(result.AddDeleteUser);
			XmlResult.m_sendTimerResult += new XmlResult.SendErrorTimerResultDelegate(result.AddTimer);
			XmlResult.m_sendPerfResult += new XmlResult.SendErrorPerfResultDelegate(result.AddPerf);
			XmlResult.m_sendAlarmResult += new XmlResult.SendErrorAlarmResultDelegate(result.AddAlarm);

			// The stop command's event is the only path to Stop, and thus to Main's return.
			XmlCommandStop.m_stop += new XmlCommandStop.StopDelegate(Stop);

			// The server starts last, once every event has its handler, so no request reaches an
			// XmlComm class before its database method is attached.
			Server.Start(host, port, new ProcessRequestDelegate(ProcessRequest));
		}

		private static void Stop()
		{
			// The server is stopped before the event is set, so Main returns 0 only after the
			// server was told to stop.
			Server.Stop();
			m_stopped.Set();
		}

		/// <summary>
		/// Answers a request by its url: the body is the XML the Xml* class reads, the answer the
		/// XML of the struct it returns.
		/// </summary>
		private static HttpMessage ProcessRequest(HttpMessage request)
		{
			// The leading slashes of the request uri are dropped so it can equal the Url strings
			// compared below. For example, "/x" and "//x" both become "x", the form in which
			// Client posts them.
			string url = request.RequestUri.TrimStart('/');
			// The body is decoded one byte per character, as Client encodes the XML it posts.
			string text = m_encoding.GetString(request.Body);
			string xml;

			// The first matching url wins. Set and Get return one struct, written with ToXml. A
			// List returns an array, written with the struct's static ToArrayXml. XmlResult and
			// XmlCommandStop answer with the ToString of what their FromXml returns.
			if(url == XmlDataTest.SetUrl()) xml = XmlDataTest.SetXml(text).ToXml();
			else if(url == XmlDataTest.GetUrl()) xml = XmlDataTest.GetXml(text).ToXml();
			else if(url == XmlDataTest.ListUrl()) xml = XmlDataTestStruct.ToArrayXml(XmlDataTest.ListXml(text));
			else if(url == XmlDataFile.SetUrl()) xml = XmlDataFile.SetXml(text).ToXml();
			else if(url == XmlDataFile.GetUrl()) xml = XmlDataFile.GetXml(text).ToXml();
			else if(url == XmlDataFile.ListUrl()) xml = XmlDataFileStruct.ToArrayXml(XmlDataFile.ListXml(text));
			else if(url == XmlDataFile.ListWithTestIdUrl()) xml = XmlDataFileStruct.ToArrayXml(XmlDataFile.ListXmlWithTestId(text));
			else if(url == XmlDataRun.SetUrl()) xml = XmlDataRun.SetXml(text).ToXml();
			else if(url == XmlDataRun.GetUrl()) xml = XmlDataRun.GetXml(text).ToXml();
			else if(url == XmlDataRun.ListUrl()) xml = XmlDataRunStruct.ToArrayXml(XmlDataRun.ListXml(text));
			else if(url == XmlDataRun.ListWithTestIdUrl()) xml = XmlDataRunStruct.ToArrayXml(XmlDataRun.ListXmlWithTestId(text));
			else if(url == XmlDataInjector.SetUrl()) xml = XmlDataInjector.SetXml(text).ToXml();
			else if(url == XmlDataInjector.GetUrl()) xml = XmlDataInjector.GetXml(text).ToXml();
			else if(url == XmlDataInjector.ListUrl()) xml = XmlDataInjectorStruct.ToArrayXml(XmlDataInjector.ListXml(text));
			else if(url == XmlDataInjector.ListWithRunIdUrl()) xml = XmlDataInjectorStruct.ToArrayXml(XmlDataInjector.ListXmlWithRunId(text));
			else if(url == XmlDataUser.SetUrl()) xml = XmlDataUser.SetXml(text).ToXml();
			else if(url == XmlDataUser.GetUrl()) xml = XmlDataUser.GetXml(text).ToXml();
			else if(url == XmlDataUser.ListUrl()) xml = XmlDataUserStruct.ToArrayXml(XmlDataUser.ListXml(text));
			else if(url == XmlDataUser.ListWithInjectorIdUrl()) xml = XmlDataUserStruct.ToArrayXml(XmlDataUser.ListXmlWithInjectorId(text));
			else if(url == XmlDataPerformance.SetUrl()) xml = XmlDataPerformance.SetXml(text).ToXml();
			else if(url == XmlDataPerformance.GetUrl()) xml = XmlDataPerformance.GetXml(text).ToXml();
			else if(url == XmlDataPerformance.ListUrl()) xml = XmlDataPerformanceStruct.ToArrayXml(XmlDataPerformance.ListXml(text));
			else if(url == XmlDataPerformance.ListWithInjectorIdUrl()) xml = XmlDataPerformanceStruct.ToArrayXml(XmlDataPerformance.ListXmlWithInjectorId(text));
			else if(url == XmlDataPerfAlarm.SetUrl()) xml = XmlDataPerfAlarm.SetXml(text).ToXml();
			else if(url == XmlDataPerfAlarm.GetUrl()) xml = XmlDataPerfAlarm.GetXml(text).ToXml();
			else if(url == XmlDataPerfAlarm.ListUrl()) xml = XmlDataPerfAlarmStruct.ToArrayXml(XmlDataPerfAlarm.ListXml(text));
			else if(url == XmlDataPerfAlarm.ListWithPerformanceIdUrl()) xml = XmlDataPerfAlarmStruct.ToArrayXml(XmlDataPerfAlarm.ListXmlWithPerformanceId(text));
			else if(url == XmlDataScheduler.SetUrl()) xml = XmlDataScheduler.SetXml(text).ToXml();
			else if(url == XmlDataScheduler.GetUrl()) xml = XmlDataScheduler.GetXml(text).ToXml();
			else if(url == XmlDataScheduler.ListUrl()) xml = XmlDataSchedulerStruct.ToArrayXml(XmlDataScheduler.ListXml(text));
			else if(url == XmlDataScheduler.ListWithPerformanceIdUrl()) xml = XmlDataSchedulerStruct.ToArrayXml(XmlDataScheduler.ListXmlWithPerformanceId(text));
			else if(url == XmlResult.GetUrl()) xml = XmlResult.FromXml(text).ToString();
			else if(url == XmlCommandStop.GetUrl()) xml = XmlCommandStop.FromXml(text).ToString();
			else return Response("404", "Not Found", string.Empty);

			// Every known url answers 200 with its XML; an unknown url has already returned 404
			// with an empty body.
			return Response("200", "OK", xml);
		}

		private static HttpMessage Response(string status, string reason, string body)
		{
			// Only the version, status, reason and body are set. The body uses the same
			// single-byte encoding, so an empty string gives zero bytes.
			HttpMessage response = new HttpMessage();
			response.Version = "HTTP/1.1";
			response.Status = status;
			response.Reason = reason;
			response.Body = m_encoding.GetBytes(body);
			return response;
		}
	}
}
