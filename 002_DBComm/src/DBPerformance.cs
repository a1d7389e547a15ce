/*
 * Wraps six stored procedures for records made of a key, name, category, countername, instance and
 * injector id: create, read one, modify, list all, list by injector, and delete. Every method
 * opens its own connection from connectString, runs one procedure and closes the connection, so
 * calls share no state and need no order. Single-record methods pass fields through ref
 * parameters, while list methods gather reader rows in parallel ArrayLists and then copy them into
 * ref arrays whose index i all describe one row. Create and Modify treat a procedure return value
 * other than 1 as failure and throw.
 */
using System;
using System.Collections;
using System.Data.SqlClient; 

namespace DBComm
{
	public sealed class DBPerformance : CommonDB
	{
		public DBPerformance()
		{
		}

		public void Create(ref int id, ref string name, ref string category, ref string countername, ref string  instance, ref int  injectorid)
		{
			using SqlConnection connect = new SqlConnection(connectString);
			connect.Open();
			SqlCommand cmd = new SqlCommand("up_addPerformance", connect);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;	
			SqlParameter param;

			param = new SqlParameter("@name", System.Data.SqlDbType.VarChar, 50);
			param.Value = name;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@category", System.Data.SqlDbType.VarChar, 50);
			param.Value = category;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@countername", System.Data.SqlDbType.VarChar, 50);
			param.Value = countername;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@instance", System.Data.SqlDbType.VarChar, 50);
			param.Value = instance;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@injector_id", System.Data.SqlDbType.Int);
			param.Value = injectorid;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@performance_id", System.Data.SqlDbType.Int);
			param.Direction = System.Data.ParameterDirection.Output;
			cmd.Parameters.Add(param);
			SqlParameter idParam = param;

			param = new SqlParameter("RETURN_VALUE", System.Data.SqlDbType.Int);
			param.Direction = System.Data.ParameterDirection.ReturnValue;
			cmd.Parameters.Add(param);

			// Output and return-value parameters hold values only after the command has run, so
			// both are read after this call.
			cmd.ExecuteNonQuery();
			if ((int)cmd.Parameters["RETURN_VALUE"].Value != 1) {
				connect.Close();
				throw new ApplicationException();
			}
			else {
				id = (int)idParam.Value;
			}

			connect.Close();
		}

		/// <summary>
		/// Looks up the record whose key is id and overwrites the other ref arguments from the
		/// first row, leaving id unchanged. With no row they all keep the caller's values, so a
		/// missing record cannot be told apart from a found one. GetString and GetInt32 throw on
		/// NULL columns.
		/// </summary>
		public void Get(ref int id, ref string name, ref string category, ref string countername, ref string instance, ref int injectorid)
		{
			using SqlConnection connect = new SqlConnection(connectString);
			connect.Open();
			SqlCommand cmd = new SqlCommand("up_getPerformance", connect);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;	
			SqlParameter param;

			param = new SqlParameter("@performance_id", System.Data.SqlDbType.Int);
			param.Value = id;
			cmd.Parameters.Add(param);
			SqlDataReader rdr;
			rdr = cmd.ExecuteReader();
			// Columns are read by position, from name at 0 to injector id at 4, so the procedure's
			// select order must match.
			if (rdr.Read()) {
				name = rdr.GetString(0);
				category = rdr.GetString(1);
				countername = rdr.GetString(2);
				instance = rdr.GetString(3);
				injectorid = rdr.GetInt32(4);
			}
			rdr.Close();
			
			connect.Close();
		}

		/// <summary>
		/// Updates the record whose key is id with the other five values and writes nothing back. A
		/// return value other than 1 throws ApplicationException.
		/// </summary>
		public void Modify(ref int id, ref string name, ref string category, ref string countername, ref string  instance, ref int  injectorid)
		{
			using SqlConnection connect = new SqlConnection(connectString);
			connect.Open();
			SqlCommand cmd = new SqlCommand("up_modifyPerformance", connect);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;	
			SqlParameter param;

			param = new SqlParameter("@performance_id", System.Data.SqlDbType.Int);
			param.Value = id;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@name", System.Data.SqlDbType.VarChar, 50);
			param.Value = name;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@category", System.Data.SqlDbType.VarChar, 50);
			param.Value = category;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@countername", System.Data.SqlDbType.VarChar, 50);
			param.Value = countername;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@instance", System.Data.SqlDbType.VarChar, 50);
			param.Value = instance;
			cmd.Parameters.Add(param);

			param = new SqlParameter("@injector_id", System.Data.SqlDbType.Int);
			param.Value = injectorid;
			cmd.Parameters.Add(param);

			param = new SqlParameter("RETURN_VALUE", System.Data.SqlDbType.Int);
			param.Direction = System.Data.ParameterDirection.ReturnValue;
			cmd.Parameters.Add(param);

			cmd.ExecuteNonQuery();
			if ((int)cmd.Parameters["RETURN_VALUE"].Value != 1) {
				connect.Close();
				throw new ApplicationException();
			}

			connect.Close();
		}

