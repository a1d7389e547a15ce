/*
 * Converts user records of three integers (id, vuid, injectorId) between "user" XML elements and
 * XmlDataUserStruct, and forwards requests to handlers subscribed through static events on
 * XmlDataUser. GetXml and SetXml parse the request text, pass its fields by ref to the get, create
 * or modify handler, and return the struct with whatever the handler left in it. ListXml and
 * ListXmlWithInjectorId let a handler fill parallel arrays and zip them into structs by index; the
 * second first reads injectorId from the request and passes it to the handler. Handlers live in
 * static fields and are shared by every caller.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

namespace XmlComm {
	// ***************************************************************************
	[Serializable, StructLayout( LayoutKind.Sequential )]
	public struct XmlDataUserStruct {
		public int id;
		public int vuid;
		public int injectorId;
		/// <summary>
		/// Sets all three fields to zero, the values new XmlDataUserStruct() also gives.
		/// </summary>
		public XmlDataUserStruct(bool b) {
			id=0;
			vuid=0;
			injectorId=0;
		}
		/// <summary>
		/// Collects one struct per "user" start tag in document order; a missing attribute reads as
		/// 0, and when a value fails to convert or the XML is malformed the message is logged and
		/// the entries read so far are returned.
		/// </summary>
		static public XmlDataUserStruct[] FromArrayXml( string text ) {
			XmlTextReader reader = null;
			System.Collections.ArrayList list=new System.Collections.ArrayList();
			try{
				StringReader stringReader = new StringReader( text );
				reader=new XmlTextReader( stringReader );
				reader.XmlResolver=null;
				while(reader.Read()){
					// An end tag with this name is skipped, as it has no attributes.
					if(reader.Name=="user" && reader.NodeType==XmlNodeType.Element){
						XmlDataUserStruct xml=new XmlDataUserStruct();
						xml.id=System.Convert.ToInt32(reader.GetAttribute("id"));
						xml.vuid=System.Convert.ToInt32(reader.GetAttribute("vuid"));
						xml.injectorId=System.Convert.ToInt32(reader.GetAttribute("injectorid"));
						list.Add(xml);
					}
				}
			}catch(Exception e){
				Console.WriteLine( e.Message );
			}finally{
				if(reader!=null) reader.Close();
			}
			XmlDataUserStruct[] array=new XmlDataUserStruct[list.Count];
			for(int i=0;i<list.Count;i++){
				array[i]=(XmlDataUserStruct)list[i];
			}
			return array;
		}
		/// <summary>
		/// Starts with id -1, and is set to it again on a parse error, so SetXml calls no handler for
		/// input that did not parse. If there are several "user" elements, the last one wins.
		/// </summary>
		public void FromXml( string text ) {
			XmlTextReader reader = null;
			id=-1;
			try {
				StringReader stringReader = new StringReader( text );
				reader=new XmlTextReader( stringReader );
				reader.XmlResolver=null;
				while(reader.Read()){
					if(reader.Name=="user" && reader.NodeType==XmlNodeType.Element){
						// A failure on vuid or injectorid leaves the fields set before it changed;
						// the catch puts back only id.
						id=System.Convert.ToInt32(reader.GetAttribute("id"));
						vuid=System.Convert.ToInt32(reader.GetAttribute("vuid"));
						injectorId=System.Convert.ToInt32(reader.GetAttribute("injectorid"));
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
		/// Writes a "list" root holding one "user" element per entry, in array order, with the
		/// attribute names FromArrayXml reads; an empty array gives an empty list element.
		/// </summary>
		static public string ToArrayXml( XmlDataUserStruct[] xmldatas ) {
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stringWriter);
			writer.WriteStartDocument( true );
			writer.WriteStartElement( "list","");
			for(int i=0;i<xmldatas.Length;i++){
				writer.WriteStartElement("user","");
				writer.WriteAttributeString("id",xmldatas[i].id.ToString());
				writer.WriteAttributeString("vuid",xmldatas[i].vuid.ToString());
				writer.WriteAttributeString("injectorid",xmldatas[i].injectorId.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			return stringWriter.ToString();
		}
		/// <summary>
		/// Writes a single "user" element as the root, the form FromXml reads back.
		/// </summary>
		public string ToXml() {
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stringWriter);
			writer.WriteStartDocument( true );
			writer.WriteStartElement( "user","");
			writer.WriteAttributeString("id",id.ToString());
			writer.WriteAttributeString("vuid",vuid.ToString());
			writer.WriteAttributeString("injectorid",injectorId.ToString());
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			return stringWriter.ToString();
		}
	} // end XmlDataUserStruct
	// ***************************************************************************

	public sealed class XmlDataUser
	{
		// -----------------------------------------------------------------------------
		public static string SetUrl(){
			return "setuser";
		}
		public static string GetUrl(){
			return "getuser";
		}
		public static string ListUrl(){
			return "listuser";
		}
		public static string ListWithInjectorIdUrl(){
			return "listwithinjectoriduser";
		}

		// -----------------------------------------------------------------------------
		public delegate void UserDelegate(ref int id,ref int vuid,ref int injectorid);
		/// <summary>
		/// Backing field of m_getUser; the explicit accessors add and remove handlers here, shared
		/// by all callers of GetXml.
		/// </summary>
		private static UserDelegate getUserHandler=null;
		public static event UserDelegate m_getUser {
			add{ getUserHandler+=value; }
			remove{ getUserHandler-=value; }
		}
		private static UserDelegate setUserHandler=null;
		public static event UserDelegate m_setUser {
			add{ setUserHandler+=value; }
			remove{ setUserHandler-=value; }
		}
		private static UserDelegate modifyUserHandler=null;
		public static event UserDelegate m_modifyUser {
			add{ modifyUserHandler+=value; }
			remove{ modifyUserHandler-=value; }
		}
		/// <summary>
		/// Three parallel arrays replaced through ref; entry i of each forms the i-th struct.
		/// </summary>
		public delegate void ListUserDelegate(ref int[] id,ref int[] vuid,ref int[]injectorid);
		private static ListUserDelegate listUserHandler=null;
		public static event ListUserDelegate m_listUser {
			add{ listUserHandler+=value; }
			remove{ listUserHandler-=value; }
		}
		/// <summary>
		/// The injector id taken from the request comes first, by value, followed by the same
		/// arrays as ListUserDelegate.
		/// </summary>
		public delegate void ListUserWithInjectorIdDelegate(int injector_id,ref int[] id,ref int[] vuid,ref int[]injectorid);
		private static ListUserWithInjectorIdDelegate listUserWithInjectorIdHandler=null;
		public static event ListUserWithInjectorIdDelegate m_listUserWithInjectorId {
			add{ listUserWithInjectorIdHandler+=value; }
			remove{ listUserWithInjectorIdHandler-=value; }
		}

		// -----------------------------------------------------------------------------
		static public XmlDataUserStruct GetXml( string text ) {
			XmlDataUserStruct d=new XmlDataUserStruct();
			d.FromXml(text);
			if(getUserHandler!=null) getUserHandler(ref d.id,ref d.vuid,ref d.injectorId);
			return d;
		}
		/// <summary>
		/// Ignores its text and returns null with no subscriber. The count is id.Length, so vuid
		/// and injectorid need as many entries; id {5, 9}, vuid {1, 2}, injectorid {3, 3} give two
		/// structs, the first with id 5, vuid 1 and injectorId 3.
		/// </summary>
		static public XmlDataUserStruct[] ListXml( string text ) {		
			if(listUserHandler!=null){
				int[] id=new int[0],vuid=new int[0],injectorid=new int[0];
				listUserHandler(ref id,ref vuid,ref injectorid);
				XmlDataUserStruct[] xmldatas= new XmlDataUserStruct[id.Length];
				for(int i=0;i<id.Length;i++){
					xmldatas[i].id=id[i];
					xmldatas[i].vuid=vuid[i];
					xmldatas[i].injectorId=injectorid[i];
				}
				return xmldatas;
			}
			return null;
		}
		/// <summary>
		/// A missing id parses as 0 and reaches the create handler; an explicit id of -1 is
		/// returned untouched, as unparsed input is.
		/// </summary>
		static public XmlDataUserStruct SetXml( string text ) {
			XmlDataUserStruct d=new XmlDataUserStruct();
			d.FromXml(text);
			// Input that did not parse (id -1) reaches no handler.
			if(d.id==-1) return d;
			if(d.id<1){
				if(setUserHandler!=null) setUserHandler(ref d.id,ref d.vuid,ref d.injectorId);
			}else{
				if(modifyUserHandler!=null) modifyUserHandler(ref d.id,ref d.vuid,ref d.injectorId);
			}
			return d;
		}
		/// <summary>
		/// Null comes back, with the text unread, when no one subscribed. Otherwise only injectorId
		/// is used from the request, 0 when absent or not reached before a parse error, and the
		/// handler's arrays are zipped as in ListXml.
		/// </summary>
		static public XmlDataUserStruct[] ListXmlWithInjectorId( string text ) {
			if(listUserWithInjectorIdHandler!=null){
				XmlDataUserStruct d=new XmlDataUserStruct();
				d.FromXml(text);
				int[] id=new int[0],vuid=new int[0],injectorid=new int[0];
				listUserWithInjectorIdHandler(d.injectorId,ref id,ref vuid,ref injectorid);
				XmlDataUserStruct[] xmldatas= new XmlDataUserStruct[id.Length];
				for(int i=0;i<id.Length;i++){
					xmldatas[i].id=id[i];
					xmldatas[i].vuid=vuid[i];
					xmldatas[i].injectorId=injectorid[i];
				}
				return xmldatas;
			}
			return null;
		}

		// ===================
	} // end XmlDataUser
}
