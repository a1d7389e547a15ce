using System;
using System.Configuration;

namespace CommonGui
{
	/// <summary>
	/// The program's options, read from the appSettings of its settings file (Capturer.exe.config):
	/// where the database is, and whether tests are published and downloaded through the back end
	/// program (CollectorAccess) at CollectorHost:CollectorPort instead.
	/// </summary>
	public sealed class Options
	{
		private static bool m_collectorAccess = Convert.ToBoolean(Setting("CollectorAccess", "false"));
		private static string m_collectorHost = Setting("CollectorHost", string.Empty);
		private static int m_collectorPort = Convert.ToInt32(Setting("CollectorPort", "0"));
		private static string m_dataBase = Setting("DataBase", string.Empty);
		private static string m_dataSource = Setting("DataSource", string.Empty);
		private static string m_login = Setting("Login", string.Empty);
		private static string m_password = Setting("Password", string.Empty);

		private static string Setting(string key, string missing)
		{
			string value = ConfigurationManager.AppSettings[key];
			return value == null ? missing : value;
		}

		public static bool CollectorAccess
		{
			get { return m_collectorAccess; }
			set { m_collectorAccess = value; }
		}

		public static string CollectorHost
		{
			get { return m_collectorHost; }
			set { m_collectorHost = value; }
		}

		public static int CollectorPort
		{
			get { return m_collectorPort; }
			set { m_collectorPort = value; }
		}

		public static string DataBase
		{
			get { return m_dataBase; }
			set { m_dataBase = value; }
		}

		public static string DataSource
		{
			get { return m_dataSource; }
			set { m_dataSource = value; }
		}

		public static string Login
		{
			get { return m_login; }
			set { m_login = value; }
		}

		public static string Password
		{
			get { return m_password; }
			set { m_password = value; }
		}

		/// <summary>
		/// The connection string DBComm builds from DataBase, DataSource, Login and Password.
		/// </summary>
		public static string ConnexionStringBuild()
		{
			return new DBComm.CommonDB().ConnexionStringBuild(m_dataBase, m_dataSource, m_login, m_password);
		}
	}
}
