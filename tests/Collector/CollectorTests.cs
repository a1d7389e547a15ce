using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DBComm;
using HttpComm;
using XmlComm;
using Xunit;

namespace Tests.Collector
{
	/// <summary>
	/// Starts the back end in-process once, on a free loopback port, against BACKEND_TEST_CNX; stops it through "stop".
	/// </summary>
	public sealed class CollectorFixture : IDisposable
	{
		public readonly string Cnx = Environment.GetEnvironmentVariable("BACKEND_TEST_CNX")
			?? "Initial Catalog=backend;Data Source=127.0.0.1,14330;user id=backend;password=backend;";
		private readonly int m_port;

		public CollectorFixture()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			m_port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			global::Collector.Program.Start("127.0.0.1", m_port, Cnx);
			// The server binds on its own thread: wait until it answers.
			for(int i = 0; i < 40 && Send("ready", "", 250) == null; i++) { }
		}

		public HttpMessage Send(string url, string body, int timeout = 20000)
		{
			HttpMessage request = new HttpMessage();
			request.Verb = "POST";
			request.RequestUri = url;
			request.Version = "HTTP/1.1";
			request.Body = Encoding.GetEncoding("iso-8859-1").GetBytes(body);
			HttpMessage response = null;
			ManualResetEvent done = new ManualResetEvent(false);
			Sender.SendRequest("127.0.0.1", m_port, request, delegate(HttpMessage r) { response = r; done.Set(); });
			done.WaitOne(timeout);
			return response;
		}

