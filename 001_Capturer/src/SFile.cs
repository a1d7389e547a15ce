/*
 * Holds one file that belongs to a test: its name, folder path, database id, version and a type
 * derived from its extension. getXML writes these fields as attributes of a single file element,
 * and setXml reads them back from the first element named file, which is how STest nests and
 * restores its file list. Both Publish overloads read the file's contents from Path joined with
 * Name. One stores the contents through a database connection string. The other sends them over
 * HTTP and receives the new id in FileResponse, which also releases one count on the shared
 * HTTPClientSynchronizer.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Capturer
{
	public class SFile
	{
		/// <summary>
		/// Types are stored in XML as their integer codes, so reordering these members would change
		/// what saved files mean.
		/// </summary>
		public enum FileType
		{
			UNKNOWN = 0,
			CS,
			HTM,
			XML,
			TXT,
			VB,
		};
		private string m_name = string.Empty;
		private int m_id = 0;
		private int m_version = 0;
		private FileType m_type = FileType.UNKNOWN;
		private string m_path = string.Empty;

		public SFile()
		{
		}
	
		// If FileType = unknow then set type from extension
		public void SetFileTypeFromExtension()
		{
			// Runs only while the type is still UNKNOWN, so a type that was set explicitly or
			// loaded from XML is never overwritten. Example: "Main.CS" gives ".CS", which is
			// lower-cased and stripped of its dot to "cs" and selects CS. An extension not in the
			// switch leaves the type UNKNOWN.
			if( (FileType.UNKNOWN == m_type) && System.IO.Path.HasExtension(m_name))
			{
				string extension = System.IO.Path.GetExtension(m_name);
				// delete . before 
				extension = extension.ToLower().Remove(0, 1);

				switch( extension )
				{
					case "cs":
						m_type = FileType.CS;
						break;
					case "htm":
						m_type = FileType.HTM;
						break;
					case "xml":
						m_type = FileType.XML;
						break;
					case "txt":
						m_type = FileType.TXT;
						break;
					case "vb":
						m_type = FileType.VB;
						break;
				}
				
			}
		}
		
	
	#region Xml Serialization
		public string getXML()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xmlw = new XmlTextWriter(sw);

			xmlw.WriteStartElement("file", "");

			xmlw.WriteAttributeString("id", m_id.ToString());
			xmlw.WriteAttributeString("name", m_name);
			xmlw.WriteAttributeString("version", m_version.ToString());
			// The type is written as its integer code, and setXml casts it back.
			xmlw.WriteAttributeString("type", ((int)m_type).ToString());
			xmlw.WriteAttributeString("path", m_path);

			xmlw.WriteEndElement();

			xmlw.Close();

			return (sw.ToString());
		}

		/// <summary>
		/// Returns 0 on success and 1 when reading or converting fails, after printing the
		/// exception message to the console. A missing attribute reaches Convert.ToInt32 as null
		/// and becomes 0. Fields are assigned one at a time, so a failure partway leaves the
		/// earlier ones updated.
		/// </summary>
		public int setXml(string text)
		{
			XmlTextReader r = null;
			int res = 0;
			try
			{
				StringReader sr = new StringReader(text);

				r = new XmlTextReader(sr);
				while (r.Read())
				{
					if (r.Name == "file")
					{
						m_id = Convert.ToInt32(r.GetAttribute("id"));
						m_name = r.GetAttribute("name");
						m_version = Convert.ToInt32(r.GetAttribute("version"));
						m_type = (FileType)(Convert.ToInt32(r.GetAttribute("type")));
						m_path = r.GetAttribute("path");							
						// Only the first element named file is read, and the loop stops here.
						break;
					}
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				res = 1;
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

		/// <summary>
		/// ReadOnly, Description and Browsable control how these properties appear in a property
		/// grid; Type is hidden from it.
		/// </summary>
		[ReadOnlyAttribute(true)]
		[DescriptionAttribute("Name of the file")]
		public string Name
		{
			get {return m_name;}
			set { m_name = value;}
		}
		
		[ReadOnlyAttribute(true)]
		[DescriptionAttribute("Database id")]
		public int Id
		{
			get {return m_id;}
			set {m_id = value;}
		}
		
		[DescriptionAttribute("File version")]
		public int Version
		{
			get {return m_version;}
			set {	m_version = value;}
		}
		
		[BrowsableAttribute(false)]
		public FileType Type
		{
			get {return m_type;}
			set {m_type = value;}
		}
	
		[ReadOnlyAttribute(true)]
		[DescriptionAttribute("Path of the file")]
		public string Path
		{
			get {return m_path;}
			set {m_path = value;}
		}
		
		#region Publication
		public bool Publish(string cnxStr, int testid)
		{
			// The file is looked up at Path, a directory separator, then Name. If nothing exists
			// there, nothing is stored and false is returned.
			string filepath = Path + System.IO.Path.DirectorySeparatorChar + m_name;

			if(true == File.Exists(filepath))
			{
				StreamReader sr = new StreamReader(filepath);              
				string content = sr.ReadToEnd();				
				sr.Close();

				// use the data (set test id)
				DBComm.DBFile file = new DBComm.DBFile();
                file.ConnexionStringBuild(cnxStr);

				int type = (int)m_type;

				// An id of 0 means the file has no database record yet, so it is created;
				// otherwise the existing record is modified. All fields are passed by ref to the
				// database calls.
				if(m_id == 0)
					file.Create(ref m_id, ref m_name, ref m_version, ref content, ref type, ref testid);
				else
					file.Modify(ref m_id, ref m_name, ref m_version, ref content, ref type,ref testid);
				return true;
			}

			return false;
		}

        /// <summary>
        /// Returns true once the request is handed to Client.SetFile; the reply arrives later in
        /// FileResponse, which updates the id.
        /// </summary>
        public bool Publish(string host, int port, int testid)
        {
            string filepath = Path + System.IO.Path.DirectorySeparatorChar + m_name;

            if(true == File.Exists(filepath))
            {
                StreamReader sr = new StreamReader(filepath);              
                string content = sr.ReadToEnd();				
                sr.Close();

                // use the data (set test id)
				Client.SetFile(host, port, new HttpComm.Sender.ProcessResponseDelegate(FileResponse), m_id, m_name, m_version, content, (int)m_type, testid);
                return true;
            }

            return false;
        }

		private void FileResponse( HttpComm.HttpMessage response )
		{
            // The file is create
			byte[] buf = response.Body;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Each body byte up to ContentLength becomes one char with the same code value.
			for( int i = 0; i < response.ContentLength; i++)
				sb.Append(Convert.ToChar(buf[i]));
			
			string xml = sb.ToString();
			XmlComm.XmlDataFileStruct file = new XmlComm.XmlDataFileStruct();
			file.FromXml(xml);
			m_id = file.id;

			// Each release counts one file toward the wait in STest.TestResponse.
			LibCommon.HTTPClientSynchronizer.Release();
		}
        #endregion

	}
}
