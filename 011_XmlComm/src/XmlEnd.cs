/*
 * Builds and reads the XML message for the end action, a root end element holding one id child.
 * ToXml writes that document from an XmlEndStruct. FromXml scans any text with a forward-only
 * reader and raises the static m_sendId event with each id it finds. It returns 0 after a full
 * read and 1 when anything in the read throws.
 */
using System;
using System.Xml;
using System.IO;

namespace XmlComm
{
	/// <summary>
	/// This class implements XML serialization contract for the XML/End action
	/// </summary>
	public sealed class XmlEnd
	{
		public delegate void SendIdDelegate(int id);

		public XmlEnd()
		{
		}

		public static string GetUrl()
		{
			return "end";
		}
        				
		public static string ToXml(XmlEndStruct sEnd)
		{
			StringWriter xmlDoc = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(xmlDoc);

            // The true flag adds standalone="yes" to the declaration, and because the writer
            // targets a StringWriter the declaration names utf-16.
            xmlWriter.WriteStartDocument(true);
            xmlWriter.WriteStartElement("end", "");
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