		/// <summary>Sends and decodes the answer as the Capturer does: one byte per character.</summary>
		public string Ask(string url, string body)
		{
			HttpMessage response = Send(url, body);
			Assert.NotNull(response);
			Assert.Equal("200", response.Status);
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < response.ContentLength; i++)
				sb.Append(Convert.ToChar(response.Body[i]));
			return sb.ToString();
		}

		public void Dispose()
		{
			Send(XmlCommandStop.GetUrl(), "", 5000);
		}
	}

	public sealed class CollectorTests : IClassFixture<CollectorFixture>
	{
		private readonly CollectorFixture m_c;

		public CollectorTests(CollectorFixture c)
		{
			m_c = c;
		}

		private int NewTest(string name)
		{
			return XmlDataTestStruct.FromArrayXml(m_c.Ask(XmlDataTest.SetUrl(),
				"<test id=\"0\" name=\"" + name + "\" date=\"" + new DateTime(2026, 12, 1, 10, 30, 0) + "\" version=\"3\" language=\"cs\"/>"))[0].id;
		}

		[Fact]
		public void TestIsSetGotAndListed()
		{
			int id = NewTest("collector test é");
			Assert.True(id > 0);

			XmlDataTestStruct got = new XmlDataTestStruct();
			got.FromXml(m_c.Ask(XmlDataTest.GetUrl(), "<test id=\"" + id + "\"/>"));
			Assert.Equal("collector test é", got.name);
			Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), got.date);
			Assert.Equal(3, got.version);
			Assert.Equal("cs", got.language);

			XmlDataTestStruct[] list = XmlDataTestStruct.FromArrayXml(m_c.Ask(XmlDataTest.ListUrl(), ""));
			Assert.Contains(list, t => t.id == id && t.name == "collector test é");
		}

		[Fact]
		public void FilesOfATestAreListedByTestId()
		{
			int test = NewTest("with files");
			for(int i = 1; i <= 2; i++)
			{
				XmlDataFileStruct file = new XmlDataFileStruct(true);
				file.name = "file" + i + ".cs";
				file.script = "class C" + i + " { }";
				file.version = i;
				file.type = 1;
				file.testId = test;
				file.id = 0;
				XmlDataFileStruct set = new XmlDataFileStruct();
				set.FromXml(m_c.Ask(XmlDataFile.SetUrl(), file.ToXml()));
				Assert.True(set.id > 0);
			}

			XmlDataFileStruct[] files = XmlDataFileStruct.FromArrayXml(m_c.Ask(XmlDataFile.ListWithTestIdUrl(), "<file testid=\"" + test + "\"/>"));
			Assert.Equal(new[] { "file1.cs", "file2.cs" }, Array.ConvertAll(files, f => f.name));
			Assert.Equal("class C2 { }", files[1].script);
			Assert.All(files, f => Assert.Equal(test, f.testId));
		}

		private int NewInjector(int run)
		{
			XmlDataInjectorStruct injector = XmlDataInjectorStruct.FromArrayXml(m_c.Ask(XmlDataInjector.SetUrl(),
				"<injector id=\"0\" url=\"127.0.0.1\" port=\"9100\" runid=\"" + run + "\" script=\"s.cs\" varfilename=\"v.txt\" delay=\"5\"/>"))[0];
			return injector.id;
		}

		private int NewRun()
		{
			XmlDataRunStruct run = new XmlDataRunStruct();
			run.FromXml(m_c.Ask(XmlDataRun.SetUrl(), "<run id=\"0\" testid=\"" + NewTest("with run") + "\" date=\"" + new DateTime(2026, 12, 2)
				+ "\" controllerurl=\"127.0.0.1\" controllerport=\"9000\" collectorurl=\"127.0.0.1\" collectorport=\"9001\"/>"));
			return run.id;
		}

		[Fact]
		public void RunInjectorAndUserAreSetAndListed()
		{
			int run = NewRun();
			Assert.True(run > 0);
			Assert.Contains(XmlDataRunStruct.FromArrayXml(m_c.Ask(XmlDataRun.ListUrl(), "")), r => r.id == run && r.controllerPort == 9000);

			int injector = NewInjector(run);
			Assert.True(injector > 0);
			Assert.Contains(XmlDataInjectorStruct.FromArrayXml(m_c.Ask(XmlDataInjector.ListUrl(), "")), i => i.id == injector && i.runId == run && i.delay == 5);

			XmlDataUserStruct user = XmlDataUserStruct.FromArrayXml(m_c.Ask(XmlDataUser.SetUrl(), "<user id=\"0\" vuid=\"7\" injectorid=\"" + injector + "\"/>"))[0];
			Assert.True(user.id > 0);
			Assert.Contains(XmlDataUserStruct.FromArrayXml(m_c.Ask(XmlDataUser.ListUrl(), "")), u => u.id == user.id && u.vuid == 7 && u.injectorId == injector);
		}

		[Fact]
		public void ResultMessageIsStored()
		{
			int injector = NewInjector(NewRun());
			string time = new DateTime(2026, 12, 3, 8, 0, 0).ToString("s");
			Assert.Equal("0", m_c.Ask(XmlResult.GetUrl(), "<Results>"
				+ "<Timer Name=\"home\" Delay=\"00:00:01.5000000\" User=\"2\" Time=\"" + time + "\" Id=\"" + injector + "\"/>"
				+ "<Error Name=\"404 on /x\" Number=\"404\" User=\"2\" Time=\"" + time + "\" Id=\"" + injector + "\"/>"
				+ "</Results>"));

			int[] id = null, type = null, number = null, counter = null;
			string[] name = null;
			DateTime[] when = null;
			double[] delay = null, minRoll = null, moyRoll = null, maxRoll = null, minRef = null, moyRef = null, maxRef = null, curr = null, value = null;
			DBResult result = new DBResult();
			result.ConnexionStringBuild(m_c.Cnx);
			result.ListResultWithInjectorId(injector, ref id, ref name, ref when, ref type, ref number, ref delay, ref minRoll, ref moyRoll, ref maxRoll, ref minRef, ref moyRef, ref maxRef, ref curr, ref value, ref counter);
			Assert.Equal(new[] { "home", "404 on /x" }, name);
			Assert.Equal(new[] { 4, 3 }, type);
			Assert.Equal(404, number[1]);
			Assert.Equal(new DateTime(2026, 12, 3, 8, 0, 0), when[0]);
		}

		[Fact]
		public void UnknownUrlGetsAnErrorStatus()
		{
			HttpMessage response = m_c.Send("nosuchurl", "<test/>");
			Assert.NotNull(response);
			Assert.Equal("404", response.Status);
		}
	}
}
