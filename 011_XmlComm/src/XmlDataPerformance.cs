/*
 * Moves records of id, name, category, counter name, instance and injector id between XML text and
 * code, and routes parsed requests to handlers registered through static events. The struct writes
 * itself as a performance element, or as a list of them, and parses them back. Parsing never
 * throws to the caller: a failure is printed to the console, a single parse leaves id at -1, and
 * an array parse keeps the records read before the error. The dispatcher's SetXml uses that -1 and
 * the id's sign to choose between the set and modify handlers. Its list methods start from empty
 * arrays that a handler replaces, then zip them into structs.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Xml;
using System.IO;

namespace XmlComm {
	public struct XmlDataPerformanceStruct
	{
		public int  id;
		public string  name;
		public string  category;
		public string  countername;
		public string  instance;
		public int  injectorId;
		/// <summary>
		/// Unlike the parameterless new XmlDataPerformanceStruct() that the parsers use, which
		/// leaves the strings null and the ints 0, this sets every string to empty, whatever the
		/// argument.
		/// </summary>
		public XmlDataPerformanceStruct(bool b)
		{
			id = 0;
			name = string.Empty;
			category = string.Empty;
			countername = string.Empty;
			instance = string.Empty;
			injectorId = 0;
		}

		/// <summary>
		/// Collects every performance element at any depth, in document order, into an ArrayList
		/// and copies it into a typed array at the end. Null, empty or failing input gives a
		/// zero-length array, never null.
		/// </summary>
		public static XmlDataPerformanceStruct[] FromArrayXml(string text)
		{
			XmlTextReader reader = null;
			ArrayList al = new ArrayList();
			try
			{
				StringReader stream = new StringReader(text);
				reader = new XmlTextReader(stream);
				// With no resolver, the reader fetches no external DTD or entity that the text
				// refers to.
				reader.XmlResolver = null;

				while(reader.Read())
				{
					// Only the start tag is read: an end tag has the same name but no attributes.
					if(reader.Name == "performance" && reader.NodeType == XmlNodeType.Element)
					{
						XmlDataPerformanceStruct s = new XmlDataPerformanceStruct();
						// Convert.ToInt32 turns a missing attribute (null) into 0 and throws
						// FormatException on text such as "abc". The throw ends the whole loop, so
						// the records already added are kept and the rest are lost.
						s.id = Convert.ToInt32(reader.GetAttribute("id"));
						s.name = reader.GetAttribute("name");
						s.category = reader.GetAttribute("category");
						s.countername = reader.GetAttribute("countername");
						s.instance = reader.GetAttribute("instance");
						s.injectorId = Convert.ToInt32(reader.GetAttribute("injectorid"));
						al.Add(s);
					}
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}

			XmlDataPerformanceStruct[] list = new XmlDataPerformanceStruct[al.Count];
			for(int i = 0;i < al.Count ;i ++)
				list[i] = (XmlDataPerformanceStruct)al[i];
			return list;
		}
		
		/// <summary>
		/// Fills this struct from the last performance element in the text, since each match
		/// overwrites the one before. id is set to -1 beforehand, so text with no such element
		/// leaves -1 and the other fields as they were.
		/// </summary>
		public void FromXml(string text) 
		{
			XmlTextReader reader = null;
			this.id = -1;
			try
			{
				StringReader stream = new StringReader(text);
				reader = new XmlTextReader(stream);
				reader.XmlResolver = null;

				while(reader.Read())
				{
					if(reader.Name == "performance" && reader.NodeType == XmlNodeType.Element)
					{
						this.id = Convert.ToInt32(reader.GetAttribute("id"));
						this.name = reader.GetAttribute("name");
						this.category = reader.GetAttribute("category");
						this.countername = reader.GetAttribute("countername");
						this.instance = reader.GetAttribute("instance");
						this.injectorId = Convert.ToInt32(reader.GetAttribute("injectorid"));
					}
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				// A throw can come after some fields were already set; id goes back to -1 so
				// callers take the whole record as not read.
				this.id = -1;
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
		}
		
		/// <summary>
		/// Writes a standalone document whose list root holds one performance element per entry, in
		/// array order; a null data array throws NullReferenceException on data.Length.
		/// </summary>
		public static string ToArrayXml(XmlDataPerformanceStruct[] data)
		{
			StringWriter stream = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stream);
			writer.WriteStartDocument(true);
			writer.WriteStartElement("list", "");
			for(int i = 0;i < data.Length;i ++)
			{
				writer.WriteStartElement("performance", "");
				writer.WriteAttributeString("id", data[i].id.ToString());
				writer.WriteAttributeString("name", data[i].name);
				writer.WriteAttributeString("category", data[i].category);
				writer.WriteAttributeString("countername", data[i].countername);
				writer.WriteAttributeString("instance", data[i].instance);
				writer.WriteAttributeString("injectorid", data[i].injectorId.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			return stream.ToString();
		}
		
		/// <summary>
		/// Same layout as one entry of ToArrayXml, but as the root element, which FromXml reads
		/// back; the writer escapes special characters in the strings.
		/// </summary>
		public string ToXml()
		{
			StringWriter stream = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stream);
			writer.WriteStartDocument(true);
			writer.WriteStartElement("performance", "");
			writer.WriteAttributeString("id", this.id.ToString());
			writer.WriteAttributeString("name", this.name);
			writer.WriteAttributeString("category", this.category);
			writer.WriteAttributeString("countername", this.countername);
			writer.WriteAttributeString("instance", this.instance);
			writer.WriteAttributeString("injectorid", this.injectorId.ToString());
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			return stream.ToString();
		}
	}

	public sealed class XmlDataPerformance
	{
		/// <summary>
		/// Parameters are passed by reference, so when several handlers are combined, each sees and
		/// can change what the earlier ones wrote.
		/// </summary>
		public delegate void PerformanceDelegate(ref int id, ref string  name, ref string  category, ref string  countername, ref string  instance, ref int  injectorid);
		public delegate void ListPerformanceDelegate(ref int[] id, ref string[] name, ref string[] category, ref string[] countername, ref string[] instance, ref int[] injectorid);
		public delegate void ListPerformanceWithInjectorIdDelegate(int injector_id, ref int[] id, ref string[] name, ref string[] category, ref string[] countername, ref string[] instance, ref int[] injectorid);
		
		static PerformanceDelegate getFileHandler = null;
		public static event PerformanceDelegate m_getFile
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				getFileHandler = (PerformanceDelegate)Delegate.Combine(getFileHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				getFileHandler = (PerformanceDelegate)Delegate.Remove(getFileHandler, value);
			}
		}

		static PerformanceDelegate setFileHandler = null;
		public static event PerformanceDelegate m_setFile
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				setFileHandler = (PerformanceDelegate)Delegate.Combine(setFileHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				setFileHandler = (PerformanceDelegate)Delegate.Remove(setFileHandler, value);
			}
		}

		static PerformanceDelegate modifyFileHandler = null;
		public static event PerformanceDelegate m_modifyFile
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				modifyFileHandler = (PerformanceDelegate)Delegate.Combine(modifyFileHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				modifyFileHandler = (PerformanceDelegate)Delegate.Remove(modifyFileHandler, value);
			}
		}

		static ListPerformanceDelegate listFileHandler = null;
		public static event ListPerformanceDelegate m_listFile
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				listFileHandler = (ListPerformanceDelegate)Delegate.Combine(listFileHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				listFileHandler = (ListPerformanceDelegate)Delegate.Remove(listFileHandler, value);
			}
		}

		static ListPerformanceWithInjectorIdDelegate listPerformanceWithInjectorIdHandler = null;
		public static event ListPerformanceWithInjectorIdDelegate m_listPerformanceWithInjectorId
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				listPerformanceWithInjectorIdHandler = (ListPerformanceWithInjectorIdDelegate)Delegate.Combine(listPerformanceWithInjectorIdHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				listPerformanceWithInjectorIdHandler = (ListPerformanceWithInjectorIdDelegate)Delegate.Remove(listPerformanceWithInjectorIdHandler, value);
			}
		}
		
		public static string SetUrl(){ return "setperformance"; }
		public static string GetUrl(){ return "getperformance"; }
		public static string ListUrl(){ return "listperformance"; }
		public static string ListWithInjectorIdUrl(){ return "listwithinjectoridperformance"; }
		
		/// <summary>
		/// The handler runs on the parsed fields, including an id of -1 when the text did not
		/// parse, and whatever it writes back is returned.
		/// </summary>
		public static XmlDataPerformanceStruct GetXml(string text)
		{
			XmlDataPerformanceStruct s = new XmlDataPerformanceStruct();
			s.FromXml(text);
			if(getFileHandler != null)
				getFileHandler (ref s.id, ref s.name, ref s.category, ref s.countername, ref s.instance, ref s.injectorId);
			return s;
		}
		
		public static XmlDataPerformanceStruct[] ListXml(string text)
		{
			if(listFileHandler != null)
			{
				// Starting from empty arrays, a handler that assigns nothing gives zero records
				// instead of a null reference.
				int[] id = new int[0];
				string[] name = new string[0];
				string[] category = new string[0];
				string[] countername = new string[0];
				string[] instance = new string[0];
				int[] injectorId = new int[0];

				listFileHandler (ref id, ref name, ref category, ref countername, ref instance, ref injectorId);
				// id sets the count; the other five arrays need at least as many entries, or the
				// loop throws IndexOutOfRangeException.
				XmlDataPerformanceStruct[] data = new XmlDataPerformanceStruct[id.Length];
				for(int i = 0 ;i < id.Length; i ++)
				{
					data[i].id = id[i];
					data[i].name = name[i];
					data[i].category = category[i];
					data[i].countername = countername[i];
					data[i].instance = instance[i];
					data[i].injectorId = injectorId[i];
				}
				return data;
			}
			return null;
		}
		
		public static XmlDataPerformanceStruct SetXml(string text)
		{
			XmlDataPerformanceStruct s = new XmlDataPerformanceStruct();
			s.FromXml(text);
			// -1 from a failed parse (or no performance element) calls no handler and goes back as
			// it is. Other ids below 1 create a record; positive ids modify an existing one.
			if( s.id == -1)
				return s;
			// For example, id 0 or a missing id attribute (read as 0) goes to setFileHandler, id 7
			// goes to modifyFileHandler, and id -5 goes to setFileHandler.
			if( s.id < 1)
			{				
				if(setFileHandler != null)
					setFileHandler (ref s.id, ref s.name, ref s.category, ref s.countername, ref s.instance, ref s.injectorId);
			}
			else
			{
				if(modifyFileHandler != null)
					modifyFileHandler (ref s.id, ref s.name, ref s.category, ref s.countername, ref s.instance, ref s.injectorId);
			}
				
			return s;
		}
			    
		/// <summary>
		/// Parses the text as one performance element only to take its injectorid, which goes to
		/// the handler by value as the filter. When parsing fails at or before that attribute it
		/// stays 0, and a missing attribute also gives 0.
		/// </summary>
		public static XmlDataPerformanceStruct[] ListXmlWithInjectorId(string text)
		{
			if(listPerformanceWithInjectorIdHandler != null)
			{
				XmlDataPerformanceStruct s = new XmlDataPerformanceStruct();
				s.FromXml(text);

				int[] id = new int[0];
				string[] name = new string[0];
				string[] category = new string[0];
				string[] countername = new string[0];
				string[] instance = new string[0];
				int[] injectorId = new int[0];

				listPerformanceWithInjectorIdHandler (s.injectorId, ref id, ref name, ref category, ref countername, ref instance, ref injectorId);
				XmlDataPerformanceStruct[] data = new XmlDataPerformanceStruct[id.Length];
				for(int i = 0 ;i < id.Length; i ++)
				{
					data[i].id = id[i];
					data[i].name = name[i];
					data[i].category = category[i];
					data[i].countername = countername[i];
					data[i].instance = instance[i];
					data[i].injectorId = injectorId[i];
				}
				return data;
			}
			return null;
		}
	}
}
