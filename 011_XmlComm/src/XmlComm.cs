/*
 * Converts file, injector and performance-alarm records to and from small XML documents, and
 * passes parsed requests to static event handlers. Each record struct can parse one element with
 * FromXml or a whole list with FromArrayXml, and can write one record or a "list" document in the
 * same attribute layout. XmlDataFile and XmlDataInjector parse an incoming message into a struct
 * and hand its fields by ref to whichever event is subscribed. They then return that struct, which
 * may now hold the handler's changes; list requests are answered from parallel arrays the handler
 * fills. XmlCommandStop only raises its event. Because every event is static, subscribers must be
 * attached before messages are handled, and they are shared process-wide.
 */
using System;

using System.Globalization;
using System.IO;
using System.Xml;
namespace XmlComm
{
//<>---------------------------------------------------------
public sealed class XmlCommandStop
{
	//---------------------
	public delegate void StopDelegate();
	//---------------------
	public static event StopDelegate m_stop;
	//---------------------
	public static string GetUrl()
	{
		return(@"stop");
	}
	//---------------------
	public static int FromXml(string text)
	{
		// The text argument is ignored: every call raises the stop event when at least one handler
		// is attached, and the result is 0 either way.
		if(m_stop != null)
		   m_stop();
		return 0;
	}
}

//-------------------------------------------------------
public struct XmlDataFileStruct
{
	public int id;
	public string name;
	public int version;
	public string script;
	public int type;
	public int testId;
	/// <summary>
	/// The bool argument is ignored; this constructor exists so strings start as String.Empty,
	/// whereas new XmlDataFileStruct() leaves name and script null.
	/// </summary>
	public XmlDataFileStruct(bool b)
	{
		id = 0;
		name = String.Empty;
		version = 0;
		script = String.Empty;
		type = 0;
		testId = 0;
	}
	/// <summary>
	/// Parses every record in a document such as the one ToArrayXml writes, returning an empty
	/// array, never null, when nothing matches or the first read fails.
	/// </summary>
	public static XmlDataFileStruct[] FromArrayXml(string text)
	{
		XmlTextReader reader = null;
		System.Collections.ArrayList vector = new System.Collections.ArrayList();
		try
		{
			StringReader stringReader = new StringReader(text);
			reader = new XmlTextReader(stringReader);
			// Every "file" start tag adds one record. Records parsed before a parse error are
			// kept and returned; the error is only written to the console.
			while (reader.Read())
			{
				// Matching ignores depth, so "file" tags are found inside a "list" root or any
				// other wrapper. End tags are not counted, and a self-closing file tag counts
				// once.
				if(reader.Name == "file" && reader.NodeType == XmlNodeType.Element)
				{
					XmlDataFileStruct drow;
					drow = new XmlDataFileStruct();
					// A non-numeric attribute throws here and ends the whole loop, so the record
					// being built is not added and later records are not read.
					drow.id = System.Convert.ToInt32(reader.GetAttribute("id"));
					// A missing string attribute yields null, not String.Empty.
					drow.name = reader.GetAttribute("name");
					drow.script = reader.GetAttribute("script");
					drow.testId = System.Convert.ToInt32(reader.GetAttribute("testid"));
					drow.type = System.Convert.ToInt32(reader.GetAttribute("type"));
					drow.version = System.Convert.ToInt32(reader.GetAttribute("version"));
					vector.Add(drow);
				}
			}
		}
		catch (Exception exception)
		{
			Console.WriteLine(exception.Message);
		}
		finally
		{
			if (reader != null)
				reader.Close();
		}
		// Copies the ArrayList into a typed array by unboxing each element, keeping document
		// order.
		XmlDataFileStruct[] cols = new XmlDataFileStruct[vector.Count];
		for(int i = 0; i < vector.Count; i++)
			cols[i] = (XmlDataFileStruct)vector[i];
		return cols;
	}
	/// <summary>
	/// Each matching element overwrites the fields set by the previous one, so with several "file"
	/// elements the last one wins.
	/// </summary>
	public void FromXml(string text)
	{
		XmlTextReader reader = null;
		// The -1 marks "no element found" or, set again by the catch below, a parse error. The
		// other fields keep their earlier values, or the values read before the error.
		this.id = -1;
		try
		{
			StringReader stringReader = new StringReader(text);
			reader = new XmlTextReader(stringReader);
			while (reader.Read())
			{
				if(reader.Name == "file" && reader.NodeType == XmlNodeType.Element)
				{
					// Convert.ToInt32 turns a missing attribute (null) into 0. A non-numeric value
					// throws, which is caught below and logged, and id is set back to -1.
					this.id = System.Convert.ToInt32(reader.GetAttribute("id"));
					this.name = reader.GetAttribute("name");
					this.version = System.Convert.ToInt32(reader.GetAttribute("version"));
					this.script = reader.GetAttribute("script");
					this.testId = System.Convert.ToInt32(reader.GetAttribute("testid"));
					this.type = System.Convert.ToInt32(reader.GetAttribute("type"));
				}
			}
		}
		catch (Exception exception)
		{
			Console.WriteLine(exception.Message);
			this.id = -1;
		}
		finally
		{
			if (reader != null)
				reader.Close();
		}
	}
	/// <summary>
	/// Writes a declaration with standalone set to yes, a "list" root and one "file" element per
	/// record, which FromArrayXml reads back. Because the target is a StringWriter, the declaration
	/// names UTF-16 as the encoding. A null array throws before anything is returned.
	/// </summary>
	public static string ToArrayXml(XmlDataFileStruct[] file)
	{
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.WriteStartDocument(true);
		writer.WriteStartElement("list", "");
		for(int i = 0; i < file.Length; i++)
		{
			writer.WriteStartElement("file", "");
			writer.WriteAttributeString("id", file[i].id.ToString());
			writer.WriteAttributeString("name", file[i].name);
			writer.WriteAttributeString("version", file[i].version.ToString());
			writer.WriteAttributeString("script", file[i].script);
			writer.WriteAttributeString("type", file[i].type.ToString());
			writer.WriteAttributeString("testid", file[i].testId.ToString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteEndDocument();
		// Close flushes buffered output into the StringWriter; it has to come before ToString or
		// the result could be cut short.
		writer.Close();
	    return (stringWriter.ToString());
	}

	/// <summary>
	/// Uses the same attributes as ToArrayXml but with "file" as the root, the form that FromXml
	/// and the XmlDataFile methods parse.
	/// </summary>
	public string ToXml()
	{
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.WriteStartDocument(true);
		writer.WriteStartElement("file", "");
		writer.WriteAttributeString("id", this.id.ToString());
		writer.WriteAttributeString("name", this.name);
		writer.WriteAttributeString("version", this.version.ToString());
		writer.WriteAttributeString("script", this.script);
		writer.WriteAttributeString("type", this.type.ToString());
		writer.WriteAttributeString("testid", this.testId.ToString());
		writer.WriteEndElement();
		writer.WriteEndDocument();
		writer.Close();
	    return (stringWriter.ToString());
	}
}

//---------------------------------------------------------
public sealed class XmlDataFile
{
	//---------------------
	public delegate void FileDelegate(ref int id, ref string name, ref int version, ref string script, ref int type, ref int testid);
	/// <summary>
	/// List handlers return records as parallel arrays: index i of every array belongs to the same
	/// record, and the length of the id array decides how many records are built.
	/// </summary>
	public delegate void ListFileDelegate(ref int[] id, ref string[] name, ref int[] version, ref string[] script, ref int[] type, ref int[] testid);
	/// <summary>
	/// test_id is passed by value from the request; the arrays are filled as for ListFileDelegate.
	/// </summary>
	public delegate void ListFileWithTestIdDelegate(int test_id, ref int[] id, ref string[] name, ref int[] version, ref string[] script, ref int[] type, ref int[] testid);
	//---------------------
	public static event FileDelegate m_getFile;
	/// <summary>
	/// Each event takes the record fields by ref, so a handler writes straight into the struct the
	/// caller gets back.
	/// </summary>
	public static event FileDelegate m_setFile;
	public static event FileDelegate m_modifyFile;
	public static event ListFileDelegate m_listFile;
	public static event ListFileWithTestIdDelegate m_listFileWithTestId;
	//---------------------
	public static string SetUrl()
	{
		return(@"setfile");
	}
	//---------------------
	public static string GetUrl()
	{
		return(@"getfile");
	}
	//---------------------
	public static string ListUrl()
	{
		return(@"listfile");
	}
	//---------------------
	public static string ListWithTestIdUrl()
	{
		return(@"listwithtestidfile");
	}
	//---------------------
	public static XmlDataFileStruct GetXml(string text)
	{
		XmlDataFileStruct file;
		// Created with new and no arguments, so name and script are null until FromXml finds a
		// "file" element.
		file = new XmlDataFileStruct();
		file.FromXml(text);
		// With no handler the parsed request is returned unchanged, including an id of -1 when the
		// text held no file element or failed to parse.
		if(m_getFile != null)
		   m_getFile(ref file.id, ref file.name, ref file.version, ref file.script, ref file.type, ref file.testId);
	    return file;
	}
	//---------------------
	public static XmlDataFileStruct[] ListXml(string text)
	{
		// The text is never read. Null comes back when no handler is attached, and an empty array
		// when the handler leaves the arrays empty.
		if(m_listFile != null)
		{
			// The arrays start empty rather than null, so a handler that assigns nothing yields
			// zero records instead of failing on id.Length.
			int[] id = new int[0];
			string[] name = new string[0];
			int[] version =  new int[0];
			string[] script = new string[0];
			int[] type = new int[0];
			int[] testid = new int[0];
			m_listFile(ref id, ref name, ref version, ref script, ref type, ref testid);
			// Every other array must be at least as long as id, or the copy below throws
			// IndexOutOfRangeException; with 3 ids and 2 names it fails at i = 2. Fields of the
			// new elements start as 0 or null before the copy.
			XmlDataFileStruct[] file = new XmlDataFileStruct[id.Length];
			for(int i = 0; i < id.Length; i++)
			{
				file[i].id = id[i];
				file[i].name = name[i];
				file[i].version = version[i];
				file[i].script = script[i];
				file[i].type = type[i];
				file[i].testId = testid[i];
			}
			return file;
		}
		return null;
	}
	//---------------------
	public static XmlDataFileStruct SetXml(string text)
	{
		XmlDataFileStruct file;
		file = new XmlDataFileStruct();
		file.FromXml(text);
		// FromXml leaves id at -1 when no "file" element is found or the message does not parse:
		// no handler is called and the caller gets the -1 back. Another id below 1 is a new record
		// for the add handler. Any id of 1 or more goes to the change handler.
		if(file.id == -1)
			return file;
		if(file.id < 1)
		{
			// With several subscribers each runs in turn on the same fields, so a later handler
			// sees what an earlier one wrote through ref.
			if(m_setFile != null)
				m_setFile(ref file.id, ref file.name, ref file.version, ref file.script, ref file.type, ref file.testId);
		}
		else
		{
			if(m_modifyFile != null)
				m_modifyFile(ref file.id, ref file.name, ref file.version, ref file.script, ref file.type, ref file.testId);
		}
	    // The returned struct carries whatever the add or change handler wrote through the ref
	    // parameters.
	    return file;
	}
	//---------------------
	public static XmlDataFileStruct[] ListXmlWithTestId(string text)
	{
		if(m_listFileWithTestId != null)
		{
			XmlDataFileStruct file;
			file = new XmlDataFileStruct();
			// Only the testid attribute of the parsed "file" element is used; when the text holds
			// no such element it is 0, and 0 is passed to the handler.
			file.FromXml(text);
			int[] id = new int[0];
			string[] name = new string[0];
			int[] version =  new int[0];
			string[] script = new string[0];
			int[] type = new int[0];
			int[] testid = new int[0];
			m_listFileWithTestId(file.testId, ref id, ref name, ref version, ref script, ref type, ref testid);
			// Records are built as in ListXml, and the same length rule between the arrays
			// applies.
			XmlDataFileStruct[] cols = new XmlDataFileStruct[id.Length];
			for(int i = 0; i < id.Length; i++)
			{
				cols[i].id = id[i];
				cols[i].name = name[i];
				cols[i].version = version[i];
				cols[i].script = script[i];
				cols[i].type = type[i];
				cols[i].testId = testid[i];
			}
			return cols;
		}
		return null;
	}
}


//-------------------------------------------------------
public struct XmlDataInjectorStruct
{
	public int id;
	public int runId;
	public string url;
	public int port;
	public int delay;
	public string script;
	public string varfilename;

	/// <summary>
	/// As with the file struct, the bool is ignored and the constructor sets the strings to
	/// String.Empty, which new with no arguments does not.
	/// </summary>
	public XmlDataInjectorStruct(bool b)
	{
		id = 0;
		runId = 0;
		url = String.Empty;
		port = 0;
		script = String.Empty;
		varfilename = String.Empty;
		delay = 0;
	}
	public static XmlDataInjectorStruct[] FromArrayXml(string text)
	{
		XmlTextReader reader = null;
		System.Collections.ArrayList vector = new System.Collections.ArrayList();
		try
		{
			StringReader stringReader = new StringReader(text);
			reader = new XmlTextReader(stringReader);
			while (reader.Read())
			{
				// Uses the same matching and error rules as the file list parser: "injector" start
				// tags at any depth, with records parsed before an error kept.
				if(reader.Name == "injector" && reader.NodeType == XmlNodeType.Element)
				{
					// drow is not created with new, so the compiler requires every field to be
					// assigned before the Add below; a field added to this struct must also be set
					// here.
					XmlDataInjectorStruct drow;
					drow.id = System.Convert.ToInt32(reader.GetAttribute("id"));
					drow.runId = System.Convert.ToInt32(reader.GetAttribute("runid"));
					drow.url = reader.GetAttribute("url");
					drow.port = System.Convert.ToInt32(reader.GetAttribute("port"));
					drow.delay = System.Convert.ToInt32(reader.GetAttribute("delay"));
					drow.script = reader.GetAttribute("script");
					drow.varfilename = reader.GetAttribute("varfilename");
					vector.Add(drow);
				}
			}
		}
		catch (Exception exception)
		{
			Console.WriteLine(exception.Message);
		}
		finally
		{
			if (reader != null)
				reader.Close();
		}
		XmlDataInjectorStruct[] cols = new XmlDataInjectorStruct[vector.Count];
		for(int i = 0; i < vector.Count; i++)
			cols[i] = (XmlDataInjectorStruct)vector[i];
		return cols;
	}
	public void FromXml(string text)
	{
		XmlTextReader reader = null;
		// Follows the same -1 convention as the file struct: -1 means no "injector" element or a
		// parse error, and the last matching element wins.
		this.id = -1;
		try
		{
			StringReader stringReader = new StringReader(text);
			reader = new XmlTextReader(stringReader);
			while (reader.Read())
			{
				if(reader.Name == "injector" && reader.NodeType == XmlNodeType.Element)
				{
					this.id = System.Convert.ToInt32(reader.GetAttribute("id"));
					this.url = reader.GetAttribute("url");
					this.port = System.Convert.ToInt32(reader.GetAttribute("port"));
					this.runId = System.Convert.ToInt32(reader.GetAttribute("runid"));
					this.script = reader.GetAttribute("script");
					this.varfilename = reader.GetAttribute("varfilename");
					this.delay = System.Convert.ToInt32(reader.GetAttribute("delay"));
				}
			}
		}
		catch (Exception exception)
		{
			Console.WriteLine(exception.Message);
			this.id = -1;
		}
		finally
		{
			if (reader != null)
				reader.Close();
		}
	}
	/// <summary>
	/// Writes a "list" root with one "injector" element per record, the layout FromArrayXml reads
	/// back; the attribute order does not matter to the reader.
	/// </summary>
	public static string ToArrayXml(XmlDataInjectorStruct[] cols)
	{
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.WriteStartDocument(true);
		writer.WriteStartElement("list", "");
		for(int i = 0; i < cols.Length; i++)
		{
			writer.WriteStartElement("injector", "");
			writer.WriteAttributeString("id", cols[i].id.ToString());
			writer.WriteAttributeString("url", cols[i].url);
			writer.WriteAttributeString("port", cols[i].port.ToString());
			writer.WriteAttributeString("runid", cols[i].runId.ToString());
			writer.WriteAttributeString("script", cols[i].script);
			writer.WriteAttributeString("varfilename", cols[i].varfilename);
			writer.WriteAttributeString("delay", cols[i].delay.ToString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteEndDocument();
		writer.Close();
	    return (stringWriter.ToString());
	}

	/// <summary>
	/// Writes a single "injector" root with the same attributes, the form FromXml and the
	/// XmlDataInjector methods parse.
	/// </summary>
	public string ToXml()
	{
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.WriteStartDocument(true);
		writer.WriteStartElement("injector", "");
		writer.WriteAttributeString("id", this.id.ToString());
		writer.WriteAttributeString("url", this.url);
		writer.WriteAttributeString("port", this.port.ToString());
		writer.WriteAttributeString("runid", this.runId.ToString());
		writer.WriteAttributeString("script", this.script);
		writer.WriteAttributeString("varfilename", this.varfilename);
		writer.WriteAttributeString("delay", this.delay.ToString());
		writer.WriteEndElement();
		writer.WriteEndDocument();
		writer.Close();
	    return (stringWriter.ToString());
	}
}

//---------------------------------------------------------
public sealed class XmlDataInjector
{
	//---------------------
	public delegate void InjectorDelegate(ref int id, ref string url, ref int port, ref int runid, ref string script, ref string varfilename, ref int delay);
	public delegate void ListInjectorDelegate(ref int[] id, ref string[] url, ref int[] port, ref int[] runid, ref string[] script, ref string[] varfilename, ref int[] delay);
	public delegate void ListInjectorWithRunIdDelegate(int run_id, ref int[] id, ref string[] url, ref int[] port, ref int[] runid, ref string[] script, ref string[] varfilename, ref int[] delay);
	//---------------------
	public static event InjectorDelegate m_getInjector;
	public static event InjectorDelegate m_setInjector;
	public static event InjectorDelegate m_modifyInjector;
	public static event ListInjectorDelegate m_listInjector;
	public static event ListInjectorWithRunIdDelegate m_listInjectorWithRunId;
	//---------------------
	public static string SetUrl()
	{
		return(@"setinjector");
	}
	//---------------------
	public static string GetUrl()
	{
		return(@"getinjector");
	}
	//---------------------
	public static string ListUrl()
	{
		return(@"listinjector");
	}
	//---------------------
	public static string ListWithRunIdUrl()
	{
		return(@"listwithrunidinjector");
	}
	//---------------------
	public static XmlDataInjectorStruct GetXml(string text)
	{
		XmlDataInjectorStruct injector;
		injector = new XmlDataInjectorStruct();
		// FromXml sets id to -1 when the text has no "injector" element or fails to parse; with no
		// handler that value is returned as is.
		injector.FromXml(text);
		if(m_getInjector != null)
		   m_getInjector(ref injector.id, ref injector.url, ref injector.port, ref injector.runId, ref injector.script, ref injector.varfilename, ref injector.delay);
	    return injector;
	}
	//---------------------
	public static XmlDataInjectorStruct[] ListXml(string text)
	{
		// The text is never read; null means no handler is attached, and an empty array means the
		// handler returned no records.
		if(m_listInjector != null)
		{
			int[] id = new int[0];
			string[] url = new string[0];
			int[] port =  new int[0];
			int[] runid = new int[0];
			string[] script = new string[0];
			string[] varfilename = new string[0];
			int[] delay = new int[0];
			m_listInjector(ref id, ref url, ref port, ref runid, ref script, ref varfilename, ref delay);
			// All seven arrays must be at least as long as id, or the copy below throws
			// IndexOutOfRangeException.
			XmlDataInjectorStruct[] cols = new XmlDataInjectorStruct[id.Length];
			for(int i = 0; i < id.Length; i++)
			{
				cols[i].id = id[i];
				cols[i].url = url[i];
				cols[i].port = port[i];
				cols[i].runId = runid[i];
				cols[i].script = script[i];
				cols[i].varfilename = varfilename[i];
				cols[i].delay = delay[i];
			}
			return cols;
		}
		return null;
	}
	//---------------------
	public static XmlDataInjectorStruct SetXml(string text)
	{
		XmlDataInjectorStruct injector;
		injector = new XmlDataInjectorStruct();
		injector.FromXml(text);
		// FromXml leaves id at -1 when no "injector" element is found or the message does not
		// parse: no handler is called and the caller gets the -1 back. Another id below 1 is a new
		// injector for the add handler. Any id of 1 or more goes to the change handler.
		if(injector.id == -1)
			return injector;
		if(injector.id < 1)
		{
			// Several subscribers run in turn on the same ref fields, and the last value written
			// is what the caller receives.
			if(m_setInjector != null)
				m_setInjector(ref injector.id, ref injector.url, ref injector.port, ref injector.runId, ref injector.script, ref injector.varfilename, ref injector.delay);
		}
		else
		{
			if(m_modifyInjector != null)
				m_modifyInjector(ref injector.id, ref injector.url, ref injector.port, ref injector.runId, ref injector.script, ref injector.varfilename, ref injector.delay);
		}
	    // The returned struct includes any field the add or change handler wrote through ref.
	    return injector;
	}
	//---------------------
	public static XmlDataInjectorStruct[] ListXmlWithRunId(string text)
	{
		if(m_listInjectorWithRunId != null)
		{
			XmlDataInjectorStruct injector;
			injector = new XmlDataInjectorStruct();
			// Only the runid attribute is used as the filter. It is 0 when the text has no
			// "injector" element, and also when a parse error is hit before runid is read.
			injector.FromXml(text);
			int[] id = new int[0];
			string[] url = new string[0];
			int[] port =  new int[0];
			int[] runid = new int[0];
			string[] script = new string[0];
			string[] varfilename = new string[0];
			int[] delay = new int[0];
			// Arrays left empty by the handler yield an empty result; mismatched lengths fail as
			// in ListXml.
			m_listInjectorWithRunId(injector.runId, ref id, ref url, ref port, ref runid, ref script, ref varfilename, ref delay);
			XmlDataInjectorStruct[] cols = new XmlDataInjectorStruct[id.Length];
			for(int i = 0; i < id.Length; i++)
			{
				cols[i].id = id[i];
				cols[i].url = url[i];
				cols[i].port = port[i];
				cols[i].runId = runid[i];
				cols[i].script = script[i];
				cols[i].varfilename = varfilename[i];
				cols[i].delay = delay[i];
			}
			return cols;
		}
		return null;
	}
}

//-------------------------------------------------------
public struct XmlDataPerfAlarmStruct
{
	public int id;
	public string name;
	public int valtype;
	public int optype;
	public float threshold;
	public int performanceId;

	/// <summary>
	/// The bool is ignored; this constructor sets name to String.Empty and threshold to 0.0f.
	/// </summary>
	public XmlDataPerfAlarmStruct(bool b)
	{
		id = 0;
		name = String.Empty;
		valtype = 0;
		optype = 0;
		threshold = 0.0f;
		performanceId = 0;
	}
	public static XmlDataPerfAlarmStruct[] FromArrayXml(string text)
	{
		XmlTextReader reader = null;
		System.Collections.ArrayList vector = new System.Collections.ArrayList();
		try
		{
			StringReader stringReader = new StringReader(text);
			reader = new XmlTextReader(stringReader);
			while (reader.Read())
			{
				if(reader.Name == "perfalarm" && reader.NodeType == XmlNodeType.Element)
				{
					// drow is not created with new, so every field, threshold included, must be
					// assigned before the Add below or the code will not compile.
					XmlDataPerfAlarmStruct drow;
					drow.id = System.Convert.ToInt32(reader.GetAttribute("id"));
					drow.name = reader.GetAttribute("name");
					drow.valtype = System.Convert.ToInt32(reader.GetAttribute("valtype"));
					drow.optype = System.Convert.ToInt32(reader.GetAttribute("optype"));
					// The value is read as a double in the invariant culture, so "2.5" gives 2.5
					// whatever the current culture, and is then narrowed to float. A missing
					// attribute gives 0.
					drow.threshold = (float)System.Convert.ToDouble(reader.GetAttribute("threshold"), CultureInfo.InvariantCulture);
					drow.performanceId = System.Convert.ToInt32(reader.GetAttribute("performanceid"));
					vector.Add(drow);
				}
			}
		}
		catch (Exception exception)
		{
			Console.WriteLine(exception.Message);
		}
		finally
		{
			if (reader != null)
				reader.Close();
		}
		// A parse error part way through keeps the alarms read before it, as in the other list
		// parsers.
		XmlDataPerfAlarmStruct[] cols = new XmlDataPerfAlarmStruct[vector.Count];
		for(int i = 0; i < vector.Count; i++)
			cols[i] = (XmlDataPerfAlarmStruct)vector[i];
		return cols;
	}
	public void FromXml(string text)
	{
		XmlTextReader reader = null;
		// As in the other structs, -1 marks no "perfalarm" element or a parse error, and the last
		// matching element wins.
		this.id = -1;
		try
		{
			StringReader stringReader = new StringReader(text);
			reader = new XmlTextReader(stringReader);
			while (reader.Read())
			{
				if(reader.Name == "perfalarm" && reader.NodeType == XmlNodeType.Element)
				{
					this.id = System.Convert.ToInt32(reader.GetAttribute("id"));
					this.name = reader.GetAttribute("name");
					this.valtype = System.Convert.ToInt32(reader.GetAttribute("valtype"));
					this.optype = System.Convert.ToInt32(reader.GetAttribute("optype"));
					// The invariant culture matches the formatting used by ToXml and ToArrayXml,
					// so a decimal point is read back correctly.
					this.threshold = (float)System.Convert.ToDouble(reader.GetAttribute("threshold"), CultureInfo.InvariantCulture);
					this.performanceId = System.Convert.ToInt32(reader.GetAttribute("performanceid"));
				}
			}
		}
		catch (Exception exception)
		{
			Console.WriteLine(exception.Message);
			this.id = -1;
		}
		finally
		{
			if (reader != null)
				reader.Close();
		}
	}
	/// <summary>
	/// Writes a "list" root with one "perfalarm" element per record; a null array throws.
	/// </summary>
	public static string ToArrayXml(XmlDataPerfAlarmStruct[] cols)
	{
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.WriteStartDocument(true);
		writer.WriteStartElement("list", "");
		for(int i = 0; i < cols.Length; i++)
		{
			writer.WriteStartElement("perfalarm", "");
			writer.WriteAttributeString("id", cols[i].id.ToString());
			writer.WriteAttributeString("name", cols[i].name);
			writer.WriteAttributeString("valtype", cols[i].valtype.ToString());
			writer.WriteAttributeString("optype", cols[i].optype.ToString());
			// This is formatted in the invariant culture, for example "1.5", as FromXml reads it.
			writer.WriteAttributeString("threshold", cols[i].threshold.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("performanceid", cols[i].performanceId.ToString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteEndDocument();
		writer.Close();
	    return (stringWriter.ToString());
	}

	/// <summary>
	/// Writes one "perfalarm" element as the root, with the threshold formatted in the invariant
	/// culture so that FromXml reads it back.
	/// </summary>
	public string ToXml()
	{
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		writer.WriteStartDocument(true);
		writer.WriteStartElement("perfalarm", "");
		writer.WriteAttributeString("id", this.id.ToString());
		writer.WriteAttributeString("name", this.name);
		writer.WriteAttributeString("valtype", this.valtype.ToString());
		writer.WriteAttributeString("optype", this.optype.ToString());
		writer.WriteAttributeString("threshold", this.threshold.ToString(CultureInfo.InvariantCulture));
		writer.WriteAttributeString("performanceid", this.performanceId.ToString());
		writer.WriteEndElement();
		writer.WriteEndDocument();
		writer.Close();
	    return (stringWriter.ToString());
	}
}

}
