// Stand-in for the configuration part of the ScintillaNET control library (the old
// Scintilla.ScintillaControl API, not served by any registry): the XML configuration read from an
// embedded resource, its keyword classes, and the enums FileDoc sets.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Scintilla.Configuration
{
	/// <summary>
	/// The root of a configuration file: &lt;Scintilla&gt;&lt;keyword-classes&gt;&lt;keyword-class name="..."&gt;words&lt;/keyword-class&gt;...
	/// </summary>
	[XmlRoot("Scintilla")]
	public class Scintilla
	{
		[XmlArray("keyword-classes"), XmlArrayItem("keyword-class")]
		public KeywordClass[] keywordclass = new KeywordClass[0];

		public KeywordClass GetKeywordClass(string name)
		{
			foreach (KeywordClass kw in keywordclass)
				if (kw.name == name)
					return kw;
			return null;
		}
	}

	public class KeywordClass
	{
		[XmlAttribute("name")]
		public string name;

		/// <summary>
		/// The words of the class, separated by white space.
		/// </summary>
		[XmlText]
		public string val = string.Empty;
	}

	/// <summary>
	/// Reads configuration files embedded in an assembly.
	/// </summary>
	public class ConfigurationUtility
	{
		private Assembly m_assembly;

		public ConfigurationUtility(Assembly assembly)
		{
			m_assembly = assembly;
		}

		/// <summary>
		/// Deserializes the resource whose name is fileName, or ends with "." + fileName, as the
		/// given type. Returns null when the assembly holds no such resource.
		/// </summary>
		public object LoadConfiguration(Type configType, string fileName)
		{
			foreach (string name in m_assembly.GetManifestResourceNames())
			{
				if (name == fileName || name.EndsWith("." + fileName))
				{
					using (Stream stream = m_assembly.GetManifestResourceStream(name))
						return new XmlSerializer(configType).Deserialize(stream);
				}
			}
			return null;
		}
	}
}

namespace Scintilla.Enums
{
	public enum EndOfLine
	{
		CarriageReturnLineFeed = 0,
		CarriageReturn = 1,
		LineFeed = 2
	}

	public enum WhiteSpace
	{
		Invisible = 0,
		VisibleAlways = 1,
		VisibleAfterIndent = 2
	}
}
