/*
 * Plain value carriers for the ToXml methods. In XmlTestStruct, script and filename are parallel
 * arrays matched by index, and the length of script sets how many elements are written.
 */
namespace XmlComm
{
	public struct XmlEndStruct
	{
		public int id;
	}

	public struct XmlExitStruct
	{
		public int id;
	}

	public struct XmlInitStruct
	{
		public int id;
		public string ctrlhost;
		public int ctrlport;
		public string collhost;
		public int collport;
	}

	public struct XmlSynchroStruct
	{
		public int type;
		public string host;
		public int port;
	}

	public struct XmlTestStruct
	{
		public string name;
		public string test;
		public string[] script;
		public string[] filename;
		public string language;
		public bool launch;
	}
}
