/*
 * Holds a test's metadata and an ArrayList of SFile objects, and can save it to disk as XML,
 * reload it and publish it. getXML writes a test element with the test's attributes and nests each
 * file's own XML inside it; setXml reverses this and replaces the file list. Publishing can go
 * straight to a database, creating or modifying the test and then each file. It can also go over
 * HTTP, where TestResponse first receives the test's id and only then publishes the files, waiting
 * up to 30 seconds on HTTPClientSynchronizer for all of them before showing a message box.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using HttpComm;
using LibCommon;
using LibTools;
using DBComm;
using XmlComm;

namespace Capturer
{
	public class STest
	{
		private string m_name = string.Empty;
		private string m_language = "C#";
		private int m_id = 0;
		private DateTime m_date = default(DateTime);
		private int m_version = 0;
		private string m_path = string.Empty;
		/// <summary>
		/// Holds SFile objects only, because getXML, setXml and both Publish methods cast each
		/// entry to SFile.
		/// </summary>
		private ArrayList m_files = new ArrayList();
		private bool m_build = false;

		/// <summary>
		/// Set by the HTTP Publish so that TestResponse, which runs later, can send the files to
		/// the same server.
		/// </summary>
		private string m_host = string.Empty;
		private int m_port = 0;

		public STest()
		{
		}

		public void Save()
		{
			if( false == Directory.Exists(m_path))
				Directory.CreateDirectory(m_path);

			// The file is written as Path/Name.xml, and the directory is created first when it is
			// missing.
			StreamWriter io = new StreamWriter(m_path + System.IO.Path.DirectorySeparatorChar + m_name + ".xml");
			io.Write(getXML());
			io.Close();
		}

		#region Xml Serialization
		public string getXML()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xmlw = new XmlTextWriter(sw);

			xmlw.WriteStartElement("test", "");

			xmlw.WriteAttributeString("id", m_id.ToString());
			xmlw.WriteAttributeString("name", m_name);
			xmlw.WriteAttributeString("path", m_path);
			// The date is written with DateTime.ToString and read back by Convert.ToDateTime in
			// setXml; both use the current culture.
			xmlw.WriteAttributeString("date", m_date.ToString());
			xmlw.WriteAttributeString("version", m_version.ToString());
			xmlw.WriteAttributeString("lang", m_language);

			for (int i = 0; i < m_files.Count; i++)
                xmlw.WriteRaw(((SFile)(m_files[i])).getXML());

			xmlw.WriteEndElement();

			xmlw.Close();

			return (sw.ToString());
		}

		/// <summary>
		/// Returns false when reading fails, after printing the exception message to the console.
		/// </summary>
		public bool setXml(string text)
		{
			XmlTextReader r = null;
			bool res = true;
			try
			{
				StringReader sr = new StringReader(text);

				r = new XmlTextReader(sr);

				while (r.Read())
				{
					if (r.Name == "test" && r.IsStartElement())
					{
                        m_id = Convert.ToInt32(r.GetAttribute("id"));
						m_name = r.GetAttribute("name");
						m_path = r.GetAttribute("path");
						m_date = Convert.ToDateTime(r.GetAttribute("date"));
						m_version = Convert.ToInt32(r.GetAttribute("version"));
						m_language = r.GetAttribute("lang");

						// Clearing the list when the test element is read makes a reload replace
						// the file list instead of appending to it.
						m_files.Clear();
					}

					// ReadOuterXml consumes the whole file element and moves the reader on, so
					// this loop takes consecutive file elements one by one before the outer Read
					// continues.
					while (r.Name == "file")
					{
						if (r.IsStartElement())
						{
							SFile file = new SFile();
							file.setXml(r.ReadOuterXml());
							m_files.Add(file);
						}
					}
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				res = false;
			}
			finally
			{
				if(null != r)
				{
					r.Close();
				}
			}
			return res;
		}
		#endregion 
		
		#region PROPERTIES
		[ReadOnlyAttribute(true)]
		[DescriptionAttribute("Name of test")]
		public string Name
		{
			get {return m_name;}
			set { m_name = value;}
		}

		[TypeConverter(typeof(RuleLanguageConverter)), 
        DescriptionAttribute("Language")]
  		public string Language
		{
			get {return m_language;}
			set {m_language = value;}
		}

		[DescriptionAttribute("Database id")]
		[ReadOnlyAttribute(true)]
		public int Id
		{
			get {return m_id;}
			set {m_id = value;}
		}
		
		[ReadOnlyAttribute(true)]
		[DescriptionAttribute("Date creation")]
		public DateTime Date
		{
			get {return m_date;}
			set {m_date = value;}
		}
			
		
		[DescriptionAttribute("Test version")]
		public int Version
		{
			get {return m_version;}
			set {m_version=value;}
		}
		
		[ReadOnlyAttribute(true)]
		[DescriptionAttribute("Path of test")]
		public string Path
		{
			get {return m_path;}
			set {m_path = value;}
		}
	
		[BrowsableAttribute(false)]
		public ArrayList Files
		{
			get {return m_files;}
			set {m_files = value;}
		}

		[BrowsableAttribute(false)]
		public bool Build
		{
			get {return m_build;}
			set {m_build = value;}
		}
		
		#endregion

		#region Publication
		/// <summary>
		/// m_id is passed by ref and then handed to every file as its test id. The method returns
		/// true whatever each file's Publish returns, and SFile.Publish skips files that are
		/// missing on disk.
		/// </summary>
		public bool Publish(string cnxStr)
		{
			DBTest test = new DBTest();
			test.ConnexionStringBuild(cnxStr);

			if(m_id == 0)
				test.Create(ref m_id, ref m_name, ref m_date, ref m_version, ref m_language);
			else
				test.Modify(ref m_id, ref m_name, ref m_date, ref m_version,ref m_language);

			for(int i = 0; i < m_files.Count; i++)
			{
				SFile file = (SFile) m_files[i];
				file.Publish(cnxStr, m_id);
			}

			return true;
		}

		public bool Publish(String host, int port)
		{
			m_host = host;
			m_port = port;
			// Returns true as soon as the request is sent; the files are published from
			// TestResponse once the server answers.
			Client.SetTest(host, port, new HttpComm.Sender.ProcessResponseDelegate( TestResponse ), m_id , m_name, m_date, m_version, m_language);
			return true;
		}

		private void TestResponse( HttpComm.HttpMessage response )
		{
            // The test is create
			byte[] buf = response.Body;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for( int i = 0; i < response.ContentLength; i++)
				sb.Append(Convert.ToChar(buf[i]));
			
			string xml = sb.ToString();
			XmlDataTestStruct test = new XmlDataTestStruct();
			test.FromXml(xml);
			m_id = test.id;
			// The counter is reset and set to the number of files. Each file's response, or each
			// missing file, releases one, so Wait succeeds only when every file is accounted for.
			HTTPClientSynchronizer.Reset();
			HTTPClientSynchronizer.AddRef(m_files.Count);
			for(int i = 0; i < m_files.Count; i++)
			{
				SFile file =(SFile)(m_files[i]);
				// A file missing on disk is not sent and gets no response, so it releases here.
				if(!file.Publish(m_host, m_port, m_id))
					HTTPClientSynchronizer.Release();
			}

			// Waits at most 30000 ms for all the releases.
			if (HTTPClientSynchronizer.Wait(30000))
				MessageBox.Show("Publish successful !","Capturer",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
			else
				MessageBox.Show("Problème");
		}
		#endregion

	}
}
