/*
 * Manages injector records in SQL Server through stored procedures, using the per-instance
 * connection string inherited from CommonDB. Each method opens and closes its own connection.
 * Create and Modify pass url, port, run id, script, variable-file name and delay, and throw
 * ApplicationException unless the procedure returns 1. Get fills ref arguments from one row, the
 * list methods fill seven arrays aligned by index, and Delete runs its procedure without reading
 * any result.
 */
namespace DBComm
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;

	public sealed class DBInjector : CommonDB
	{
		public DBInjector()
		{
		}

		public void Create(ref int id, ref string url, ref int port, ref int run_id, ref string script, ref string varfilename, ref int delay)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_addInjector", cnx);
			cmd.CommandType = CommandType.StoredProcedure;

			SqlParameter param3 = new SqlParameter("@run_id", SqlDbType.Int, 4);
			param3.Value = run_id;
			cmd.Parameters.Add(param3);

			// url and varfilename are declared as NVarChar(255); because Size is set, longer
			// values are cut to 255 characters.
			SqlParameter param1 = new SqlParameter("@url", SqlDbType.NVarChar, 255);
			param1.Value = url;
			cmd.Parameters.Add(param1);

			SqlParameter param2 = new SqlParameter("@port", SqlDbType.Int, 4);
			param2.Value = port;
			cmd.Parameters.Add(param2);

			SqlParameter param4 = new SqlParameter("@script", SqlDbType.Text);
			param4.Value = script;
			cmd.Parameters.Add(param4);

			SqlParameter param5 = new SqlParameter("@varfilename", SqlDbType.NVarChar, 255);
			param5.Value = varfilename;
			cmd.Parameters.Add(param5);

			SqlParameter param6 = new SqlParameter("@delay", SqlDbType.Int, 4);
			param6.Value = delay;
			cmd.Parameters.Add(param6);

			SqlParameter param7 = new SqlParameter("@injector_id", SqlDbType.Int, 4);
			param7.Direction = ParameterDirection.Output;
			cmd.Parameters.Add(param7);

			SqlParameter param8 = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			param8.Direction = ParameterDirection.ReturnValue;
			cmd.Parameters.Add(param8);

			cmd.ExecuteNonQuery();
			// Any status other than 1 counts as failure, including the 0 SQL Server returns when a
			// procedure has no RETURN. No message or code is attached to the exception.
			if((int)cmd.Parameters["RETURN_VALUE"].Value!=1)
			{
				cnx.Close();
				throw new System.ApplicationException();
			}

			id = (int)param7.Value;

			cnx.Close();
		}

		/// <summary>
		/// Looks up by id only, with columns in the order run id, url, port, script, var-file name,
		/// delay. When no row exists, every ref argument except id keeps the caller's value.
		/// </summary>
		public void Get(ref int id, ref string url, ref int port, ref int run_id, ref string script, ref string varfilename, ref int delay)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_getInjector", cnx);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlParameter param1 = new SqlParameter("@injector_id", SqlDbType.Int, 4);
			param1.Value = id;
			cmd.Parameters.Add(param1);

			SqlDataReader reader = cmd.ExecuteReader();

			if(reader.Read())
			{
				run_id      = reader.GetInt32(0);
                url         = reader.GetString(1);
                port        = reader.GetInt32(2);
				script      = reader.GetString(3);
				varfilename = reader.GetString(4);
				delay       = reader.GetInt32(5);
			}

			reader.Close();
			cnx.Close();
		}

		/// <summary>
		/// Sends all seven values with id as the key and writes nothing back to the caller. A
		/// status other than 1 throws ApplicationException after the connection is closed.
		/// </summary>
		public void Modify(ref int id, ref string url, ref int port, ref int run_id, ref string script, ref string varfilename, ref int delay)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_modifyInjector", cnx);
			cmd.CommandType = CommandType.StoredProcedure;

			SqlParameter param1 = new SqlParameter("@injector_id", SqlDbType.Int, 4);
			param1.Value = id;
			cmd.Parameters.Add(param1);

			SqlParameter param2 = new SqlParameter("@run_id", SqlDbType.Int, 4);
			param2.Value = run_id;
			cmd.Parameters.Add(param2);

			SqlParameter param3 = new SqlParameter("@url", SqlDbType.NVarChar, 255);
			param3.Value = url;
			cmd.Parameters.Add(param3);

			SqlParameter param4 = new SqlParameter("@port", SqlDbType.Int, 4);
			param4.Value = port;
			cmd.Parameters.Add(param4);

			SqlParameter param5 = new SqlParameter("@script", SqlDbType.Text);
			param5.Value = script;
			cmd.Parameters.Add(param5);

			SqlParameter param6 = new SqlParameter("@varfilename", SqlDbType.NVarChar, 255);
			param6.Value = varfilename;
			cmd.Parameters.Add(param6);

			SqlParameter param7 = new SqlParameter("@delay", SqlDbType.Int, 4);
			param7.Value = delay;
			cmd.Parameters.Add(param7);

			SqlParameter param8 = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			param8.Direction = ParameterDirection.ReturnValue;
			cmd.Parameters.Add(param8);

			cmd.ExecuteNonQuery();
			if((int)cmd.Parameters["RETURN_VALUE"].Value!=1)
			{
				cnx.Close();
				throw new System.ApplicationException();
			}

			cnx.Close();
		}

		/// <summary>
		/// Reads every row of up_listInjector into seven arrays of one common length, replacing the
		/// arrays passed in, so element i of each array belongs to the same injector. The columns
		/// are id, run id, url, port, script, var-file name and delay, and a NULL in any of them
		/// makes its typed getter throw.
		/// </summary>
		public void List(ref int[] id, ref string[] url, ref int[] port, ref int[] run_id, ref string[] script, ref string[] varfilename, ref int[] delay)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_listInjector", cnx);
			cmd.CommandType = CommandType.StoredProcedure;

			SqlDataReader reader = cmd.ExecuteReader();

			ArrayList alId          = new ArrayList();
			ArrayList alRun_Id      = new ArrayList();
			ArrayList alUrl         = new ArrayList();
			ArrayList alPort        = new ArrayList();
			ArrayList alScript      = new ArrayList();
			ArrayList alVarFilename = new ArrayList();
			ArrayList alDelay       = new ArrayList();

			while(reader.Read())
			{
				alId.Add(reader.GetInt32(0));
				alRun_Id.Add(reader.GetInt32(1));
				alUrl.Add(reader.GetString(2));
				alPort.Add(reader.GetInt32(3));
				alScript.Add(reader.GetString(4));
				alVarFilename.Add(reader.GetString(5));
				alDelay.Add(reader.GetInt32(6));
			}
			reader.Close();

			id 		     = new int[alId.Count];
			run_id       = new int[alRun_Id.Count];
			url 	     = new string[alUrl.Count];
			port 		 = new int[alPort.Count];
			script		 = new string[alScript.Count];
			varfilename	 = new string[alVarFilename.Count];
			delay		 = new int[alDelay.Count];

			for(int i=0;i<alId.Count;i++)
			{
				id[i]     = (int)alId[i];
				run_id[i] = (int)alRun_Id[i];
				url[i]    = (string)alUrl[i];
				port[i]	  = (int)alPort[i];
				script[i]      = (string)alScript[i];
				varfilename[i] = (string)alVarFilename[i];
				delay[i]       = (int)alDelay[i];
			}

			cnx.Close();
		}

		/// <summary>
		/// Same reading and array layout as List, but only the rows that up_listInjectorWithRunId
		/// returns for runid; run_id[i] comes from column 1 of each row rather than from the
		/// argument.
		/// </summary>
		public void ListWithRunId(int runid, ref int[] id, ref string[] url, ref int[] port, ref int[] run_id, ref string[] script, ref string[] varfilename, ref int[] delay)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_listInjectorWithRunId", cnx);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlParameter param = new SqlParameter("@run_id", SqlDbType.Int, 4);
			param.Value = runid;
			cmd.Parameters.Add(param);

			SqlDataReader reader = cmd.ExecuteReader();

			ArrayList alId          = new ArrayList();
			ArrayList alRun_Id      = new ArrayList();
			ArrayList alUrl         = new ArrayList();
			ArrayList alPort        = new ArrayList();
			ArrayList alScript      = new ArrayList();
			ArrayList alVarFilename = new ArrayList();
			ArrayList alDelay       = new ArrayList();

			while(reader.Read())
			{
				alId.Add(reader.GetInt32(0));
				alRun_Id.Add(reader.GetInt32(1));
				alUrl.Add(reader.GetString(2));
				alPort.Add(reader.GetInt32(3));
				alScript.Add(reader.GetString(4));
				alVarFilename.Add(reader.GetString(5));
				alDelay.Add(reader.GetInt32(6));
			}
			reader.Close();

			id 		     = new int[alId.Count];
			run_id       = new int[alRun_Id.Count];
			url 	     = new string[alUrl.Count];
			port 		 = new int[alPort.Count];
			script		 = new string[alScript.Count];
			varfilename	 = new string[alVarFilename.Count];
			delay		 = new int[alDelay.Count];

			for(int i=0;i<alId.Count;i++)
			{
				id[i]     = (int)alId[i];
				run_id[i] = (int)alRun_Id[i];
				url[i]    = (string)alUrl[i];
				port[i]	  = (int)alPort[i];
				script[i]      = (string)alScript[i];
				varfilename[i] = (string)alVarFilename[i];
				delay[i]       = (int)alDelay[i];
			}

			cnx.Close();
		}

		/// <summary>
		/// No return value or row count is read, so the call completes the same way whether or not
		/// a row matched; only a SQL error raised by the procedure surfaces as an exception.
		/// </summary>
		public void Delete(int id)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_deleteInjector", cnx);
			cmd.CommandType = CommandType.StoredProcedure;

			// The key parameter is named @id here, unlike @injector_id in the other injector
			// procedures.
			SqlParameter param1= new SqlParameter("@id", SqlDbType.Int, 4);
			param1.Value = id;
			cmd.Parameters.Add(param1);

			cmd.ExecuteNonQuery();

			cnx.Close();
		}
	}
}
