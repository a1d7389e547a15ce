/*
 * Creates, reads, updates, lists and deletes run records through stored procedures, with one
 * connection per call. Each method opens a connection from the inherited connection string, runs
 * one procedure and closes the connection. Create, Get and Modify take every run field by ref, and
 * the two list methods replace seven caller arrays with parallel columns holding one entry per
 * returned row. Create and Modify turn a procedure return code other than 1 into an
 * ApplicationException, while Get, the list methods and Delete read no return code. The methods
 * share no state, so any order of calls works.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace DBComm
{

	public sealed class DBRun : CommonDB
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public DBRun()
		{
		}
		
		/// <summary>
		/// Inserts a run from testid, date and the controller and collector addresses, then writes
		/// the new run id back into id. The other ref arguments are only read.
		/// </summary>
		public void Create(ref int id, ref int testid, ref DateTime date, ref String controllerurl, ref int controllerport,
		                                       ref String collectorurl, ref int collectorport)
		{
			using SqlConnection connection = new SqlConnection(connectString);
			connection.Open();
			SqlCommand commandre = new SqlCommand("up_addRun", connection);
			commandre.CommandType = CommandType.StoredProcedure;
			SqlParameter p1re = new SqlParameter("@test_id", SqlDbType.Int, 4);
			p1re.Value = testid;
			commandre.Parameters.Add(p1re);
			SqlParameter p2re = new SqlParameter("@date", SqlDbType.DateTime);
			p2re.Value = date;
			commandre.Parameters.Add(p2re);
			SqlParameter p3re = new SqlParameter("@controller_url", SqlDbType.NVarChar, 255);
			p3re.Value = controllerurl;
			commandre.Parameters.Add(p3re);
			SqlParameter p4re = new SqlParameter("@controller_port", SqlDbType.Int, 4);
			p4re.Value = controllerport;
			commandre.Parameters.Add(p4re);
			SqlParameter p5re = new SqlParameter("@collector_url", SqlDbType.NVarChar, 255);
			p5re.Value = collectorurl;
			commandre.Parameters.Add(p5re);
			SqlParameter p6re = new SqlParameter("@collector_port", SqlDbType.Int, 4);
			p6re.Value = collectorport;
			commandre.Parameters.Add(p6re);
			// Return value
			SqlParameter rere = new SqlParameter("@run_id", SqlDbType.Int, 4);
			rere.Direction = ParameterDirection.Output;
			commandre.Parameters.Add(rere);
			// Retcode
			SqlParameter rtre = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			rtre.Direction = ParameterDirection.ReturnValue;
			commandre.Parameters.Add(rtre);
			// Execute
			commandre.ExecuteNonQuery();
			if ( (int) commandre.Parameters["RETURN_VALUE"].Value != 1 )
			{
				connection.Close();
				throw new ApplicationException();
			}
			// This line is reached only after the return-code check passes, so on failure id keeps
			// the caller's value. The output value is set only once ExecuteNonQuery returns.
			id = (int) rere.Value;
			connection.Close();
		}
		
		/// <summary>
		/// Loads the run with the given id and overwrites the other ref arguments from the first
		/// returned row; id itself is only read. If no row comes back, every ref argument keeps the
		/// value the caller passed in.
		/// </summary>
		public void Get(ref int id, ref int testid, ref DateTime date, ref String controllerurl, ref int controllerport,
		                                    ref String collectorurl, ref int collectorport)
		{
			using SqlConnection connection = new SqlConnection(connectString);
			connection.Open();
			SqlCommand commandge = new SqlCommand("up_getRun", connection);
			commandge.CommandType = CommandType.StoredProcedure;
			SqlParameter id_ge = new SqlParameter("@run_id", SqlDbType.Int, 4);
			id_ge.Value = id;
			commandge.Parameters.Add(id_ge);

			// The columns start with the test id here because the run id is the input, and only
			// the first row is read.
			SqlDataReader data_reader = commandge.ExecuteReader();
			if ( data_reader.Read() )
			{
				// The test id and both ports are read with GetString and parsed with
				// Convert.ToInt32, so those columns must hold integer text; for example, "8080"
				// becomes 8080.
				testid = Convert.ToInt32(data_reader.GetString(0));
				date = data_reader.GetDateTime(1);
				controllerurl = data_reader.GetString(2);
				controllerport = Convert.ToInt32(data_reader.GetString(3));
				collectorurl = data_reader.GetString(4);
				collectorport = Convert.ToInt32(data_reader.GetString(5));
			}
			// The reader is closed before the connection.
			data_reader.Close();
			connection.Close();
		}
		
		/// <summary>
		/// Updates the run with the given id from all the other ref arguments, which are only read;
		/// nothing is written back.
		/// </summary>
		public void Modify(ref int id, ref int testid, ref DateTime date, ref String controllerurl, ref int controllerport,
		                                       ref String collectorurl, ref int collectorport)
		{
			using SqlConnection connection = new SqlConnection(connectString);
			connection.Open();
			SqlCommand commandme = new SqlCommand("up_modifyRun", connection);
			commandme.CommandType = CommandType.StoredProcedure;
			// Here the key parameter is named @id, while up_getRun takes @run_id.
			SqlParameter id_me = new SqlParameter("@id", SqlDbType.Int, 4);
			id_me.Value = id;
			commandme.Parameters.Add(id_me);
			SqlParameter p1me = new SqlParameter("@test_id", SqlDbType.Int, 4);
			p1me.Value = testid;
			commandme.Parameters.Add(p1me);
			SqlParameter p2me = new SqlParameter("@date", SqlDbType.DateTime);
			p2me.Value = date;
			commandme.Parameters.Add(p2me);
			SqlParameter p3me = new SqlParameter("@controller_url", SqlDbType.NVarChar, 255);
			p3me.Value = controllerurl;
			commandme.Parameters.Add(p3me);
			SqlParameter p4me = new SqlParameter("@controller_port", SqlDbType.Int, 4);
			p4me.Value = controllerport;
			commandme.Parameters.Add(p4me);
			SqlParameter p5me = new SqlParameter("@collector_url", SqlDbType.NVarChar, 255);
			p5me.Value = collectorurl;
			commandme.Parameters.Add(p5me);
			SqlParameter p6me = new SqlParameter("@collector_port", SqlDbType.Int, 4);
			p6me.Value = collectorport;
			commandme.Parameters.Add(p6me);
			// Retcode
			SqlParameter rtme = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			rtme.Direction = ParameterDirection.ReturnValue;
			commandme.Parameters.Add(rtme);
			// Execute
			commandme.ExecuteNonQuery();
			if ( (int) commandme.Parameters["RETURN_VALUE"].Value != 1 )
			{
				connection.Close();
				throw new ApplicationException();
			}
			connection.Close();
		}
		
		/// <summary>
		/// Returns every run as seven parallel arrays, where index i in each array describes the
		/// same row.
		/// </summary>
		public void List(ref int[] id, ref int[] testid, ref DateTime[] date, ref String[] controllerurl, ref int[] controllerport,
		                                     ref String[] collectorurl, ref int[] collectorport)
		{
			using SqlConnection connection = new SqlConnection(connectString);
			connection.Open();
			SqlCommand commandli = new SqlCommand("up_listRun", connection);
			commandli.CommandType = CommandType.StoredProcedure;

			// The row count is unknown until the reader ends, so each column is first collected in
			// an ArrayList and copied into typed arrays afterwards.
			SqlDataReader data_reader = commandli.ExecuteReader();
			ArrayList id_tmp = new ArrayList();
			ArrayList testid_tmp = new ArrayList();
			ArrayList date_tmp = new ArrayList();
			ArrayList controllerurl_tmp = new ArrayList();
			ArrayList controllerport_tmp = new ArrayList();
			ArrayList collectorurl_tmp = new ArrayList();
			ArrayList collectorport_tmp = new ArrayList();

			// The column order is run id, test id, date, controller url and port, then collector
			// url and port; GetInt32, GetDateTime and GetString need exactly those column types.
			while (data_reader.Read())
			{
				id_tmp.Add(data_reader.GetInt32(0));
				testid_tmp.Add(data_reader.GetInt32(1));
				date_tmp.Add(data_reader.GetDateTime(2));
				controllerurl_tmp.Add(data_reader.GetString(3));
				controllerport_tmp.Add(data_reader.GetInt32(4));
				collectorurl_tmp.Add(data_reader.GetString(5));
				collectorport_tmp.Add(data_reader.GetInt32(6));
			}
			data_reader.Close();
			// Every list gains one entry per row, so id_tmp.Count sizes all seven arrays. With no
			// rows the caller gets seven empty arrays, not null, and the caller's old arrays are
			// replaced rather than filled.
			id = new int[id_tmp.Count];
			testid = new int[id_tmp.Count];
			date = new DateTime[id_tmp.Count];
			controllerurl = new String[id_tmp.Count];
			controllerport = new int[id_tmp.Count];
			collectorurl = new String[id_tmp.Count];
			collectorport = new int[id_tmp.Count];
			for (int i = 0; i < id_tmp.Count; i++)
			{
				// Each unboxing cast must match the type that was added above.
				id[i] = (int) id_tmp[i];
				testid[i] = (int) testid_tmp[i];
				date[i] = (DateTime) date_tmp[i];
				controllerurl[i] = (String) controllerurl_tmp[i];
				controllerport[i] = (int) controllerport_tmp[i];
				collectorurl[i] = (String) collectorurl_tmp[i];
				collectorport[i] = (int) collectorport_tmp[i];
			}
			connection.Close();
		}
		
		/// <summary>
		/// Works like List but keeps only the runs of test_id, which is passed by value. The ref
		/// testid array is filled from the result column, not from test_id.
		/// </summary>
		public void ListWithTestId(int test_id, ref int[] id, ref int[] testid, ref DateTime[] date, ref String[] controllerurl, ref int[] controllerport,
		                                     ref String[] collectorurl, ref int[] collectorport)
		{
			using SqlConnection connection = new SqlConnection(connectString);
			connection.Open();
			SqlCommand commandli = new SqlCommand("up_listRunWithTestId", connection);
			commandli.CommandType = CommandType.StoredProcedure;
			SqlParameter id_li = new SqlParameter("@test_id", SqlDbType.Int, 4);
			id_li.Value = test_id;
			commandli.Parameters.Add(id_li);
			SqlDataReader data_reader = commandli.ExecuteReader();
			ArrayList id_tmp = new ArrayList();
			ArrayList testid_tmp = new ArrayList();
			ArrayList date_tmp = new ArrayList();
			ArrayList controllerurl_tmp = new ArrayList();
			ArrayList controllerport_tmp = new ArrayList();
			ArrayList collectorurl_tmp = new ArrayList();
			ArrayList collectorport_tmp = new ArrayList();

			while (data_reader.Read())
			{
				id_tmp.Add(data_reader.GetInt32(0));
				testid_tmp.Add(data_reader.GetInt32(1));
				date_tmp.Add(data_reader.GetDateTime(2));
				controllerurl_tmp.Add(data_reader.GetString(3));
				controllerport_tmp.Add(data_reader.GetInt32(4));
				collectorurl_tmp.Add(data_reader.GetString(5));
				collectorport_tmp.Add(data_reader.GetInt32(6));
			}
			data_reader.Close();
			id = new int[id_tmp.Count];
			testid = new int[id_tmp.Count];
			date = new DateTime[id_tmp.Count];
			controllerurl = new String[id_tmp.Count];
			controllerport = new int[id_tmp.Count];
			collectorurl = new String[id_tmp.Count];
			collectorport = new int[id_tmp.Count];
			for (int i = 0; i < id_tmp.Count; i++)
			{
				id[i] = (int) id_tmp[i];
				testid[i] = (int) testid_tmp[i];
				date[i] = (DateTime) date_tmp[i];
				controllerurl[i] = (String) controllerurl_tmp[i];
				controllerport[i] = (int) controllerport_tmp[i];
				collectorurl[i] = (String) collectorurl_tmp[i];
				collectorport[i] = (int) collectorport_tmp[i];
			}
			connection.Close();
		}
		
		/// <summary>
		/// Removes the run with the given id. No return-value parameter is bound, so only an
		/// exception from the connection or the procedure reports a failure.
		/// </summary>
		public void Delete(int id)
		{
			using SqlConnection connection = new SqlConnection(connectString);
			connection.Open();
			SqlCommand commandde = new SqlCommand("up_deleteRun", connection);
			commandde.CommandType = CommandType.StoredProcedure;
			SqlParameter id_de = new SqlParameter("@id", SqlDbType.Int, 4);
			id_de.Value = id;
			commandde.Parameters.Add(id_de);
			commandde.ExecuteNonQuery();
			connection.Close();
		}
	}
}
