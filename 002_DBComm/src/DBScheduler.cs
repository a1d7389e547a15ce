/*
 * Wraps the scheduler stored procedures, with one method each for insert, lookup, update, full
 * listing, listing filtered by performance id, and delete. Each method opens its own connection
 * from the inherited connectString and builds a stored-procedure command with typed parameters. It
 * runs that command and hands results back through ref arguments or newly sized arrays. No state
 * is kept between calls, so methods may be called in any order. Insert and update treat a
 * procedure return status of 1 as success and throw ApplicationException otherwise; lookup,
 * listing and delete do not inspect a status.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace DBComm
{
	/// <summary>
	/// Draws connectString from CommonDB; a scheduler row is day, hour, min, sec, ms and a
	/// performance id.
	/// </summary>
	public sealed class DBScheduler : CommonDB
	{
		public DBScheduler()
		{
		}

		public void Create( ref int id, ref int day, ref int hour, ref int min, ref int sec, ref int ms, ref int performanceid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_addScheduler", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Parameters creation
			SqlParameter pday = new SqlParameter( "@day", SqlDbType.Int, 4 );
			pday.Value = day;
			acm.Parameters.Add( pday );

			SqlParameter phour = new SqlParameter( "@hour", SqlDbType.Int, 4 );
			phour.Value = hour;
			acm.Parameters.Add( phour );

			SqlParameter pmin = new SqlParameter( "@min", SqlDbType.Int, 4 );
			pmin.Value = min;
			acm.Parameters.Add( pmin );

			SqlParameter psec = new SqlParameter( "@sec", SqlDbType.Int, 4 );
			psec.Value = sec;
			acm.Parameters.Add( psec );

			SqlParameter pms = new SqlParameter( "@ms", SqlDbType.Int, 4 );
			pms.Value = ms;
			acm.Parameters.Add( pms );

			SqlParameter pperformance_id = new SqlParameter( "@performance_id", SqlDbType.Int, 4 );
			pperformance_id.Value = performanceid;
			acm.Parameters.Add( pperformance_id );

			SqlParameter pscheduler_id = new SqlParameter( "@scheduler_id", SqlDbType.Int, 4 );
			// Output direction lets the procedure fill this value, which is read from the
			// parameter object after execution.
			pscheduler_id.Direction = ParameterDirection.Output;
			acm.Parameters.Add( pscheduler_id );

			// SQL Paramter for Return code
			SqlParameter pret = new SqlParameter( "RETURN_VALUE", SqlDbType.Int, 4 );
			// ReturnValue direction captures the procedure's RETURN status, which is looked up
			// below by the name RETURN_VALUE.
			pret.Direction = ParameterDirection.ReturnValue;
			acm.Parameters.Add( pret );

			// SQL Statement execute
			acm.ExecuteNonQuery();

			// Any status other than 1, for example 0 or -1, raises an ApplicationException with no
			// message, and the output key is never read.
			if( (int)acm.Parameters["RETURN_VALUE"].Value != 1 )
			{
				acn.Close();
				throw( new ApplicationException() );
			}

			id = (int) pscheduler_id.Value;

			// SQL Connection close
			acn.Close();
		}

		public void Get( ref int id, ref int day, ref int hour, ref int min, ref int sec, ref int ms, ref int performanceid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_getScheduler", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Paramters for input
			SqlParameter pid = new SqlParameter( "@scheduler_id", SqlDbType.Int, 4 );
			pid.Value = id;
			acm.Parameters.Add( pid );

			// SQL Statement execute
			SqlDataReader dr = acm.ExecuteReader();

			// Results
			if( dr.Read() == true )
			{
				// Ordinals 0 to 5 must match the result column order: day, hour, min, sec, ms,
				// performance id. The id itself is not among them.
				day = dr.GetInt32( 0 );
				hour = dr.GetInt32( 1 );
				min = dr.GetInt32( 2 );
				sec = dr.GetInt32( 3 );
				ms = dr.GetInt32( 4 );
				performanceid = dr.GetInt32( 5 );

			}

			// SQL Connection close
			dr.Close();
			acn.Close();
		}

		public void Modify( ref int id, ref int day, ref int hour, ref int min, ref int sec, ref int ms, ref int performanceid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_modifyScheduler", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Parameters creation
			SqlParameter pid = new SqlParameter( "@scheduler_id", SqlDbType.Int, 4 );
			pid.Value = id;
			acm.Parameters.Add( pid );

			SqlParameter pday = new SqlParameter( "@day", SqlDbType.Int, 4 );
			pday.Value = day;
			acm.Parameters.Add( pday );

			SqlParameter phour = new SqlParameter( "@hour", SqlDbType.Int, 4 );
			phour.Value = hour;
			acm.Parameters.Add( phour );

			SqlParameter pmin = new SqlParameter( "@min", SqlDbType.Int, 4 );
			pmin.Value = min;
			acm.Parameters.Add( pmin );

			SqlParameter psec = new SqlParameter( "@sec", SqlDbType.Int, 4 );
			psec.Value = sec;
			acm.Parameters.Add( psec );

			SqlParameter pms = new SqlParameter( "@ms", SqlDbType.Int, 4 );
			pms.Value = ms;
			acm.Parameters.Add( pms );

			SqlParameter pperformance_id = new SqlParameter( "@performance_id", SqlDbType.Int, 4 );
			pperformance_id.Value = performanceid;
			acm.Parameters.Add( pperformance_id );
			
			// SQL Paramter for Return code
			SqlParameter pret = new SqlParameter( "RETURN_VALUE", SqlDbType.Int, 4 );
			pret.Direction = ParameterDirection.ReturnValue;
			acm.Parameters.Add( pret );

			// SQL Statement execute
			acm.ExecuteNonQuery();

			// Same success rule as Create: only a status of 1 returns normally.
			if( (int)acm.Parameters["RETURN_VALUE"].Value != 1 )
			{
				acn.Close();
				throw( new ApplicationException() );
			}

			// SQL Connection close
			acn.Close();
		}

		/// <summary>
		/// Returns every row as seven parallel arrays, where index i in each array belongs to the
		/// same row. The caller's previous array references are replaced, not filled.
		/// </summary>
		public void List( ref int[] id, ref int[] day, ref int[] hour, ref int[] min, ref int[] sec, ref int[] ms, ref int[] performanceid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_listScheduler", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Statement execute
			SqlDataReader dr = acm.ExecuteReader();

			// Reader->Array
			ArrayList alid = new ArrayList();
			ArrayList alday = new ArrayList();
			ArrayList alhour = new ArrayList();
			ArrayList almin = new ArrayList();
			ArrayList alsec = new ArrayList();
			ArrayList alms = new ArrayList();
			ArrayList alperformanceid = new ArrayList();

			// Unlike Get, ordinal 0 here is the id, so every other field sits one position later.
			while( dr.Read() == true )
			{
				alid.Add( dr.GetInt32( 0 ) );
				alday.Add( dr.GetInt32( 1 ) );
				alhour.Add( dr.GetInt32( 2 ) );
				almin.Add( dr.GetInt32( 3 ) );
				alsec.Add( dr.GetInt32( 4 ) );
				alms.Add( dr.GetInt32( 5 ) );
				alperformanceid.Add( dr.GetInt32( 6 ) );
			}

			// SQL Connection close
			dr.Close();
			// Closing here is possible because all rows are already buffered in the lists.
			acn.Close();

			// Each row adds once to every list, so all counts are equal. With no rows every array
			// has length 0 rather than null; 3 rows give seven arrays of length 3.
			id = new int[alid.Count];
			day = new int[alday.Count];
			hour = new int[alhour.Count];
			min = new int[almin.Count];
			sec = new int[alsec.Count];
			ms = new int[alms.Count];
			performanceid = new int[alperformanceid.Count];
			for( int i = 0; i < alid.Count; i++ )
			{
				// Unboxes the ints that ArrayList stored as object.
				id[i] = (int) alid[i];
				day[i] = (int) alday[i];
				hour[i] = (int) alhour[i];
				min[i] = (int) almin[i];
				sec[i] = (int) alsec[i];
				ms[i] = (int) alms[i];
				performanceid[i] = (int) alperformanceid[i];
			}
		}

		public void ListWithPerformanceId( int performance_id, ref int[] id, ref int[] day, ref int[] hour, ref int[] min, ref int[] sec, ref int[] ms, ref int[] performanceid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_listSchedulerWithPerformanceId", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Paramters for input
			SqlParameter pperformance_id = new SqlParameter( "@performance_id", SqlDbType.Int, 4 );
			pperformance_id.Value = performance_id;
			acm.Parameters.Add( pperformance_id );

	
			// SQL Statement execute
			SqlDataReader dr = acm.ExecuteReader();

			// Reader->Array
			ArrayList alid = new ArrayList();
			ArrayList alday = new ArrayList();
			ArrayList alhour = new ArrayList();
			ArrayList almin = new ArrayList();
			ArrayList alsec = new ArrayList();
			ArrayList alms = new ArrayList();
			ArrayList alperformanceid = new ArrayList();

			while( dr.Read() == true )
			{
				alid.Add( dr.GetInt32( 0 ) );
				alday.Add( dr.GetInt32( 1 ) );
				alhour.Add( dr.GetInt32( 2 ) );
				almin.Add( dr.GetInt32( 3 ) );
				alsec.Add( dr.GetInt32( 4 ) );
				alms.Add( dr.GetInt32( 5 ) );
				alperformanceid.Add( dr.GetInt32( 6 ) );
			}

			// SQL Connection close
			dr.Close();
			acn.Close();

			id = new int[alid.Count];
			day = new int[alday.Count];
			hour = new int[alhour.Count];
			min = new int[almin.Count];
			sec = new int[alsec.Count];
			ms = new int[alms.Count];
			performanceid = new int[alperformanceid.Count];
			for( int i = 0; i < alid.Count; i++ )
			{
				id[i] = (int) alid[i];
				day[i] = (int) alday[i];
				hour[i] = (int) alhour[i];
				min[i] = (int) almin[i];
				sec[i] = (int) alsec[i];
				ms[i] = (int) alms[i];
				performanceid[i] = (int) alperformanceid[i];
			}
		}

		public void Delete( int id )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_deleteScheduler", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Parameters creation
			SqlParameter pid = new SqlParameter( "@id", SqlDbType.Int, 4 );
			pid.Value = id;
			acm.Parameters.Add( pid );

			// SQL Statement execute
			acm.ExecuteNonQuery();

			// SQL Connection close
			acn.Close();
		}
	}
}
