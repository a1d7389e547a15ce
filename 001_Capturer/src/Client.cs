using System;
using System.Text;
using HttpComm;
using XmlComm;

namespace Capturer
{
	/// <summary>
	/// Sends the Capturer's requests to the back end program: each request is posted to the url
	/// its XmlComm class names, with that class's XML as body (one byte per character, as the
	/// replies are read), and the reply goes to the caller's delegate on the sender's thread.
	/// </summary>
	public sealed class Client
	{
		public static void SetTest(string host, int port, Sender.ProcessResponseDelegate response, int id, string name, DateTime date, int version, string language)
		{
			XmlDataTestStruct test = new XmlDataTestStruct(true);
			test.id = id;
			test.name = name;
			test.date = date;
			test.version = version;
			test.language = language;
			Send(host, port, XmlDataTest.SetUrl(), test.ToXml(), response);
		}

		public static void SetFile(string host, int port, Sender.ProcessResponseDelegate response, int id, string name, int version, string content, int type, int testid)
		{
			XmlDataFileStruct file = new XmlDataFileStruct(true);
			file.id = id;
			file.name = name;
			file.version = version;
			file.script = content;
			file.type = type;
			file.testId = testid;
			Send(host, port, XmlDataFile.SetUrl(), file.ToXml(), response);
		}

		public static void TestList(string host, int port, Sender.ProcessResponseDelegate response)
		{
			Send(host, port, XmlDataTest.ListUrl(), new XmlDataTestStruct(true).ToXml(), response);
		}

		public static void FileList(int testId, string host, int port, Sender.ProcessResponseDelegate response)
		{
			XmlDataFileStruct file = new XmlDataFileStruct(true);
			file.testId = testId;
			Send(host, port, XmlDataFile.ListWithTestIdUrl(), file.ToXml(), response);
		}

		private static void Send(string host, int port, string url, string xml, Sender.ProcessResponseDelegate response)
		{
			HttpMessage request = new HttpMessage();
			request.Verb = "POST";
			request.RequestUri = url;
			request.Version = "HTTP/1.1";
			request.Body = Encoding.GetEncoding("iso-8859-1").GetBytes(xml);
			Sender.SendRequest(host, port, request, response);
		}
	}
}
