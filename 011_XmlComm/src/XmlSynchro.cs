/*
 * Writes and reads the synchro message, a single synchro element whose type, port and host travel
 * as attributes rather than child elements. ToXml builds it from an XmlSynchroStruct. FromXml
 * raises the static m_sendSynchro event once per synchro start element it finds. It returns 0
 * after a full read and 1 when any step throws.
 */
using System;
using System.Xml;
using System.IO;

namespace XmlComm
{
	/// <summary>
	/// This class implements XML serialization contract for the XML/synchro action
	/// </summary>
	public sealed class XmlSynchro
	{
		public delegate void SendSynchroDelegate(int type, int port, string host);

		public XmlSynchro()
		{
		}

		public static string GetUrl()
		{
			return "synchro";
		}
        
		
		public static string ToXml(XmlSynchroStruct sSync)
		{
			StringWriter xmlDoc = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(xmlDoc);

            xmlWriter.WriteStartDocument(true);
            xmlWriter.WriteStartElement("synchro", "");
            xmlWriter.WriteAttributeString("type", sSync.type.ToString());
            xmlWriter.WriteAttributeString("port", sSync.port.ToString());
            xmlWriter.WriteAttributeString("host", sSync.host);
            // With only attributes written, this closes synchro as an empty element.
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
					// The NodeType check keeps a closing synchro tag from raising the event a
					// second time. Missing type or port attributes convert to 0, and a missing
					// host reaches the handler as null.
					if(textReader.Name == "synchro" && textReader.NodeType == XmlNodeType.Element)
						if(m_sendSynchro != null)
							m_sendSynchro(Convert.ToInt32(textReader.GetAttribute("type")), Convert.ToInt32(textReader.GetAttribute("port")), textReader.GetAttribute("host"));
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
        
        static public event SendSynchroDelegate m_sendSynchro;
    }
}
