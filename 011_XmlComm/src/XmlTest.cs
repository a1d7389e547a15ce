/*
 * Carries a test definition as XML: a test root holding testname, testscript and language texts,
 * one script element per script with a filename attribute, and a launch flag. ToXml writes these
 * in that order from an XmlTestStruct. FromXml reads them back and raises one static event per
 * element, raising m_launchTest last when launch is true. It returns 0 after a full read and 1
 * when anything throws.
 */
using System;
using System.Xml;
using System.IO;

namespace XmlComm
{
	/// <summary>
	/// This class implements XML serialization contract for the XML/test action
	/// </summary>
	public sealed class XmlTest
	{
		public delegate void ScriptDelegate(string script, string filename);
		public delegate void LaunchTestDelegate();
		public delegate void TestNameDelegate(string filename);
	
		static public event LaunchTestDelegate m_launchTest;
		static public event ScriptDelegate m_sendTestScript;
		static public event ScriptDelegate m_sendScript;
		static public event TestNameDelegate m_sendTestName;
		static public event TestNameDelegate m_sendTestLanguage;


		public XmlTest()
		{

		}

		//Convenience method
		public static string GetUrl()
		{
			return "test";
		}
        
		public static string ToXml(XmlTestStruct sInit)
		{
			StringWriter xmlDoc = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(xmlDoc);

            xmlWriter.WriteStartDocument(true);
            xmlWriter.WriteStartElement("test", "");
            xmlWriter.WriteElementString("testname", sInit.name);
			xmlWriter.WriteElementString("testscript", sInit.test);
            xmlWriter.WriteElementString("language", sInit.language);
            // script and filename are read at the same index, so filename needs at least as many
            // entries as script.
            for(int i = 0; i < sInit.script.Length; i++)
            {
                xmlWriter.WriteStartElement("script", "");
                xmlWriter.WriteAttributeString("filename",sInit.filename[i]);
                xmlWriter.WriteString(sInit.script[i]);
                xmlWriter.WriteEndElement();
            }
            // bool.ToString writes True or False, which Convert.ToBoolean in FromXml reads back.
            xmlWriter.WriteElementString("launch", sInit.launch.ToString());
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
                // end records whether this pass still needs a Read. ReadElementString already
                // advances past the element it consumes, so a further Read would move past the
                // node the reader now rests on.
                bool end = true;
				textReader = new XmlTextReader(xmlDoc);
				textReader.XmlResolver = null;
                
                textReader.Read();
                while(!textReader.EOF)
				{
                    end = true;
					// Each consumed element leaves the reader on the next one, so several checks
					// can fire in one pass: testname, then testscript, then language. The checks
					// follow ToXml's write order for this reason.
					if(textReader.Name == "testname")
						if(m_sendTestName != null)
                        {
						    m_sendTestName(textReader.ReadElementString("testname"));
                            end = false;
                        }
                    if(textReader.Name == "testscript")
                        if(m_sendTestScript != null)
                        {
							// testscript carries no filename, so the handler receives an empty
							// string in its place.
							m_sendTestScript(textReader.ReadElementString("testscript"),"");
                            end = false;
                        }
                    if(textReader.Name == "language")
                        if(m_sendTestLanguage != null)
                        {
                            m_sendTestLanguage(textReader.ReadElementString("language"));
                            end = false;
                        }
                    if(textReader.Name == "script")
                        if(m_sendScript != null)
                        {
							// The attribute must be taken before ReadElementString moves the
							// reader off the script element.
							string attr = textReader.GetAttribute("filename");
                            m_sendScript(textReader.ReadElementString("script"),attr);
                            end = false;
						}
					if(textReader.Name == "launch")
                    {
                        // The launch text is consumed and converted even with no subscriber, and
                        // only a true value raises m_launchTest.
                        bool value = Convert.ToBoolean(textReader.ReadElementString("launch"));
                        if(value)
                            if(m_launchTest != null)
                            {
    							m_launchTest();
                                end = false;
                            }
                    }
                    if(end)
                        textReader.Read();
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