		/// <summary>
		/// Fills six equal-length arrays from every row the procedure returns, with element i of
		/// each array taken from the same row. An empty result gives zero-length arrays, not null,
		/// and whatever arrays the caller passed in are replaced.
		/// </summary>
		public void List(ref int[] id, ref string[] name, ref string[] category, ref string[] countername, ref string[] instance, ref int[] injectorid)
		{
			using SqlConnection connect = new SqlConnection(connectString);
			connect.Open();
			SqlCommand cmd = new SqlCommand("up_listPerformance", connect);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;	

			SqlDataReader rdr;
			rdr = cmd.ExecuteReader();
			// The row count is known only once the reader is exhausted, so rows are gathered first
			// and the arrays sized afterwards; three rows give idList.Count 3 and six arrays of
			// length 3.
			ArrayList idList = new ArrayList();
			ArrayList nameList = new ArrayList();
			ArrayList categoryList = new ArrayList();
			ArrayList counternameList = new ArrayList();
			ArrayList instanceList = new ArrayList();
			ArrayList injectoridList = new ArrayList();
			while (rdr.Read()) {
				// Here the key is column 0 and injector id column 5, one position later than in
				// Get, because each row starts with its key.
				idList.Add(rdr.GetInt32(0));
				nameList.Add(rdr.GetString(1));
				categoryList.Add(rdr.GetString(2));
				counternameList.Add(rdr.GetString(3));
				instanceList.Add(rdr.GetString(4));
				injectoridList.Add(rdr.GetInt32(5));
			}
			rdr.Close();

			id = new int[idList.Count];
			name = new string[idList.Count];
			category = new string[idList.Count];
			countername = new string[idList.Count];
			instance = new string[idList.Count];
			injectorid = new int[idList.Count];
			for (int i = 0; i < idList.Count; i++) {
				id[i] = (int)idList[i];
				name[i] = (string)nameList[i];
				category[i] = (string)categoryList[i];
				countername[i] = (string)counternameList[i];
				instance[i] = (string)instanceList[i];
				injectorid[i] = (int)injectoridList[i];
			}

			connect.Close();
		}

		public void ListWithInjectorId(int injector_id, ref int[] id, ref string[] name, ref string[] category, ref string[] countername, ref string[] instance, ref int[] injectorid)
		{
			using SqlConnection connect = new SqlConnection(connectString);
			connect.Open();
			SqlCommand cmd = new SqlCommand("up_listPerformanceWithInjectorId", connect);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;	
			cmd.Parameters.Add(new SqlParameter("@injector_id", System.Data.SqlDbType.Int));

			cmd.Parameters["@injector_id"].Value = injector_id;

			SqlDataReader rdr;
			rdr = cmd.ExecuteReader();
			ArrayList idList = new ArrayList();
			ArrayList nameList = new ArrayList();
			ArrayList categoryList = new ArrayList();
			ArrayList counternameList = new ArrayList();
			ArrayList instanceList = new ArrayList();
			ArrayList injectoridList = new ArrayList();
			while (rdr.Read()) {
				idList.Add(rdr.GetInt32(0));
				nameList.Add(rdr.GetString(1));
				categoryList.Add(rdr.GetString(2));
				counternameList.Add(rdr.GetString(3));
				instanceList.Add(rdr.GetString(4));
				injectoridList.Add(rdr.GetInt32(5));
			}
			rdr.Close();

			id = new int[idList.Count];
			name = new string[idList.Count];
			category = new string[idList.Count];
			countername = new string[idList.Count];
			instance = new string[idList.Count];
			injectorid = new int[idList.Count];
			for (int i = 0; i < idList.Count; i++) {
				id[i] = (int)idList[i];
				name[i] = (string)nameList[i];
				category[i] = (string)categoryList[i];
				countername[i] = (string)counternameList[i];
				instance[i] = (string)instanceList[i];
				injectorid[i] = (int)injectoridList[i];
			}

			connect.Close();
		}

		public void Delete(int id)
		{
			using SqlConnection connect = new SqlConnection(connectString);
			connect.Open();
			SqlCommand cmd = new SqlCommand("up_deletePerformance", connect);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;	

			cmd.Parameters.Add(new SqlParameter("@id", System.Data.SqlDbType.Int));

			cmd.Parameters["@id"].Value = id;

			cmd.ExecuteNonQuery();
			connect.Close();

		}
	}
}
