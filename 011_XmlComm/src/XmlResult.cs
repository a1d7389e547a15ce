/*
 * Parses result messages into typed events and has no writer. FromXml walks the text with a
 * forward-only reader. For each Error, NewUser, DeleteUser, Timer, Perf or Alarm start element, it
 * converts that element's attributes and raises the matching static event if anyone is subscribed,
 * so one document can deliver many results in document order. The first conversion that throws
 * stops the walk, prints the message and makes FromXml return 1, while results raised before it
 * stay delivered.
 */
using System;
using System.Xml;
using System.IO;

namespace XmlComm
{
	/// <summary>
	/// This class implements XML serialization contract for the XML/result action
	/// </summary>
	public sealed class XmlResult
	{
		public delegate void SendErrorResultDelegate(string name, int number, int user, DateTime time, int id);
		public delegate void SendErrorNewUserResultDelegate(int user, DateTime time, int status, int id);
		public delegate void SendErrorDeleteUserResultDelegate(int user, DateTime time, int status, int id);
		public delegate void SendErrorTimerResultDelegate(string name, TimeSpan delay, int user, DateTime time, int id);
		public delegate void SendErrorPerfResultDelegate(string name, double v1, double v2, double v3, double v4, double v5, double v6, double v7, DateTime time, int id);
		public delegate void SendErrorAlarmResultDelegate(string name, int idalarm, int type, int op, double threshold, double val, DateTime time, int id);
		
		
		/// <summary>
		/// Each event fires only from FromXml, with values already converted from attribute
		/// strings.
		/// </summary>
		static public event SendErrorResultDelegate m_sendErrorResult;
		static public event SendErrorNewUserResultDelegate m_sendNewUserResult;
		static public event SendErrorDeleteUserResultDelegate m_sendDeleteUserResult;
		static public event SendErrorTimerResultDelegate m_sendTimerResult;
		static public event SendErrorPerfResultDelegate m_sendPerfResult;
		static public event SendErrorAlarmResultDelegate m_sendAlarmResult;


		public XmlResult()
		{
		}

		public static string GetUrl()
		{
			return "result";
		}

		public static int FromXml(string text)
		{
			XmlTextReader textReader = null;
			int ret = 0;

			try
			{
				StringReader xmlDoc = new StringReader(text);
				textReader = new XmlTextReader(xmlDoc);
				// Leaving the resolver null keeps the reader from loading any external DTD or
				// entity the text refers to.
				textReader.XmlResolver = null;

				while(textReader.Read())
				{
					// Element names are case-sensitive. End tags carry no attributes and are skipped.
					if (textReader.NodeType != XmlNodeType.Element)
						continue;
					if (textReader.Name == "Error")
						if(m_sendErrorResult != null)
							m_sendErrorResult(textReader.GetAttribute("Name"), Convert.ToInt32(textReader.GetAttribute("Number")), Convert.ToInt32(textReader.GetAttribute("User")), Convert.ToDateTime(textReader.GetAttribute("Time")), Convert.ToInt32(textReader.GetAttribute("Id")));
					if (textReader.Name == "NewUser")
						if(m_sendNewUserResult != null)
							m_sendNewUserResult(Convert.ToInt32(textReader.GetAttribute("User")), Convert.ToDateTime(textReader.GetAttribute("Time")), Convert.ToInt32(textReader.GetAttribute("Status")), Convert.ToInt32(textReader.GetAttribute("Id")));	
					if (textReader.Name == "DeleteUser")
						if(m_sendDeleteUserResult != null)
							m_sendDeleteUserResult(Convert.ToInt32(textReader.GetAttribute("User")), Convert.ToDateTime(textReader.GetAttribute("Time")), Convert.ToInt32(textReader.GetAttribute("Status")), Convert.ToInt32(textReader.GetAttribute("Id")));
					if (textReader.Name == "Timer")
						if(m_sendTimerResult != null)
							m_sendTimerResult(textReader.GetAttribute("Name"), TimeSpan.Parse(textReader.GetAttribute("Delay")), Convert.ToInt32(textReader.GetAttribute("User")), Convert.ToDateTime(textReader.GetAttribute("Time")), Convert.ToInt32(textReader.GetAttribute("Id")));
					if (textReader.Name == "Perf")
						if(m_sendPerfResult != null)
							m_sendPerfResult(textReader.GetAttribute("Name"), XmlConvert.ToDouble(textReader.GetAttribute("MinRef")), XmlConvert.ToDouble(textReader.GetAttribute("MoyRef")), XmlConvert.ToDouble(textReader.GetAttribute("MaxRef")), XmlConvert.ToDouble(textReader.GetAttribute("MinRoll")), XmlConvert.ToDouble(textReader.GetAttribute("MoyRoll")), XmlConvert.ToDouble(textReader.GetAttribute("MaxRoll")), XmlConvert.ToDouble(textReader.GetAttribute("Current")), Convert.ToDateTime(textReader.GetAttribute("Time")), Convert.ToInt32(textReader.GetAttribute("Id")));
					if (textReader.Name == "Alarm")
						if(m_sendAlarmResult != null)
							m_sendAlarmResult(textReader.GetAttribute("Name"), Convert.ToInt32(textReader.GetAttribute("id")), Convert.ToInt32(textReader.GetAttribute("Type")), Convert.ToInt32(textReader.GetAttribute("Op")), XmlConvert.ToDouble(textReader.GetAttribute("Threshold")), XmlConvert.ToDouble(textReader.GetAttribute("Val")), Convert.ToDateTime(textReader.GetAttribute("Time")), Convert.ToInt32(textReader.GetAttribute("Id")));
					
				}
			}
			catch(Exception ex)
			{
                System.Console.WriteLine(ex.Message);
				ret = 1;
			}
			finally
			{
				if(textReader != null)
					textReader.Close();
			}

			return ret;
		}
	}
}
