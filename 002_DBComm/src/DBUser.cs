/*
 * Stores user rows that pair a vuid with an injector id, through stored procedures for insert,
 * lookup, update, full listing, listing filtered by injector, and delete. Every method opens and
 * disposes its own connection from the inherited connectString and carries no state, so calls are
 * independent. Insert and update require a return status of 1 and otherwise throw
 * ApplicationException; the other methods do not check a status. Lists come back as parallel
 * arrays indexed by row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace DBComm
{
	public sealed class DBUser : CommonDB
	{
		public DBUser()
		{
		}

		public void Create( ref int id, ref int vuid, ref int injectorid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_addUser", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Parameters creation
			SqlParameter pvuid = new SqlParameter( "@vuid", SqlDbType.Int, 4 );
			pvuid.Value = vuid;
			acm.Parameters.Add( pvuid );

			SqlParameter pinjectorid = new SqlParameter( "@injector_id", SqlDbType.Int, 4 );
			pinjectorid.Value = injectorid;
			acm.Parameters.Add( pinjectorid );

			SqlParameter pid = new SqlParameter( "@id", SqlDbType.Int, 4 );
			pid.Direction = ParameterDirection.Output;
			acm.Parameters.Add( pid );
			
			// SQL Paramter for Return code
			SqlParameter pret = new SqlParameter( "RETURN_VALUE", SqlDbType.Int, 4 );
			pret.Direction = ParameterDirection.ReturnValue;
			acm.Parameters.Add( pret );

			// SQL Statement execute
			acm.ExecuteNonQuery();

			// For example, a status of 0 closes the connection and throws, so pid.Value is never
			// read and id is left as passed.
			if( (int)acm.Parameters["RETURN_VALUE"].Value != 1 )
			{
				acn.Close();
				throw( new ApplicationException() );
			}

			id = (int) pid.Value;

			// SQL Connection close
			acn.Close();
		}

		/// <summary>
		/// Reads vuid and injectorid for id from the first returned row. With no row they keep
		/// their incoming values and no exception is raised.
		/// </summary>
		public void Get( ref int id, ref int vuid, ref int injectorid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_getUser", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Paramters for input
			SqlParameter pid = new SqlParameter( "@id", SqlDbType.Int, 4 );
			pid.Value = id;
			acm.Parameters.Add( pid );

			// SQL Statement execute
			SqlDataReader dr = acm.ExecuteReader();

			// Results
			if( dr.Read() == true )
			{
				// Ordinal 0 is vuid here because the id is not part of this result set.
				vuid = dr.GetInt32( 0 );
				injectorid = dr.GetInt32( 1 );

			}

			// SQL Connection close
			dr.Close();
			acn.Close();
		}

		/// <summary>
		/// Rewrites vuid and injectorid for the given id; the ref arguments are left as passed.
		/// </summary>
		public void Modify( ref int id, ref int vuid, ref int injectorid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_modifyUser", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Parameters creation
			SqlParameter pid = new SqlParameter( "@id", SqlDbType.Int, 4 );
			pid.Value = id;
			acm.Parameters.Add( pid );

			SqlParameter pvuid = new SqlParameter( "@vuid", SqlDbType.Int, 4 );
			pvuid.Value = vuid;
			acm.Parameters.Add( pvuid );

			SqlParameter pinjectorid = new SqlParameter( "@injector_id", SqlDbType.Int, 4 );
			pinjectorid.Value = injectorid;
			acm.Parameters.Add( pinjectorid );
			
			// SQL Paramter for Return code
			SqlParameter pret = new SqlParameter( "RETURN_VALUE", SqlDbType.Int, 4 );
			pret.Direction = ParameterDirection.ReturnValue;
			acm.Parameters.Add( pret );

			// SQL Statement execute
			acm.ExecuteNonQuery();

			if( (int)acm.Parameters["RETURN_VALUE"].Value != 1 )
			{
				acn.Close();
				throw( new ApplicationException() );
			}

			// SQL Connection close
			acn.Close();
		}

		/// <summary>
		/// Returns three parallel arrays, one element per row, in the order the procedure returns
		/// them. Ordinal 0 here is the id.
		/// </summary>
		public void List( ref int[] id, ref int[] vuid, ref int[] injectorid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_listUser", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Statement execute
			SqlDataReader dr = acm.ExecuteReader();

			// Reader->Array
			ArrayList alid = new ArrayList();
			ArrayList alvuid = new ArrayList();
			ArrayList alinjectorid = new ArrayList();

			while( dr.Read() == true )
			{
				alid.Add( dr.GetInt32( 0 ) );
				alvuid.Add( dr.GetInt32( 1 ) );
				alinjectorid.Add( dr.GetInt32( 2 ) );
			}

			// SQL Connection close
			dr.Close();
			acn.Close();

			// Zero rows give three empty arrays. With 2 rows, id[1], vuid[1] and injectorid[1]
			// together describe the second row.
			id = new int[alid.Count];
			vuid = new int[alvuid.Count];
			injectorid = new int[alinjectorid.Count];
			for( int i = 0; i < alid.Count; i++ )
			{
				id[i] = (int) alid[i];
				vuid[i] = (int) alvuid[i];
				injectorid[i] = (int) alinjectorid[i];
			}
		}

		public void ListWithInjectorId( int injector_id,  ref int[] id, ref int[] vuid, ref int[] injectorid )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_listUserWithInjectorId", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Paramter for injector_id
			SqlParameter pinjector_id = new SqlParameter( "@injector_id", SqlDbType.Int, 4 );
			pinjector_id.Value = injector_id;
			acm.Parameters.Add( pinjector_id );

			// SQL Statement execute
			SqlDataReader dr = acm.ExecuteReader();

			// Reader->Array
			ArrayList alid = new ArrayList();
			ArrayList alvuid = new ArrayList();
			ArrayList alinjectorid = new ArrayList();

			while( dr.Read() == true )
			{
				alid.Add( dr.GetInt32( 0 ) );
				alvuid.Add( dr.GetInt32( 1 ) );
				alinjectorid.Add( dr.GetInt32( 2 ) );
			}

			// SQL Connection close
			dr.Close();
			acn.Close();

			id = new int[alid.Count];
			vuid = new int[alvuid.Count];
			injectorid = new int[alinjectorid.Count];
			for( int i = 0; i < alid.Count; i++ )
			{
				id[i] = (int) alid[i];
				vuid[i] = (int) alvuid[i];
				injectorid[i] = (int) alinjectorid[i];
			}
		}

		public void Delete( int id )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_deleteUser", acn );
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
