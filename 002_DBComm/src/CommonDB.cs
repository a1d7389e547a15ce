/*
 * Builds or stores a SQL Server connection string per instance; derived data-access classes open
 * their connections with it.
 */
namespace DBComm
{
	using System;

	public class CommonDB
	{
		/// <summary>
		/// Empty until a ConnexionStringBuild overload runs; each call replaces the value.
		/// </summary>
		protected string	connectString = System.String.Empty;

		public CommonDB()
		{
		}

		public string ConnexionStringBuild(string baseName, string dataSource, string login, string pwd)
		{
			connectString = "Initial Catalog=" + baseName;
			connectString += ";Data Source=" + dataSource;
			connectString += ";user id=" + login;
			connectString += "; password=" + pwd + ";";
			return connectString;
		}

		public string ConnexionStringBuild(string cnxStr)
		{
			connectString = cnxStr;
			return connectString;
		}
	}
}
