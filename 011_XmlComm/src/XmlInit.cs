/*
 * Serialises and parses the init message: a root init element with an id child and empty collector
 * and controller elements, each carrying port and host attributes taken from an XmlInitStruct.
 * ToXml builds that document as a string. FromXml walks any text with a forward-only reader and
 * raises five static events, one per value, for whichever subscribers are attached. FromXml
 * returns 0 after a full read and 1 after any exception, which it prints to the console.
 */
using System;
using System.Xml;
using System.IO;

namespace XmlComm
{
	/// <summary>
	/// This class implements XML serialization contract for the XML/init action
	/// </summary>
	public sealed class XmlInit
	{
        public delegate void SendIdDelegate(int id);
		public delegate void SendPortDelegate(int port);
		public delegate void SendHostDelegate(string host);

		public XmlInit()
		{

		}

		//Convenience method
		public static string GetUrl()
		{
			return "init";
		}
        
		public static string ToXml(XmlInitStruct sInit)
		{
			StringWriter xmlDoc = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(xmlDoc);

            xmlWriter.WriteStartDocument(true);
            xmlWriter.WriteStartElement("init", "");
            xmlWriter.WriteElementString("id", sInit.id.ToString());

            
            // WriteEndElement on an element that has only attributes closes it as an empty
            // element, so no separate closing collector tag is written.
            xmlWriter.WriteStartElement("collector", "");
            xmlWriter.WriteAttributeString("port", sInit.collport.ToString());
            xmlWriter.WriteAttributeString("host", sInit.collhost);
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteStartElement("controller", "");
            xmlWriter.WriteAttributeString("port", sInit.ctrlport.ToString());
            xmlWriter.WriteAttributeString("host", sInit.ctrlhost);
            xmlWriter.WriteEndElement();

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
					// ReadElementString moves the reader onto the node after the closing id tag,
					// which in ToXml's layout is the collector element. The collector test below
					// therefore sees that element in the same pass, before the next Read.
					if(textReader.Name == "id")
						if(m_sendId != null)
							m_sendId(Convert.ToInt32(textReader.ReadElementString("id")));

					// IsStartElement stops a closing collector tag from firing. A missing port
					// attribute converts to 0, and a missing host reaches the handler as null.
					if (textReader.Name == "collector" && textReader.IsStartElement())
                    {
						if(m_sendCollectorPort != null)
							m_sendCollectorPort(Convert.ToInt32(textReader.GetAttribute("port")));
                        if(m_sendCollectorHost != null)
							m_sendCollectorHost(textReader.GetAttribute("host"));
                    }
                    if (textReader.Name == "controller" && textReader.IsStartElement())
                    {
						if(m_sendControllerPort != null)
							m_sendControllerPort(Convert.ToInt32(textReader.GetAttribute("port")));
                        if(m_sendControllerHost != null)
							m_sendControllerHost(textReader.GetAttribute("host"));
                    }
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
        static public event SendPortDelegate m_sendControllerPort;
        static public event SendPortDelegate m_sendCollectorPort;
        static public event SendHostDelegate m_sendControllerHost;
        static public event SendHostDelegate m_sendCollectorHost;
    }
}
