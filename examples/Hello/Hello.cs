using System;
using LibCommon;
using LibHTTP;

// A test script: fetches one page (by default from this machine, port 8080) and reports its time
// and its result through LibCommon's Results, printed here on the console.
public class Hello
{
	public static void Main(string[] args)
	{
		Results.m_sendTimer += new Results.SendTimer(PrintTimer);
		Results.m_sendError += new Results.SendError(PrintError);

		HttpRequest request = new HttpRequest();
		request.Method = "GET";
		request.AddHeader("Host", args.Length > 0 ? args[0] : "127.0.0.1:8080");
		request.Uri = "/";
		DateTime start = DateTime.Now;
		request.Go();
		Results.Send("home", 1, DateTime.Now - start);
		Results.Send("home", 1, request);
	}

	private static void PrintTimer(string name, TimeSpan delay, int i, DateTime timestamp)
	{
		Console.WriteLine(name + " " + i + ": " + delay.TotalMilliseconds + " ms");
	}

	private static void PrintError(string name, ErrorResult errorRes, int i, DateTime timestamp)
	{
		Console.WriteLine(name + " " + i + ": " + (errorRes.Succeeded() ? "ok" : "error " + errorRes.Error));
	}
}
