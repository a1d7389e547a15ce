/*
 * Turns XML requests about performance alarms into calls to registered handlers and hands back the
 * records they fill. Handlers subscribe through five static events, each kept in its own static
 * multicast delegate field that every caller in the process shares. GetXml and SetXml parse one
 * record with the struct's FromXml and pass its fields by reference, so a handler can rewrite them
 * before they are returned. The two list methods start from empty arrays, let the handler replace
 * them, and zip them into structs. With no handler registered, a list method returns null rather
 * than an empty array.
 */
using System;
using System.Runtime.CompilerServices;

namespace XmlComm {
	public sealed class XmlDataPerfAlarm
	{
		/// <summary>
		/// Every field goes by reference: when several handlers are combined, each runs in turn on
		/// the same variables and sees what the one before it wrote.
		/// </summary>
		public delegate void PerfAlarmDelegate(ref int id, ref string  name, ref int  valtype, ref int  optype, ref float  threshold, ref int  performanceid);
		public delegate void ListPerfAlarmDelegate(ref int[] id, ref string[] name, ref int[] valtype, ref int[] optype, ref float[] threshold, ref int[] performanceid);
		public delegate void ListPerfAlarmWithPerformanceIdDelegate(int performance_id, ref int[] id, ref string[] name, ref int[] valtype, ref int[] optype, ref float[] threshold, ref int[] performanceid);
		
		static PerfAlarmDelegate getFileHandler = null;
		/// <summary>
		/// The accessors are Synchronized, so on this static event they lock the type, and two
		/// threads adding or removing at once don't lose a handler; the four events below follow
		/// the same pattern.
		/// </summary>
		public static event PerfAlarmDelegate m_getFile
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				getFileHandler = (PerfAlarmDelegate)Delegate.Combine(getFileHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				getFileHandler = (PerfAlarmDelegate)Delegate.Remove(getFileHandler, value);
			}
		}

