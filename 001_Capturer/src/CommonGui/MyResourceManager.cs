using System;
using System.Resources;

namespace CommonGui
{
	/// <summary>
	/// The texts the forms show, read from the strings resource embedded in this assembly
	/// (res/Strings.restext, one key=value a line).
	/// </summary>
	public sealed class MyResourceManager
	{
		private static ResourceManager m_resources = new ResourceManager("CommonGui.Strings", typeof(MyResourceManager).Assembly);

		public static string GetString(string name)
		{
			return m_resources.GetString(name);
		}
	}
}
