/*
 * Reads test-run results from SQL Server through stored procedures and hands them back as parallel
 * arrays through ref parameters. A static connection string is set by ConnexionStringBuild and
 * shared by every caller, and it must be filled before any Get method runs, since each method
 * opens its own connection from it. Each method calls one procedure, reads rows into ArrayLists,
 * then copies them into new arrays where index i holds row i in every output. GetPerfTime and
 * GetTimerTime skip the first result set and also return an output count, while GetACPData walks
 * many result sets by position and packs them into one jagged array.
 */
namespace DBComm
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;

	public class DBData
	{
		/// <summary>
		/// Static, so one value is shared by all callers in the process; a later
		/// ConnexionStringBuild call changes it for every query that follows.
		/// </summary>
		public static string connectString = System.String.Empty;

		public DBData()
		{
		}

		/// <summary>
		/// Joins the parts as key=value pairs separated by semicolons; for example ("db", "srv",
		/// "u", "p") gives "Initial Catalog=db;Data Source=srv;user id=u; password=p;".
		/// </summary>
		public static string ConnexionStringBuild(string baseName, string dataSource, string login, string pwd)
		{
			connectString = "Initial Catalog=" + baseName;
			connectString += ";Data Source=" + dataSource;
			connectString += ";user id=" + login;
			connectString += "; password=" + pwd + ";";
			return connectString;
		}

		/// <summary>
		/// Fills four arrays of equal length, one entry per row of up_getRunTestList: column 0 a
		/// string, column 1 a DateTime, columns 2 and 3 ints. With no rows, all four come back as
		/// empty arrays, not null.
		/// </summary>
		public static void GetRun(ref string[] name, ref DateTime[] time, ref int[] ids, ref int[] testids)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			// The using declaration disposes cnx when the method exits, including when a later
			// call throws, so the Close at the end is not the only cleanup.
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_getRunTestList", cnx);
			cmd.CommandType = CommandType.StoredProcedure;

			SqlDataReader reader = cmd.ExecuteReader();

			ArrayList al_name  = new ArrayList();
			ArrayList al_time  = new ArrayList();
			ArrayList al_id    = new ArrayList();
			ArrayList al_testid= new ArrayList();

			// GetString, GetDateTime and GetInt32 throw on a NULL or a mismatched column type, so
			// the procedure's columns must keep this order and these types.
			while(reader.Read())
			{
				al_name.Add(reader.GetString(0));
				al_time.Add(reader.GetDateTime(1));
				al_id.Add(reader.GetInt32(2));
				al_testid.Add(reader.GetInt32(3));
			}
			reader.Close();

			// The ref arrays passed in are replaced, not filled, so their previous contents and
			// lengths play no part.
			name  = new string[al_name.Count];
			time  = new DateTime[al_time.Count];
			ids   = new int[al_id.Count];
			testids=new int[al_testid.Count];
			for(int i=0;i<al_name.Count;i++)
			{
				name[i] = (string)al_name[i];
				time[i] = (DateTime)al_time[i];
				ids[i] = (int)al_id[i];
				testids[i]= (int)al_testid[i];
			}

			cnx.Close();
		}

		/// <summary>
		/// Returns one DateTime and one int per row of up_getUsersTime for the given run. The
		/// second column goes through Convert.ToInt32, so any numeric type that converts to int is
		/// accepted there.
		/// </summary>
		public static void GetUsersTime(int runId, ref DateTime[] date, ref int[] type)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_getUsersTime", cnx);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlParameter param_id1 = new SqlParameter("@run_id", SqlDbType.Int, 4);
			param_id1.Value = runId;
			cmd.Parameters.Add(param_id1);

			SqlDataReader reader = cmd.ExecuteReader();

			//These are the arraylists that we'll read the values into.
			ArrayList alDates = new ArrayList();
			ArrayList alTypes = new ArrayList();

			while(reader.Read())
			{
				alDates.Add(reader.GetDateTime(0));
				alTypes.Add(Convert.ToInt32(reader.GetValue(1)));
			}
			//Make sure to close your reader!
			reader.Close();

			//now we'll convert the arraylists into arrays to be returned
			date = new DateTime[alDates.Count];
			type = new int[alTypes.Count];

			for(int i=0;i<alDates.Count;i++)
			{
				date[i] = (DateTime)alDates[i];
				type[i] = (int)alTypes[i];
			}

			cnx.Close();
		}

		/// <summary>
		/// Same shape as GetUsersTime but reads up_getErrorTime; the two arrays stay aligned by
		/// index.
		/// </summary>
		public static void GetErrorTime(int runId, ref DateTime[] date, ref int[] type)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_getErrorTime", cnx);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlParameter param_id1 = new SqlParameter("@run_id", SqlDbType.Int, 4);
			param_id1.Value = runId;
			cmd.Parameters.Add(param_id1);

			SqlDataReader reader = cmd.ExecuteReader();

			//These are the arraylists that we'll read the values into.
			ArrayList alDates = new ArrayList();
			ArrayList alTypes = new ArrayList();

			while(reader.Read())
			{
				alDates.Add(reader.GetDateTime(0));
				alTypes.Add(Convert.ToInt32(reader.GetValue(1)));
			}
			//Make sure to close your reader!
			reader.Close();

			//now we'll convert the arraylists into arrays to be returned
			date = new DateTime[alDates.Count];
			type = new int[alTypes.Count];

			for(int i=0;i<alDates.Count;i++)
			{
				date[i] = (DateTime)alDates[i];
				type[i] = (int)alTypes[i];
			}

			cnx.Close();
		}

		public static int GetPerfTime(int runId, ref string[] name, ref DateTime[] time, ref double[] minRef, ref double[] moyRef, ref double[] maxRef, ref double[] minRoll, ref double[] moyRoll, ref double[] maxRoll, ref double[] curr)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_getPerfTime", cnx);
			cmd.CommandType = CommandType.StoredProcedure;
			// Affecte la valeur au parametre d'entree Run_Id
			SqlParameter param1 = new SqlParameter("@run_id", SqlDbType.Int, 4);
			param1.Value = runId;
			cmd.Parameters.Add(param1);

			// Valeur de retour du CR pour le parametre output du nombre de transactions
			SqlParameter param2 = new SqlParameter("@nb", SqlDbType.Int, 4);
			param2.Direction = ParameterDirection.Output;
			cmd.Parameters.Add(param2);

			SqlDataReader reader = cmd.ExecuteReader();
			// The first result set is discarded and only rows of the second are read. If the
			// procedure returns a single set, the loop below reads nothing and every array comes
			// back empty.
			reader.NextResult();

			ArrayList alNames  = new ArrayList();
			ArrayList alTimes  = new ArrayList();
			ArrayList alMinRef = new ArrayList();
			ArrayList alMoyRef = new ArrayList();
			ArrayList alMaxRef = new ArrayList();
			ArrayList alMinRoll= new ArrayList();
			ArrayList alMoyRoll= new ArrayList();
			ArrayList alMaxRoll= new ArrayList();
			ArrayList alCurr   = new ArrayList();
			while(reader.Read())
			{
				alNames.Add(reader.GetString(0));
				alTimes.Add(reader.GetDateTime(1));
				alMinRef.Add(reader.GetDouble(2));
				alMoyRef.Add(reader.GetDouble(3));
				alMaxRef.Add(reader.GetDouble(4));
				alMinRoll.Add(reader.GetDouble(5));
				alMoyRoll.Add(reader.GetDouble(6));
				alMaxRoll.Add(reader.GetDouble(7));
				alCurr.Add(reader.GetDouble(8));
			}
			reader.Close();

			name  = new string[alNames.Count];
			time  = new DateTime[alTimes.Count];
			minRef= new double[alMinRef.Count];
			moyRef= new double[alMoyRef.Count];
			maxRef= new double[alMaxRef.Count];
			minRoll=new double[alMinRoll.Count];
			moyRoll=new double[alMoyRoll.Count];
			maxRoll=new double[alMaxRoll.Count];
			curr  = new double[alCurr.Count];
			for(int i=0;i<alTimes.Count;i++)
			{
				name[i] = (string)alNames[i];
				time[i] = (DateTime)alTimes[i];
				minRef[i] = (double)alMinRef[i];
				moyRef[i] = (double)alMoyRef[i];
				maxRef[i] = (double)alMaxRef[i];
				minRoll[i] = (double)alMinRoll[i];
				moyRoll[i] = (double)alMoyRoll[i];
				maxRoll[i] = (double)alMaxRoll[i];
				curr[i] = (double)alCurr[i];
			}

			// SqlClient fills output parameters only after the reader is closed, which is why this
			// read comes after reader.Close(). A DBNull here makes the cast throw.
			int nb = (int)param2.Value;

			cnx.Close();

			return nb;
		}

		public static int GetTimerTime(int runId, ref string[] name, ref DateTime[] time, ref double[] delay)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_getTimerTime", cnx);
			cmd.CommandType = CommandType.StoredProcedure;
			// Affecte la valeur au parametre d'entree Run_Id
			SqlParameter param1 = new SqlParameter("@run_id", SqlDbType.Int, 4);
			param1.Value = runId;
			cmd.Parameters.Add(param1);

			// Valeur de retour du CR pour le parametre output du nombre de transactions
			SqlParameter param2 = new SqlParameter("@nb", SqlDbType.Int, 4);
			param2.Direction = ParameterDirection.Output;
			cmd.Parameters.Add(param2);

			SqlDataReader reader = cmd.ExecuteReader();
			reader.NextResult();

			ArrayList alNames  = new ArrayList();
			ArrayList alTimes  = new ArrayList();
			ArrayList alDelay  = new ArrayList();
			while(reader.Read())
			{
				alNames.Add(reader.GetString(0));
				alTimes.Add(reader.GetDateTime(1));
				alDelay.Add(reader.GetDouble(2));
			}
			reader.Close();

			name  = new string[alNames.Count];
			time  = new DateTime[alTimes.Count];
			delay = new double[alDelay.Count];
			for(int i=0;i<alTimes.Count;i++)
			{
				name[i] = (string)alNames[i];
				time[i] = (DateTime)alTimes[i];
				delay[i] = (double)alDelay[i];
			}

			int nb = (int)param2.Value;

			cnx.Close();

			return nb;
		}

		/// <summary>
		/// Result sets are read by position. Set 1 is skipped, set 2 gives nb (points per class),
		/// set 3 is skipped, and set 4 gives nbClasses. Each class then takes four single-row sets
		/// (class id, begin, end, point count) followed by nb sets of one point row each.
		/// </summary>
		public static void GetACPData(int runId, ref double[][] vals)
		{
			using SqlConnection cnx = new SqlConnection(connectString);
			cnx.Open();

			SqlCommand cmd = new SqlCommand("up_getACPData", cnx);
			cmd.CommandType = CommandType.StoredProcedure;
			// Affecte la valeur au parametre d'entree Run_Id
			SqlParameter param1 = new SqlParameter("@run_id", SqlDbType.Int, 4);
			param1.Value = runId;
			cmd.Parameters.Add(param1);

			SqlDataReader reader = cmd.ExecuteReader();
			ArrayList alClasses = new ArrayList();
			ArrayList alBegin = new ArrayList();
			ArrayList alEnd = new ArrayList();
			ArrayList alNbPts= new ArrayList();
			ArrayList alTicks = new ArrayList();
			ArrayList alPts = new ArrayList();
			reader.NextResult();
			// Stays 0 when set 2 has no row, which leaves each class row with only its three
			// header values.
			int nb = 0;
			if(reader.Read())
			{
				nb = reader.GetInt32(0);
			}
			reader.NextResult();
			reader.NextResult();
			int nbClasses = 0;
			if(reader.Read())
			{
				nbClasses = reader.GetInt32(0);
			}
			// Each class consumes exactly 4 + nb result sets, so the walk stays aligned only when
			// the procedure emits 4 + nbClasses*(4 + nb) sets; for example nb = 2 and nbClasses =
			// 3 need 4 + 3*6 = 22 sets.
			for(int i=0; i<nbClasses; i++)
			{
				reader.NextResult();
				if(reader.Read())
				{
					alClasses.Add(reader.GetInt32(0));
				}

				reader.NextResult();
				if(reader.Read())
				{
					alBegin.Add(reader.GetDateTime(0));
				}

				reader.NextResult();
				if(reader.Read())
				{
					alEnd.Add(reader.GetDateTime(0));
				}

				reader.NextResult();
				if(reader.Read())
				{
					alNbPts.Add(reader.GetInt32(0));
				}

				DateTime[] ticks = new DateTime[nb];
				double[] pts = new double[nb];
				for(int j=0; j<nb; j++)
				{
					reader.NextResult();
					if(reader.Read())
					{
						// Only columns 1 and 2 of a point row are read. If a point set has no row,
						// slot j keeps default(DateTime) and 0.0.
						ticks[j] = reader.GetDateTime(1);
						pts[j] = reader.GetDouble(2);
					}
				}
				alTicks.Add(ticks);
				alPts.Add(pts);
			}
			reader.Close();

			vals = new double[nbClasses][];

			for(int i=0; i<nbClasses; i++)
			{
				// Layout of each class row: [0] begin ticks, [1] end ticks, [2] point count, then
				// (tick, value) pairs from index 3. For nb = 2 the row has 2*2+3 = 7 slots, with 3
				// and 4 holding point 0 and 5 and 6 holding point 1.
				vals[i] = new double[nb*2+3];
				vals[i][0] = ((DateTime)alBegin[i]).Ticks;
				vals[i][1] = ((DateTime)alEnd[i]).Ticks;
				vals[i][2] = (int)alNbPts[i];

				DateTime[] ticks = (DateTime[])alTicks[i];
				double[] pts = (double[])alPts[i];
				for(int j=0; j<nb; j++)
				{
					vals[i][j*2+3] = ticks[j].Ticks;
					vals[i][j*2+4] = pts[j];
				}
			}

			cnx.Close();
		}
	}
}
