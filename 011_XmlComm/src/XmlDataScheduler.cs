/*
 * Converts scheduler entries of seven integer fields between XML text and XmlDataSchedulerStruct,
 * and routes requests to handlers subscribed through static events on XmlDataScheduler. FromXml
 * and FromArrayXml pick "scheduler" start tags out of the text, ToXml writes one as the root, and
 * ToArrayXml wraps several in a "list" element. GetXml and SetXml parse a request, hand each field
 * by ref to the get, create or modify handler, and return the struct with whatever the handler
 * wrote. The two list calls instead let a handler fill parallel arrays and zip them into structs
 * by index.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

namespace XmlComm {
	// ***************************************************************************
	[Serializable, StructLayout( LayoutKind.Sequential )]
	public struct XmlDataSchedulerStruct {
		public int id;
		public int day;
		public int hour;
		public int min;
		public int sec;
		public int ms;
		public int performanceId;
		/// <summary>
		/// Sets every field to zero, the same values that new XmlDataSchedulerStruct() gives, which
		/// is what the parsing and list code here use.
		/// </summary>
		public XmlDataSchedulerStruct(bool b) {
			id=0;
			day=0;
			min=0;
			hour=0;
			sec=0;
			ms=0;
			performanceId=0;
		}
		/// <summary>
		/// Builds one struct per "scheduler" start tag at any depth, in document order. A missing
		/// attribute reads as 0, since Convert.ToInt32 maps null to 0. A non-numeric value or
		/// malformed XML throws, the catch writes the message to the console, and the entries
		/// collected before the error are still returned. The result is never null: empty or
		/// unreadable text gives a zero-length array.
		/// </summary>
		static public XmlDataSchedulerStruct[] FromArrayXml( string text ) {
			XmlTextReader reader = null;
			System.Collections.ArrayList list=new System.Collections.ArrayList();
			try{
				StringReader stringReader = new StringReader( text );
				reader=new XmlTextReader( stringReader );
				// With no resolver, DTD and external entity references are not fetched while
				// reading.
				reader.XmlResolver=null;
				while(reader.Read()){
					// Only start tags are read: an end tag has the same name but no attributes.
					if(reader.Name=="scheduler" && reader.NodeType==XmlNodeType.Element){
						XmlDataSchedulerStruct xml=new XmlDataSchedulerStruct();
						xml.id=System.Convert.ToInt32(reader.GetAttribute("id"));
						xml.day=System.Convert.ToInt32(reader.GetAttribute("day"));
						xml.hour=System.Convert.ToInt32(reader.GetAttribute("hour"));
						xml.min=System.Convert.ToInt32(reader.GetAttribute("min"));
						xml.sec=System.Convert.ToInt32(reader.GetAttribute("sec"));
						xml.ms=System.Convert.ToInt32(reader.GetAttribute("ms"));
						xml.performanceId=System.Convert.ToInt32(reader.GetAttribute("performanceid"));
						list.Add(xml);
					}
				}
			}catch(Exception e){
				Console.WriteLine( e.Message );
			}finally{
				if(reader!=null) reader.Close();
			}
			// The ArrayList holds boxed structs; each is unboxed into the typed array in the order
			// it was read.
			XmlDataSchedulerStruct[] array=new XmlDataSchedulerStruct[list.Count];
			for(int i=0;i<list.Count;i++){
				array[i]=(XmlDataSchedulerStruct)list[i];
			}
			return array;
		}
		/// <summary>
		/// Sets id to -1 first, and again on a parse error, so for input with no "scheduler" element
		/// or that did not parse SetXml calls no handler. If several elements are present, the last
		/// one read wins.
		/// </summary>
		public void FromXml( string text ) {
			XmlTextReader reader = null;
			id=-1;
			try {
				StringReader stringReader = new StringReader( text );
				reader=new XmlTextReader( stringReader );
				reader.XmlResolver=null;
				while(reader.Read()){
					// An end tag with this name is skipped, as it has no attributes.
					if(reader.Name=="scheduler" && reader.NodeType==XmlNodeType.Element){
						// Fields are assigned one at a time, so when a later attribute fails to
						// convert, the ones before it keep their new values and only id is put
						// back to -1 by the catch.
						id=System.Convert.ToInt32(reader.GetAttribute("id"));
						day=System.Convert.ToInt32(reader.GetAttribute("day"));
						hour=System.Convert.ToInt32(reader.GetAttribute("hour"));
						min=System.Convert.ToInt32(reader.GetAttribute("min"));
						sec=System.Convert.ToInt32(reader.GetAttribute("sec"));
						ms=System.Convert.ToInt32(reader.GetAttribute("ms"));
						performanceId=System.Convert.ToInt32(reader.GetAttribute("performanceid"));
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
		/// Writes a standalone XML declaration, a "list" root and one empty "scheduler" element per
		/// entry in array order, each field as a decimal attribute under the names FromArrayXml
		/// reads. An empty array gives the declaration and an empty list element.
		/// </summary>
		static public string ToArrayXml( XmlDataSchedulerStruct[] xmldatas ) {
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stringWriter);
			writer.WriteStartDocument( true );
			writer.WriteStartElement( "list","");
			for(int i=0;i<xmldatas.Length;i++){
				writer.WriteStartElement("scheduler","");
				writer.WriteAttributeString("id",xmldatas[i].id.ToString());
				writer.WriteAttributeString("day",xmldatas[i].day.ToString());
				writer.WriteAttributeString("hour",xmldatas[i].hour.ToString());
				writer.WriteAttributeString("min",xmldatas[i].min.ToString());
				writer.WriteAttributeString("sec",xmldatas[i].sec.ToString());
				writer.WriteAttributeString("ms",xmldatas[i].ms.ToString());
				writer.WriteAttributeString("performanceid",xmldatas[i].performanceId.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			// Closing before ToString makes the writer push all its output into stringWriter.
			writer.Close();
			return stringWriter.ToString();
		}
		public string ToXml() {
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stringWriter);
			writer.WriteStartDocument( true );
			writer.WriteStartElement( "scheduler","");
			writer.WriteAttributeString("id",id.ToString());
			writer.WriteAttributeString("day",day.ToString());
			writer.WriteAttributeString("hour",hour.ToString());
			writer.WriteAttributeString("min",min.ToString());
			writer.WriteAttributeString("sec",sec.ToString());
			writer.WriteAttributeString("ms",ms.ToString());
			writer.WriteAttributeString("performanceid",performanceId.ToString());
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			return stringWriter.ToString();
		}
	} // end XmlDataSchedulerStruct
	// ***************************************************************************

	public sealed class XmlDataScheduler
	{
		// -----------------------------------------------------------------------------
		public static string SetUrl(){
			return "setscheduler";
		}
		public static string GetUrl(){
			return "getscheduler";
		}
		public static string ListUrl(){
			return "listscheduler";
		}
		public static string ListWithPerformanceIdUrl(){
			return "listwithperformanceidscheduler";
		}

		// -----------------------------------------------------------------------------
		public delegate void SchedulerDelegate(ref int id,ref int day,ref int hour,ref int min,ref int sec,ref int ms,ref int performanceid);
		/// <summary>
		/// Backing field of m_getFile; the explicit add and remove combine delegates here, so a
		/// subscription lasts until removed and GetXml invokes every subscriber in the order they
		/// were added.
		/// </summary>
		private static SchedulerDelegate getFileHandler=null;
		public static event SchedulerDelegate m_getFile {
			add{ getFileHandler+=value; }
			remove{ getFileHandler-=value; }
		}
		private static SchedulerDelegate setFileHandler=null;
		public static event SchedulerDelegate m_setFile {
			add{ setFileHandler+=value; }
			remove{ setFileHandler-=value; }
		}
		private static SchedulerDelegate modifyFileHandler=null;
		public static event SchedulerDelegate m_modifyFile {
			add{ modifyFileHandler+=value; }
			remove{ modifyFileHandler-=value; }
		}
		/// <summary>
		/// A handler replaces the seven arrays through ref; they are read as columns, entry i of
		/// each array forming the i-th struct.
		/// </summary>
		public delegate void ListSchedulerDelegate(ref int[] id,ref int[] day,ref int[]hour,ref int[] min,ref int[] sec,ref int[] ms,ref int[] performanceid);
		private static ListSchedulerDelegate listFileHandler=null;
		public static event ListSchedulerDelegate m_listFile {
			add{ listFileHandler+=value; }
			remove{ listFileHandler-=value; }
		}
		public delegate void ListSchedulerWithPerformanceIdDelegate(int performance_id,ref int[] id,ref int[] day,ref int[]hour,ref int[] min,ref int[] sec,ref int[] ms,ref int[] performanceid);
		private static ListSchedulerWithPerformanceIdDelegate listSchedulerWithPerformanceIdHandler=null;
		public static event ListSchedulerWithPerformanceIdDelegate m_listSchedulerWithPerformanceId {
			add{ listSchedulerWithPerformanceIdHandler+=value; }
			remove{ listSchedulerWithPerformanceIdHandler-=value; }
		}

		// -----------------------------------------------------------------------------
		static public XmlDataSchedulerStruct GetXml( string text ) {
			XmlDataSchedulerStruct d=new XmlDataSchedulerStruct();
			d.FromXml(text);
			if(getFileHandler!=null) getFileHandler(ref d.id,ref d.day,ref d.hour,ref d.min,ref d.sec,ref d.ms,ref d.performanceId);
			return d;
		}
		/// <summary>
		/// The text is not read. Without a list subscriber the result is null; otherwise the arrays
		/// start empty, so a handler that assigns nothing yields a zero-length array. id.Length
		/// sets the count and the other arrays need at least that many entries. For example id {4,
		/// 7} with day {1, 2} gives two structs, the second with id 7 and day 2.
		/// </summary>
		static public XmlDataSchedulerStruct[] ListXml( string text ) {		
			if(listFileHandler!=null){
				int[] id=new int[0],day=new int[0],hour=new int[0],min=new int[0],sec=new int[0],ms=new int[0],performanceid=new int[0];
				listFileHandler(ref id,ref day,ref hour,ref min,ref sec,ref ms,ref performanceid);
				XmlDataSchedulerStruct[] xmldatas= new XmlDataSchedulerStruct[id.Length];
				for(int i=0;i<id.Length;i++){
					xmldatas[i].id=id[i];
					xmldatas[i].day=day[i];
					xmldatas[i].hour=hour[i];
					xmldatas[i].min=min[i];
					xmldatas[i].sec=sec[i];
					xmldatas[i].ms=ms[i];
					xmldatas[i].performanceId=performanceid[i];
				}
				return xmldatas;
			}
			return null;
		}
		/// <summary>
		/// Because a fresh struct is parsed, a request without an id attribute arrives as 0 and
		/// goes to the create handler. An id="-1" written in the request is handled like unparsed
		/// input.
		/// </summary>
		static public XmlDataSchedulerStruct SetXml( string text ) {
			XmlDataSchedulerStruct d=new XmlDataSchedulerStruct();
			d.FromXml(text);
			// The -1 that FromXml sets when nothing parsed goes back with no handler called. Another
			// id below 1 goes to the create handler, which can write the new id back through ref.
			// Any id of 1 or more goes to the modify handler.
			if(d.id==-1) return d;
			if(d.id<1){
				if(setFileHandler!=null) setFileHandler(ref d.id,ref d.day,ref d.hour,ref d.min,ref d.sec,ref d.ms,ref d.performanceId);
			}else{
				if(modifyFileHandler!=null) modifyFileHandler(ref d.id,ref d.day,ref d.hour,ref d.min,ref d.sec,ref d.ms,ref d.performanceId);
			}
			return d;
		}
		/// <summary>
		/// Returns null before parsing anything when no one subscribed. Only performanceId is taken
		/// from the request; if that attribute is missing, or parsing failed before reaching it,
		/// the handler gets 0. The arrays it returns are zipped as in ListXml.
		/// </summary>
		static public XmlDataSchedulerStruct[] ListXmlWithPerformanceId( string text ) {
			if(listSchedulerWithPerformanceIdHandler!=null){
				XmlDataSchedulerStruct d=new XmlDataSchedulerStruct();
				d.FromXml(text);
				int[] id=new int[0],day=new int[0],hour=new int[0],min=new int[0],sec=new int[0],ms=new int[0],performanceid=new int[0];
				listSchedulerWithPerformanceIdHandler(d.performanceId,ref id,ref day,ref hour,ref min,ref sec,ref ms,ref performanceid);
				XmlDataSchedulerStruct[] xmldatas= new XmlDataSchedulerStruct[id.Length];
				for(int i=0;i<id.Length;i++){
					xmldatas[i].id=id[i];
					xmldatas[i].day=day[i];
					xmldatas[i].hour=hour[i];
					xmldatas[i].min=min[i];
					xmldatas[i].sec=sec[i];
					xmldatas[i].ms=ms[i];
					xmldatas[i].performanceId=performanceid[i];
				}
				return xmldatas;
			}
			return null;
		}

		// ===================
	} // end XmlDataScheduler
}
