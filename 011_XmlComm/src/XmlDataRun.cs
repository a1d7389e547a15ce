/*
 * Moves run records, with ids, a date and two URL and port pairs, between XML text and code, and
 * routes parsed requests to handlers registered through static events. The struct writes one run
 * element, or a list root of them, and parses them back. Dates are written in a fixed invariant
 * format so the reader recovers them under any culture. Parsing errors are caught and printed,
 * leaving id at -1 for a single record or a shortened array for a list. XmlDataRun's SetXml picks
 * the set or modify handler by id, and its list methods zip the parallel arrays a handler fills
 * into structs, returning null when no handler is registered.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using System.IO;

namespace XmlComm {
	public struct XmlDataRunStruct
	{
		public int  id;
		public int  testId;
		public DateTime  date;
		public string  controllerUrl;
		public int  controllerPort;
		public string  collectorUrl;
		public int  collectorPort;
		/// <summary>
		/// The parsers call the parameterless new XmlDataRunStruct(), which leaves date at
		/// DateTime.MinValue and strings null. Only this constructor gives the current local time
		/// and empty strings, whatever the bool.
		/// </summary>
		public XmlDataRunStruct(bool b)
		{
			id = 0;
			testId = 0;
			date = DateTime.Now;
			controllerUrl = string.Empty;
			controllerPort = 0;
			collectorUrl = string.Empty;
			collectorPort = 0;
		}

		/// <summary>
		/// Gathers every run element in document order; empty text, text with no run elements, or
		/// an error on the first element all give a zero-length array.
		/// </summary>
		public static XmlDataRunStruct[] FromArrayXml(string text)
		{
			XmlTextReader reader = null;
			ArrayList al = new ArrayList();
			try
			{
				StringReader stream = new StringReader(text);
				reader = new XmlTextReader(stream);
				// With no resolver, no external DTD or entity referenced by the text is fetched.
				reader.XmlResolver = null;

				while(reader.Read())
				{
					// Only the start tag is read: an end tag has the same name but no attributes.
					if(reader.Name == "run" && reader.NodeType == XmlNodeType.Element)
					{
						XmlDataRunStruct s = new XmlDataRunStruct();
						s.id = Convert.ToInt32(reader.GetAttribute("id"));
						// A missing testid or port reads as 0 through Convert.ToInt32(null);
						// non-numeric text throws, which ends the loop with only the earlier
						// records kept.
						s.testId = Convert.ToInt32(reader.GetAttribute("testid"));
						// A missing date attribute gives DateTime.MinValue, because
						// Convert.ToDateTime maps null to it; the date is parsed with the invariant
						// culture.
						s.date = Convert.ToDateTime(reader.GetAttribute("date"), CultureInfo.InvariantCulture);
						// URL attributes are plain strings; a missing one is left null, not empty.
						s.controllerUrl = reader.GetAttribute("controllerurl");
						s.controllerPort = Convert.ToInt32(reader.GetAttribute("controllerport"));
						s.collectorUrl = reader.GetAttribute("collectorurl");
						s.collectorPort = Convert.ToInt32(reader.GetAttribute("collectorport"));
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

			XmlDataRunStruct[] list = new XmlDataRunStruct[al.Count];
			for(int i = 0;i < al.Count ;i ++)
				list[i] = (XmlDataRunStruct)al[i];
			return list;
		}
		
		/// <summary>
		/// The last run element in the text wins, because each match overwrites every field.
		/// </summary>
		public void FromXml(string text) 
		{
			XmlTextReader reader = null;
			// -1 marks that no run element was read, or that it did not parse; SetXml then calls no
			// handler.
			this.id = -1;
			try
			{
				StringReader stream = new StringReader(text);
				reader = new XmlTextReader(stream);
				reader.XmlResolver = null;

				while(reader.Read())
				{
					if(reader.Name == "run" && reader.NodeType == XmlNodeType.Element)
					{
						this.id = Convert.ToInt32(reader.GetAttribute("id"));
						this.testId = Convert.ToInt32(reader.GetAttribute("testid"));
						// The invariant culture reads the date ToXml writes, whatever the local
						// settings.
						this.date = Convert.ToDateTime(reader.GetAttribute("date"), CultureInfo.InvariantCulture);
						this.controllerUrl = reader.GetAttribute("controllerurl");
						this.controllerPort = Convert.ToInt32(reader.GetAttribute("controllerport"));
						this.collectorUrl = reader.GetAttribute("collectorurl");
						this.collectorPort = Convert.ToInt32(reader.GetAttribute("collectorport"));
					}
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				// A throw can land after some fields are set, so id goes back to -1 to mark the
				// record as unread, even though other fields may hold new values.
				this.id = -1;
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
		}
		
		/// <summary>
		/// Writes a standalone document with a list root and one run element per entry, in array
		/// order; FromArrayXml reads it back.
		/// </summary>
		public static string ToArrayXml(XmlDataRunStruct[] data)
		{
			StringWriter stream = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stream);
			writer.WriteStartDocument(true);
			writer.WriteStartElement("list", "");
			for(int i = 0;i < data.Length;i ++)
			{
				writer.WriteStartElement("run", "");
				writer.WriteAttributeString("id", data[i].id.ToString());
				writer.WriteAttributeString("testid", data[i].testId.ToString());
				// The date is written as ISO 8601 with the fraction of a second, the same under any
				// culture, so a reader with other settings gets the same date.
				writer.WriteAttributeString("date", data[i].date.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("controllerurl", data[i].controllerUrl);
				writer.WriteAttributeString("controllerport", data[i].controllerPort.ToString());
				writer.WriteAttributeString("collectorurl", data[i].collectorUrl);
				writer.WriteAttributeString("collectorport", data[i].collectorPort.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			// Close must come first so the end tags are flushed into the StringWriter before its
			// text is taken.
			return stream.ToString();
		}
		
		/// <summary>
		/// Writes this struct as a single standalone run element, the shape that FromXml, and
		/// through it the dispatcher's GetXml and SetXml, reads.
		/// </summary>
		public string ToXml()
		{
			StringWriter stream = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stream);
			writer.WriteStartDocument(true);
			writer.WriteStartElement("run", "");
			writer.WriteAttributeString("id", this.id.ToString());
			writer.WriteAttributeString("testid", this.testId.ToString());
			// Same date format as the array writer; a round trip keeps the fraction of a second.
			writer.WriteAttributeString("date", this.date.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("controllerurl", this.controllerUrl);
			writer.WriteAttributeString("controllerport", this.controllerPort.ToString());
			writer.WriteAttributeString("collectorurl", this.collectorUrl);
			writer.WriteAttributeString("collectorport", this.collectorPort.ToString());
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			return stream.ToString();
		}
	}

	public sealed class XmlDataRun
	{
		/// <summary>
		/// All parameters are ref, so combined handlers run in order on the same variables; the
		/// handler added last has the final say on each field.
		/// </summary>
		public delegate void RunDelegate(ref int id, ref int testid, ref DateTime date, ref string  controllerurl, ref int  controllerport, ref string  collectorurl, ref int  collectorport);
		public delegate void ListRunDelegate(ref int[] id, ref int[] testid, ref DateTime[] date, ref string[] controllerurl, ref int[] controllerport, ref string[] collectorurl, ref int[] collectorport);
		public delegate void ListRunWithTestIdDelegate(int test_id, ref int[] id, ref int[] testid, ref DateTime[] date, ref string[] controllerurl, ref int[] controllerport, ref string[] collectorurl, ref int[] collectorport);
		
		static RunDelegate getRunHandler = null;
		/// <summary>
		/// Synchronized add and remove lock on the type, so concurrent subscriptions don't
		/// overwrite each other; the other four events match.
		/// </summary>
		public static event RunDelegate m_getRun
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				getRunHandler = (RunDelegate)Delegate.Combine(getRunHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				getRunHandler = (RunDelegate)Delegate.Remove(getRunHandler, value);
			}
		}

		static RunDelegate setRunHandler = null;
		public static event RunDelegate m_setRun
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				setRunHandler = (RunDelegate)Delegate.Combine(setRunHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				setRunHandler = (RunDelegate)Delegate.Remove(setRunHandler, value);
			}
		}

		static RunDelegate modifyRunHandler = null;
		public static event RunDelegate m_modifyRun
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				modifyRunHandler = (RunDelegate)Delegate.Combine(modifyRunHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				modifyRunHandler = (RunDelegate)Delegate.Remove(modifyRunHandler, value);
			}
		}

		static ListRunDelegate listRunHandler = null;
		public static event ListRunDelegate m_listRun
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				listRunHandler = (ListRunDelegate)Delegate.Combine(listRunHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				listRunHandler = (ListRunDelegate)Delegate.Remove(listRunHandler, value);
			}
		}

		static ListRunWithTestIdDelegate listRunWithTestIdHandler = null;
		public static event ListRunWithTestIdDelegate m_listRunWithTestId
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				listRunWithTestIdHandler = (ListRunWithTestIdDelegate)Delegate.Combine(listRunWithTestIdHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				listRunWithTestIdHandler = (ListRunWithTestIdDelegate)Delegate.Remove(listRunWithTestIdHandler, value);
			}
		}
		
		public static string SetUrl(){ return "setrun"; }
		public static string GetUrl(){ return "getrun"; }
		public static string ListUrl(){ return "listrun"; }
		public static string ListWithTestIdUrl(){ return "listwithtestidrun"; }
		
		/// <summary>
		/// Parses first, then lets the handler read and overwrite any field by reference. The
		/// struct comes back even when no handler is registered, and then holds only what FromXml
		/// parsed.
		/// </summary>
		public static XmlDataRunStruct GetXml(string text)
		{
			XmlDataRunStruct s = new XmlDataRunStruct();
			s.FromXml(text);
			if(getRunHandler != null)
				getRunHandler (ref s.id, ref s.testId, ref s.date, ref s.controllerUrl, ref s.controllerPort, ref s.collectorUrl, ref s.collectorPort);
			return s;
		}
		
		public static XmlDataRunStruct[] ListXml(string text)
		{
			if(listRunHandler != null)
			{
				// Zero-length arrays are the starting state, so a handler that assigns nothing
				// yields an empty result rather than null.
				int[] id = new int[0];
				int[] testId = new int[0];
				DateTime[] date = new DateTime[0];
				string[] controllerUrl = new string[0];
				int[] controllerPort = new int[0];
				string[] collectorUrl = new string[0];
				int[] collectorPort = new int[0];

				listRunHandler (ref id, ref testId, ref date, ref controllerUrl, ref controllerPort, ref collectorUrl, ref collectorPort);
				// The count comes from id; the other six arrays need at least id.Length entries,
				// or IndexOutOfRangeException is thrown.
				XmlDataRunStruct[] data = new XmlDataRunStruct[id.Length];
				for(int i = 0 ;i < id.Length; i ++)
				{
					data[i].id = id[i];
					data[i].testId = testId[i];
					data[i].date = date[i];
					data[i].controllerUrl = controllerUrl[i];
					data[i].controllerPort = controllerPort[i];
					data[i].collectorUrl = collectorUrl[i];
					data[i].collectorPort = collectorPort[i];
				}
				return data;
			}
			return null;
		}
		
		public static XmlDataRunStruct SetXml(string text)
		{
			XmlDataRunStruct s = new XmlDataRunStruct();
			s.FromXml(text);
			// -1: no run element, or it did not parse. No handler is called, and -1 goes back.
			if( s.id == -1)
				return s;
			// For example, id 0 or a missing id attribute goes to setRunHandler, whose ref id can
			// carry a new id back; id 12 goes to modifyRunHandler.
			if( s.id < 1)
			{				
				if(setRunHandler != null)
					setRunHandler (ref s.id, ref s.testId, ref s.date, ref s.controllerUrl, ref s.controllerPort, ref s.collectorUrl, ref s.collectorPort);
			}
			else
			{
				if(modifyRunHandler != null)
					modifyRunHandler (ref s.id, ref s.testId, ref s.date, ref s.controllerUrl, ref s.controllerPort, ref s.collectorUrl, ref s.collectorPort);
			}
				
			return s;
		}
			    
		/// <summary>
		/// Only testid is used from the parsed text, passed by value as the filter; a missing
		/// testid, or an error before it is read, gives 0. The fill-and-zip steps match ListXml.
		/// </summary>
		public static XmlDataRunStruct[] ListXmlWithTestId(string text)
		{
			if(listRunWithTestIdHandler != null)
			{
				XmlDataRunStruct s = new XmlDataRunStruct();
				s.FromXml(text);

				int[] id = new int[0];
				int[] testId = new int[0];
				DateTime[] date = new DateTime[0];
				string[] controllerUrl = new string[0];
				int[] controllerPort = new int[0];
				string[] collectorUrl = new string[0];
				int[] collectorPort = new int[0];

				listRunWithTestIdHandler (s.testId, ref id, ref testId, ref date, ref controllerUrl, ref controllerPort, ref collectorUrl, ref collectorPort);
				XmlDataRunStruct[] data = new XmlDataRunStruct[id.Length];
				for(int i = 0 ;i < id.Length; i ++)
				{
					data[i].id = id[i];
					data[i].testId = testId[i];
					data[i].date = date[i];
					data[i].controllerUrl = controllerUrl[i];
					data[i].controllerPort = controllerPort[i];
					data[i].collectorUrl = collectorUrl[i];
					data[i].collectorPort = collectorPort[i];
				}
				return data;
			}
			return null;
		}
	}
}
