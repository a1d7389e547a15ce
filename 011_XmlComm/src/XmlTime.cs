namespace XmlComm
{
	/// <summary>
	/// This class implements XML serialization contract for the XML/time action
	/// </summary>
	public sealed class XmlTime
	{
		public delegate void TimeDelegate();

		public XmlTime()
		{
		}

		public static string GetUrl()
		{
			return "time";
		}

		/// <summary>
		/// The text is ignored. Any time message just raises the event and always returns 0.
		/// </summary>
		public static int FromXml(string text)
		{
			if(m_time != null)
				m_time();
			return 0;
		}
        
		static public event TimeDelegate m_time;
    }
}
