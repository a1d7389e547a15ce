/*
 * Writes and parses the exit message, a root exit element with a single id child built from an
 * XmlExitStruct. FromXml raises the static m_sendId event for each id element when a subscriber is
 * attached. The result code is 0 after a full read and 1 after any exception.
 */
using System;
using System.Xml;
using System.IO;

namespace XmlComm
{
	/// <summary>
	/// This class implements XML serialization contract for the XML/exit action
	/// </summary>
	public sealed class XmlExit
	{
		public delegate void SendIdDelegate(int id);

		public XmlExit()
		{
		}

		public static string GetUrl()
		{
			return "exit";
		}
        
		
		public static string ToXml(XmlExitStruct sEnd)
		{
			StringWriter xmlDoc = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(xmlDoc);

            xmlWriter.WriteStartDocument(true);
            xmlWriter.WriteStartElement("exit", "");
            xmlWriter.WriteElementString("id", sEnd.id.ToString());
            xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
            xmlWriter.Close();
			return xmlDoc.ToString();
		}

		
		public static int FromXml(string text)
		{
			XmlTextReader textReader = null;
			int ret = 0;

			try
			{
				StringReader xmlDoc = new StringReader(text);
				textReader = new XmlTextReader(xmlDoc);
				// With no resolver, the reader fetches no external DTD or entity named in the
				// text.
				textReader.XmlResolver = null;

				while(textReader.Read())
				{
					if(textReader.Name == "id")
						if(m_sendId != null)
							m_sendId(Convert.ToInt32(textReader.ReadElementString("id")));
				}

			}
			catch(Exception ex)
			{
                // The caller sees only the code 1, and ids raised before the failure stay
                // delivered.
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
        
        static public event SendIdDelegate m_sendId;
    }
}