		static PerfAlarmDelegate setFileHandler = null;
		public static event PerfAlarmDelegate m_setFile
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				setFileHandler = (PerfAlarmDelegate)Delegate.Combine(setFileHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				setFileHandler = (PerfAlarmDelegate)Delegate.Remove(setFileHandler, value);
			}
		}

		static PerfAlarmDelegate modifyFileHandler = null;
		public static event PerfAlarmDelegate m_modifyFile
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				modifyFileHandler = (PerfAlarmDelegate)Delegate.Combine(modifyFileHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				modifyFileHandler = (PerfAlarmDelegate)Delegate.Remove(modifyFileHandler, value);
			}
		}

		static ListPerfAlarmDelegate listFileHandler = null;
		public static event ListPerfAlarmDelegate m_listFile
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				listFileHandler = (ListPerfAlarmDelegate)Delegate.Combine(listFileHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				listFileHandler = (ListPerfAlarmDelegate)Delegate.Remove(listFileHandler, value);
			}
		}

		static ListPerfAlarmWithPerformanceIdDelegate listPerfAlarmWithPerformanceIdHandler = null;
		public static event ListPerfAlarmWithPerformanceIdDelegate m_listPerfAlarmWithPerformanceId
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				listPerfAlarmWithPerformanceIdHandler = (ListPerfAlarmWithPerformanceIdDelegate)Delegate.Combine(listPerfAlarmWithPerformanceIdHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				listPerfAlarmWithPerformanceIdHandler = (ListPerfAlarmWithPerformanceIdDelegate)Delegate.Remove(listPerfAlarmWithPerformanceIdHandler, value);
			}
		}
		
		public static string SetUrl(){ return "setperfalarm"; }
		public static string GetUrl(){ return "getperfalarm"; }
		public static string ListUrl(){ return "listperfalarm"; }
		public static string ListWithPerformanceIdUrl(){ return "listwithperformanceidperfalarm"; }
		
		/// <summary>
		/// FromXml runs before the handler, so the handler gets the parsed id and fields and can
		/// overwrite any of them; the struct is returned whether or not a handler is registered.
		/// </summary>
		public static XmlDataPerfAlarmStruct GetXml(string text)
		{
			XmlDataPerfAlarmStruct s = new XmlDataPerfAlarmStruct();
			s.FromXml(text);
			if(getFileHandler != null)
				getFileHandler (ref s.id, ref s.name, ref s.valtype, ref s.optype, ref s.threshold, ref s.performanceId);
			return s;
		}
		
		public static XmlDataPerfAlarmStruct[] ListXml(string text)
		{
			if(listFileHandler != null)
			{
				// Empty, not null, arrays go in, so a handler that leaves them alone yields a
				// zero-length result.
				int[] id = new int[0];
				string[] name = new string[0];
				int[] valtype = new int[0];
				int[] optype = new int[0];
				float[] threshold = new float[0];
				int[] performanceId = new int[0];

				listFileHandler (ref id, ref name, ref valtype, ref optype, ref threshold, ref performanceId);
				// The result length comes from id alone; each other array the handler returns must
				// have at least that many entries, or indexing it throws IndexOutOfRangeException.
				// For example, three ids with only two names fail at i = 2.
				XmlDataPerfAlarmStruct[] data = new XmlDataPerfAlarmStruct[id.Length];
				for(int i = 0 ;i < id.Length; i ++)
				{
					data[i].id = id[i];
					data[i].name = name[i];
					data[i].valtype = valtype[i];
					data[i].optype = optype[i];
					data[i].threshold = threshold[i];
					data[i].performanceId = performanceId[i];
				}
				return data;
			}
			return null;
		}
		
		public static XmlDataPerfAlarmStruct SetXml(string text)
		{
			XmlDataPerfAlarmStruct s = new XmlDataPerfAlarmStruct();
			s.FromXml(text);
			// The -1 left by a failed parse (or no perfalarm element) calls no handler and goes back
			// as it is. Another id below 1 is treated as a new record for the set handler; any
			// positive id goes to the modify handler.
			if( s.id == -1)
				return s;
			if( s.id < 1)
			{				
				if(setFileHandler != null)
					setFileHandler (ref s.id, ref s.name, ref s.valtype, ref s.optype, ref s.threshold, ref s.performanceId);
			}
			else
			{
				if(modifyFileHandler != null)
					modifyFileHandler (ref s.id, ref s.name, ref s.valtype, ref s.optype, ref s.threshold, ref s.performanceId);
			}
				
			return s;
		}
			    
		/// <summary>
		/// Of the parsed struct only performanceId is read, and it goes to the handler by value as
		/// the filter; the rest follows the same fill-and-zip steps as ListXml.
		/// </summary>
		public static XmlDataPerfAlarmStruct[] ListXmlWithPerformanceId(string text)
		{
			if(listPerfAlarmWithPerformanceIdHandler != null)
			{
				XmlDataPerfAlarmStruct s = new XmlDataPerfAlarmStruct();
				s.FromXml(text);

				int[] id = new int[0];
				string[] name = new string[0];
				int[] valtype = new int[0];
				int[] optype = new int[0];
				float[] threshold = new float[0];
				int[] performanceId = new int[0];

				listPerfAlarmWithPerformanceIdHandler (s.performanceId, ref id, ref name, ref valtype, ref optype, ref threshold, ref performanceId);
				XmlDataPerfAlarmStruct[] data = new XmlDataPerfAlarmStruct[id.Length];
				for(int i = 0 ;i < id.Length; i ++)
				{
					data[i].id = id[i];
					data[i].name = name[i];
					data[i].valtype = valtype[i];
					data[i].optype = optype[i];
					data[i].threshold = threshold[i];
					data[i].performanceId = performanceId[i];
				}
				return data;
			}
			return null;
		}
	}
}
