/*
 * Maps test records made of name, date, version and language to stored procedures for insert,
 * lookup, update and full listing. Each call opens a connection from the inherited connectString,
 * runs one procedure, and hands results back through ref arguments or new arrays. No state is held
 * between calls. Create and Modify treat a return status of 1 as success and throw
 * ApplicationException otherwise; Get and List do not inspect a status.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;

namespace DBComm
{
	public sealed class DBTest : CommonDB
	{
		public DBTest()
		{
		}

		public void Create( ref int id, ref string name, ref DateTime date, ref int version, ref string language )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_addTest", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Parameters creation
			SqlParameter pname = new SqlParameter( "@name", SqlDbType.VarChar, 50 );
			pname.Value = name;
			acm.Parameters.Add( pname );

			SqlParameter pdate = new SqlParameter( "@date", SqlDbType.DateTime );
			pdate.Value = date;
			acm.Parameters.Add( pdate );

			SqlParameter pversion = new SqlParameter( "@version", SqlDbType.Int, 4 );
			pversion.Value = version;
			acm.Parameters.Add( pversion );

			SqlParameter planguage = new SqlParameter( "@language", SqlDbType.VarChar, 10 );
			planguage.Value = language;
			acm.Parameters.Add( planguage );

			SqlParameter ptest_id = new SqlParameter( "@test_id", SqlDbType.Int, 4 );
			ptest_id.Direction = ParameterDirection.Output;
			acm.Parameters.Add( ptest_id );
			
			// SQL Paramter for Return code
			SqlParameter pret = new SqlParameter( "RETURN_VALUE", SqlDbType.Int, 4 );
			pret.Direction = ParameterDirection.ReturnValue;
			acm.Parameters.Add( pret );

			// SQL Statement execute
			acm.ExecuteNonQuery();

			// A status other than 1 throws before the output key is read, leaving id unchanged.
			if( (int)acm.Parameters["RETURN_VALUE"].Value != 1 )
			{
				acn.Close();
				throw( new ApplicationException() );
			}

			id = (int) ptest_id.Value;

			// SQL Connection close
			acn.Close();
		}

		public void Get( ref int id, ref string name, ref DateTime date, ref int version, ref string language )
		{

			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_getTest", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Paramters for input
			SqlParameter ptest_id = new SqlParameter( "@test_id", SqlDbType.Int, 4 );
			ptest_id.Value = id;
			acm.Parameters.Add( ptest_id );

			// SQL Statement execute
			SqlDataReader dr = acm.ExecuteReader();

			// Results
			if( dr.Read() == true )
			{
				// The columns must be non-NULL and in this order: name, date, version, language.
				name = dr.GetString( 0 );
				date = dr.GetDateTime( 1 );
				version = dr.GetInt32( 2 );
				language = dr.GetString( 3 );
			}

			// SQL Connection close
			dr.Close();
			acn.Close();
		}

		/// <summary>
		/// Updates all four fields for the given id; no ref argument is modified.
		/// </summary>
		public void Modify( ref int id, ref string name, ref DateTime date, ref int version, ref string language )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_modifyTest", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Parameters creation
			SqlParameter ptest_id = new SqlParameter( "@id", SqlDbType.Int, 4 );
			ptest_id.Value = id;
			acm.Parameters.Add( ptest_id );

			SqlParameter pname = new SqlParameter( "@name", SqlDbType.VarChar, 50 );
			pname.Value = name;
			acm.Parameters.Add( pname );

			SqlParameter pdate = new SqlParameter( "@date", SqlDbType.DateTime );
			pdate.Value = date;
			acm.Parameters.Add( pdate );

			SqlParameter pversion = new SqlParameter( "@version", SqlDbType.Int, 4 );
			pversion.Value = version;
			acm.Parameters.Add( pversion );

			SqlParameter planguage = new SqlParameter( "@language", SqlDbType.VarChar, 10 );
			planguage.Value = language;
			acm.Parameters.Add( planguage );
			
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
		/// Builds five parallel arrays from every row. Ordinal 0 is the id, so name starts at
		/// ordinal 1, unlike in Get.
		/// </summary>
		public void List( ref int[] id, ref string[] name, ref DateTime[] date, ref int[] version, ref string[] language )
		{
			// SQL Connection
			using SqlConnection acn = new SqlConnection( connectString );
			acn.Open();

			// SQL Command creation
			SqlCommand acm = new SqlCommand( "up_listTest", acn );
			acm.CommandType = CommandType.StoredProcedure;

			// SQL Statement execute
			SqlDataReader dr = acm.ExecuteReader();

			// Reader->Array
			ArrayList alId = new ArrayList();
			ArrayList alName = new ArrayList();
			ArrayList alDate = new ArrayList();
			ArrayList alVersion = new ArrayList();
			ArrayList alLanguage = new ArrayList();

			while( dr.Read() == true )
			{
				alId.Add( dr.GetInt32( 0 ) );
				alName.Add( dr.GetString( 1 ) );
				alDate.Add( dr.GetDateTime( 2 ) );
				alVersion.Add( dr.GetInt32( 3 ) );
				alLanguage.Add( dr.GetString( 4 ) );
			}

			// SQL Connection close
			dr.Close();
			acn.Close();

			// With zero rows each array is empty. The lengths always match because every row adds
			// once to each list.
			id = new int[alId.Count];
			name = new string[alName.Count];
			date = new DateTime[alDate.Count];
			version = new int[alVersion.Count];
			language = new string[alLanguage.Count];
			for( int i = 0; i < alId.Count; i++ )
			{
				id[i] = (int) alId[i];
				// Casts back from object, since ArrayList holds the strings and the boxed DateTime
				// and int values as object.
				name[i] = (string) alName[i];
				date[i] = (DateTime) alDate[i];
				version[i] = (int) alVersion[i];
				language[i] = (string) alLanguage[i];
			}
		}
	}
}
