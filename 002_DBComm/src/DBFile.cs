/*
 * Creates, reads, updates and lists script-file records in SQL Server through stored procedures,
 * using the connection string inherited from CommonDB, which must be set on the instance first.
 * Every method opens its own connection, passes values as typed parameters and closes the
 * connection before returning. Create and Modify treat any procedure return value other than 1 as
 * failure and throw ApplicationException. Get and the two list methods hand data back through ref
 * parameters, the list methods as arrays aligned by index.
 */
namespace DBComm
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;

	public sealed class DBFile : CommonDB
	{
		public DBFile()
		{
		}

		public void Create(ref int id, ref string name, ref int version, ref string script, ref int type, ref int testid)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_addFile", cnx);
			cmd.CommandType = CommandType.StoredProcedure;

			SqlParameter param0 = new SqlParameter("@test_id", SqlDbType.Int, 4);
			param0.Value = testid;
			cmd.Parameters.Add(param0);

			// Declared as NVarChar(50); because Size is set explicitly, SqlClient truncates longer
			// input strings to 50 characters.
			SqlParameter param1 = new SqlParameter("@name", SqlDbType.NVarChar, 50);
			param1.Value = name;
			cmd.Parameters.Add(param1);

			SqlParameter param2 = new SqlParameter("@version", SqlDbType.Int, 4);
			param2.Value = version;
			cmd.Parameters.Add(param2);

			SqlParameter param3 = new SqlParameter("@script", SqlDbType.Text);
			param3.Value = script;
			cmd.Parameters.Add(param3);

			SqlParameter param4 = new SqlParameter("@type", SqlDbType.Int, 4);
			param4.Value = type;
			cmd.Parameters.Add(param4);

			SqlParameter param5 = new SqlParameter("@file_id", SqlDbType.Int, 4);
			param5.Direction = ParameterDirection.Output;
			cmd.Parameters.Add(param5);

			// The name RETURN_VALUE is only the key used to read the value back; the ReturnValue
			// direction is what binds it to the procedure's RETURN status.
			SqlParameter param6 = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			param6.Direction = ParameterDirection.ReturnValue;
			cmd.Parameters.Add(param6);

			cmd.ExecuteNonQuery();
			// A procedure that ends without an explicit RETURN yields 0 in SQL Server, which also
			// lands in this failure branch.
			if((int)cmd.Parameters["RETURN_VALUE"].Value!=1)
			{
				cnx.Close();
				throw new System.ApplicationException();
			}

			// Written only on success; on the throw path the caller's id keeps its old value.
			id		= (int)param5.Value;

			cnx.Close();
		}

		/// <summary>
		/// Only id is used as input. If up_getFile returns no row, every other ref argument keeps
		/// the value the caller passed in, and no exception is raised.
		/// </summary>
		public void Get(ref int id, ref string name, ref int version, ref string script, ref int type, ref int testid)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_getFile", cnx);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlParameter param1 = new SqlParameter("@file_id", SqlDbType.Int, 4);
			param1.Value = id;
			cmd.Parameters.Add(param1);

			SqlDataReader reader = cmd.ExecuteReader();

			// Column order is test id, name, version, script, type, which differs from the
			// parameter order; the typed getters throw on a NULL column.
			if(reader.Read())
			{
				testid =reader.GetInt32(0);
				name   =reader.GetString(1);
				version=reader.GetInt32(2);
				script =reader.GetString(3);
				type   =reader.GetInt32(4);
			}

			reader.Close();
			cnx.Close();
		}

		/// <summary>
		/// Sends all six values, with id as the key. Unlike Create, nothing is written back, and a
		/// status other than 1 closes the connection and throws.
		/// </summary>
		public void Modify(ref int id, ref string name, ref int version, ref string script, ref int type, ref int testid)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_modifyFile", cnx);
			cmd.CommandType = CommandType.StoredProcedure;

			SqlParameter param0 = new SqlParameter("@file_id", SqlDbType.Int, 4);
			param0.Value = id;
			cmd.Parameters.Add(param0);

			SqlParameter param1 = new SqlParameter("@test_id", SqlDbType.Int, 4);
			param1.Value = testid;
			cmd.Parameters.Add(param1);

			SqlParameter param2 = new SqlParameter("@name", SqlDbType.NVarChar, 50);
			param2.Value = name;
			cmd.Parameters.Add(param2);

			SqlParameter param3 = new SqlParameter("@version", SqlDbType.Int, 4);
			param3.Value = version;
			cmd.Parameters.Add(param3);

			SqlParameter param4 = new SqlParameter("@script", SqlDbType.Text);
			param4.Value = script;
			cmd.Parameters.Add(param4);

			SqlParameter param5 = new SqlParameter("@type", SqlDbType.Int, 4);
			param5.Value = type;
			cmd.Parameters.Add(param5);

			SqlParameter param6 = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			param6.Direction = ParameterDirection.ReturnValue;
			cmd.Parameters.Add(param6);

			cmd.ExecuteNonQuery();
			if((int)cmd.Parameters["RETURN_VALUE"].Value!=1)
			{
				cnx.Close();
				throw new System.ApplicationException();
			}

			cnx.Close();
		}

		/// <summary>
		/// Columns from up_listFile are id, test id, name, version, script and type. All six arrays
		/// are sized from alIds.Count and replace what the caller passed, so with no rows they come
		/// back empty.
		/// </summary>
		public void List(ref int[] id, ref string[] name, ref int[]version, ref string[] script, ref int[] type, ref int[] testid)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_listFile", cnx);
			cmd.CommandType = CommandType.StoredProcedure;

			SqlDataReader reader = cmd.ExecuteReader();

			ArrayList alIds      = new ArrayList();
			ArrayList alNames    = new ArrayList();
			ArrayList alVersions = new ArrayList();
			ArrayList alScripts  = new ArrayList();
			ArrayList alTypes    = new ArrayList();
			ArrayList alTestIds  = new ArrayList();

			while(reader.Read())
			{
				alIds.Add(reader.GetInt32(0));
				alTestIds.Add(reader.GetInt32(1));
				alNames.Add(reader.GetString(2));
				alVersions.Add(reader.GetInt32(3));
				alScripts.Add(reader.GetString(4));
				alTypes.Add(reader.GetInt32(5));
			}
			reader.Close();

			id = new int[alIds.Count];
			name = new string[alIds.Count];
			version = new int[alIds.Count];
			script = new string[alIds.Count];
			testid = new int[alIds.Count];
			type = new int[alIds.Count];
			for(int i=0;i<alIds.Count;i++)
			{
				id[i] = (int)alIds[i];
				name[i] = (string)alNames[i];
				version[i] = (int)alVersions[i];
				script[i] = (string)alScripts[i];
				testid[i] = (int)alTestIds[i];
				type[i] = (int)alTypes[i];
			}

			cnx.Close();
		}

		/// <summary>
		/// Same as List, but filtered by the test_id argument through up_listFileWithTestId; the
		/// testid array still comes from column 1 of each row.
		/// </summary>
		public void ListWithTestId(int test_id, ref int[] id, ref string[] name, ref int[]version, ref string[] script, ref int[] type, ref int[] testid)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_listFileWithTestId", cnx);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlParameter param = new SqlParameter("@test_id", SqlDbType.Int, 4);
			param.Value = test_id;
			cmd.Parameters.Add(param);

			SqlDataReader reader = cmd.ExecuteReader();

			ArrayList alIds      = new ArrayList();
			ArrayList alNames    = new ArrayList();
			ArrayList alVersions = new ArrayList();
			ArrayList alScripts  = new ArrayList();
			ArrayList alTypes    = new ArrayList();
			ArrayList alTestIds  = new ArrayList();

			while(reader.Read())
			{
				alIds.Add(reader.GetInt32(0));
				alTestIds.Add(reader.GetInt32(1));
				alNames.Add(reader.GetString(2));
				alVersions.Add(reader.GetInt32(3));
				alScripts.Add(reader.GetString(4));
				alTypes.Add(reader.GetInt32(5));
			}
			reader.Close();

			id = new int[alIds.Count];
			name = new string[alIds.Count];
			version = new int[alIds.Count];
			script = new string[alIds.Count];
			testid = new int[alIds.Count];
			type = new int[alIds.Count];
			for(int i=0;i<alIds.Count;i++)
			{
				id[i] = (int)alIds[i];
				name[i] = (string)alNames[i];
				version[i] = (int)alVersions[i];
				script[i] = (string)alScripts[i];
				testid[i] = (int)alTestIds[i];
				type[i] = (int)alTypes[i];
			}

			cnx.Close();
		}
	}
}
