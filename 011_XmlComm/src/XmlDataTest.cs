/*
 * Converts test records (integer id, name, date, version, language) between "test" XML elements
 * and XmlDataTestStruct, and passes requests to handlers subscribed through static events on
 * XmlDataTest. Dates are written and parsed with the invariant culture so both ends agree on the
 * text. GetXml and SetXml parse the request and let the get, create or modify handler read and
 * overwrite each field by ref; ListXml asks a handler for parallel arrays and builds structs from
 * them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

namespace XmlComm {
	// ***************************************************************************
	[Serializable, StructLayout( LayoutKind.Sequential )]
	public struct XmlDataTestStruct {
		public int id;
		public string name;
		public DateTime date;
		public int version;
		public string language;
		/// <summary>
		/// Unlike new XmlDataTestStruct(), which leaves name and language null and date at
		/// DateTime.MinValue, this gives empty strings and the current local time.
		/// </summary>
		public XmlDataTestStruct(bool b) {
			id=0;
			name=string.Empty;
			date=DateTime.Now;
			version=0;
			language=string.Empty;
		}
		/// <summary>
		/// Returns one struct per "test" start tag in document order. An absent name or language
		/// stays null, an absent date becomes DateTime.MinValue and absent numbers 0; a bad date or
		/// number ends the scan, the message is logged, and only the entries read before it are
		/// returned.
		/// </summary>
		static public XmlDataTestStruct[] FromArrayXml( string text ) {
			XmlTextReader reader = null;
			System.Collections.ArrayList list=new System.Collections.ArrayList();
			try{
				StringReader stringReader = new StringReader( text );
				reader=new XmlTextReader( stringReader );
				reader.XmlResolver=null;
				while(reader.Read()){
					// An end tag with this name is skipped, as it has no attributes.
					if(reader.Name=="test" && reader.NodeType==XmlNodeType.Element){
						XmlDataTestStruct xml=new XmlDataTestStruct();
						xml.id=System.Convert.ToInt32(reader.GetAttribute("id"));
						xml.name=reader.GetAttribute("name");
						xml.date=System.Convert.ToDateTime(reader.GetAttribute("date"),CultureInfo.InvariantCulture);
						xml.version=System.Convert.ToInt32(reader.GetAttribute("version"));
						xml.language=reader.GetAttribute("language");
						list.Add(xml);
					}
				}
			}catch(Exception e){
				Console.WriteLine( e.Message );
			}finally{
				if(reader!=null) reader.Close();
			}
			XmlDataTestStruct[] array=new XmlDataTestStruct[list.Count];
			for(int i=0;i<list.Count;i++){
				array[i]=(XmlDataTestStruct)list[i];
			}
			return array;
		}
		/// <summary>
		/// id starts at -1, and is set to it again on a parse error, so SetXml calls no handler for
		/// input that did not parse. When several "test" elements are present, the last one wins.
		/// </summary>
		public void FromXml( string text ) {
			XmlTextReader reader = null;
			id=-1;
			try {
				StringReader stringReader = new StringReader( text );
				reader=new XmlTextReader( stringReader );
				reader.XmlResolver=null;
				while(reader.Read()){
					if(reader.Name=="test" && reader.NodeType==XmlNodeType.Element){
						// Each field is set in turn, so a failure on date or version leaves id and
						// name already changed; the catch resets only id.
						id=System.Convert.ToInt32(reader.GetAttribute("id"));
						name=reader.GetAttribute("name");
						// Parsing uses the invariant culture, as ToXml writes the date, so the
						// culture settings of either machine do not matter.
						date=System.Convert.ToDateTime(reader.GetAttribute("date"),CultureInfo.InvariantCulture);
						version=System.Convert.ToInt32(reader.GetAttribute("version"));
						language=reader.GetAttribute("language");
					}
				}
			}catch(Exception e){
				Console.WriteLine( e.Message );
				id=-1;
			}finally{
				if(reader!=null) reader.Close();
			}
		}
		/// <summary>
		/// Writes a "list" root with one "test" element per entry in array order, the shape
		/// FromArrayXml reads. WriteAttributeString escapes characters such as &amp; and quotes in
		/// name and language.
		/// </summary>
		static public string ToArrayXml( XmlDataTestStruct[] xmldatas ) {
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stringWriter);
			writer.WriteStartDocument( true );
			writer.WriteStartElement( "list","");
			for(int i=0;i<xmldatas.Length;i++){
				writer.WriteStartElement("test","");
				writer.WriteAttributeString("id",xmldatas[i].id.ToString());
				writer.WriteAttributeString("name",xmldatas[i].name);
				// ISO 8601 with the fraction of a second, the same under any culture, which FromXml
				// parses back.
				writer.WriteAttributeString("date",xmldatas[i].date.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF",CultureInfo.InvariantCulture));
				writer.WriteAttributeString("version",xmldatas[i].version.ToString());
				writer.WriteAttributeString("language",xmldatas[i].language);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			return stringWriter.ToString();
		}
		public string ToXml() {
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stringWriter);
			writer.WriteStartDocument( true );
			writer.WriteStartElement( "test","");
			writer.WriteAttributeString("id",id.ToString());
			// A null name or language is written as an empty attribute, and FromXml then reads "" back.
			writer.WriteAttributeString("name",name);
			// FFFFFFF drops trailing zeros, and the dot as well when the fraction is zero:
			// 10:30:00.5 is written as T10:30:00.5 and a whole second as T10:30:00. No offset is
			// written, so the parsed value has Kind Unspecified.
			writer.WriteAttributeString("date",date.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF",CultureInfo.InvariantCulture));
			writer.WriteAttributeString("version",version.ToString());
			writer.WriteAttributeString("language",language);
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			return stringWriter.ToString();
		}
	} // end XmlDataTestStruct
	// ***************************************************************************

	public sealed class XmlDataTest
	{
		// -----------------------------------------------------------------------------
		public static string SetUrl(){
			return "settest";
		}
		public static string GetUrl(){
			return "gettest";
		}
		public static string ListUrl(){
			return "listtest";
		}

		// -----------------------------------------------------------------------------
		public delegate void TestDelegate(ref int id,ref string name,ref DateTime date,ref int version,ref string language);
		/// <summary>
		/// Backing field of m_getTest; handlers combine here through the explicit accessors and
		/// stay shared by every caller until removed.
		/// </summary>
		private static TestDelegate getTestHandler=null;
		public static event TestDelegate m_getTest {
			add{ getTestHandler+=value; }
			remove{ getTestHandler-=value; }
		}
		private static TestDelegate setTestHandler=null;
		public static event TestDelegate m_setTest {
			add{ setTestHandler+=value; }
			remove{ setTestHandler-=value; }
		}
		private static TestDelegate modifyTestHandler=null;
		public static event TestDelegate m_modifyTest {
			add{ modifyTestHandler+=value; }
			remove{ modifyTestHandler-=value; }
		}
		/// <summary>
		/// The handler replaces the five arrays through ref; entry i of each array makes up the
		/// i-th struct.
		/// </summary>
		public delegate void ListTestDelegate(ref int[] id,ref string[] name,ref DateTime[] date,ref int[]version,ref string[] language);
		private static ListTestDelegate listTestHandler=null;
		public static event ListTestDelegate m_listTest {
			add{ listTestHandler+=value; }
			remove{ listTestHandler-=value; }
		}

		// -----------------------------------------------------------------------------
		static public XmlDataTestStruct GetXml( string text ) {
			XmlDataTestStruct d=new XmlDataTestStruct();
			d.FromXml(text);
			if(getTestHandler!=null) getTestHandler(ref d.id,ref d.name,ref d.date,ref d.version,ref d.language);
			return d;
		}
		/// <summary>
		/// The text is not read, and null comes back when nobody subscribed. id.Length sets the
		/// count, so the other arrays need at least that many entries; id {3} with name {"a"} and
		/// matching single-entry arrays gives one struct with id 3 and name "a".
		/// </summary>
		static public XmlDataTestStruct[] ListXml( string text ) {		
			if(listTestHandler!=null){
				int[] id=new int[0],version=new int[0];
				string[] name=new string[0],language=new string[0];
				DateTime[] date=new DateTime[0];
				listTestHandler(ref id,ref name,ref date,ref version,ref language);
				XmlDataTestStruct[] xmldatas= new XmlDataTestStruct[id.Length];
				for(int i=0;i<id.Length;i++){
					xmldatas[i].id=id[i];
					xmldatas[i].name=name[i];
					xmldatas[i].date=date[i];
					xmldatas[i].version=version[i];
					xmldatas[i].language=language[i];
				}
				return xmldatas;
			}
			return null;
		}
		/// <summary>
		/// A request without an id parses as 0 and goes to the create handler, a positive id to the
		/// modify handler. The struct returns with whatever that handler wrote, or as parsed when
		/// none is subscribed.
		/// </summary>
		static public XmlDataTestStruct SetXml( string text ) {
			XmlDataTestStruct d=new XmlDataTestStruct();
			d.FromXml(text);
			// Input that did not parse (id -1) reaches no handler.
			if(d.id==-1) return d;
			if(d.id<1){
				if(setTestHandler!=null) setTestHandler(ref d.id,ref d.name,ref d.date,ref d.version,ref d.language);
			}else{
				if(modifyTestHandler!=null) modifyTestHandler(ref d.id,ref d.name,ref d.date,ref d.version,ref d.language);
			}
			return d;
		}

		// ===================
	} // end XmlDataTest
}
