/*
 * Writes controller output events to the database, one stored procedure call per event. Each
 * public method opens its own connection from the inherited connection string and binds the inputs
 * every event shares: user id, injector id, a type code, name and time. It then adds its own extra
 * inputs, runs the procedure and closes the connection. New-user and delete-user events both go
 * through up_addResult, while errors, timers, performance figures and alarms each have their own
 * procedure. A procedure return code other than 1 becomes an ApplicationException, and no state is
 * kept between calls, so the methods can be called in any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DBComm
{

	/// <summary>
	/// The only fields are the type-code constants, so an instance adds nothing beyond what
	/// CommonDB supplies, and one instance can serve any number of writes.
	/// </summary>
	public sealed class DBResultOutput : CommonDB
	{

		/// <summary>
		/// New user action type
		/// </summary>
		private const int TYPE_NEW_USER = 1;
		/// <summary>
		/// Delete user action type
		/// </summary>
		private const int TYPE_DELETE_USER = 2;
		/// <summary>
		/// Error detected
		/// </summary>
		private const int TYPE_ERROR = 3;
		/// <summary>
		/// Timer controller
		/// </summary>
		private const int TYPE_TIMER = 4;
		/// <summary>
		/// Performance output
		/// </summary>
		private const int TYPE_PERF = 5;
		/// <summary>
		/// Alarm executed
		/// </summary>
		private const int TYPE_ALARM = 6;

		/// <summary>
		/// Constructor
		/// </summary>
		public DBResultOutput() 
		{
		}
		
		/// <summary>
		/// Add a new user created
		/// </summary>
		/// <param name="userId">User id</param>
		/// <param name="time">current time</param>
		/// <param name="status">user status</param>
		/// <param name="injId">Injector id</param>
		public void AddNewUser(int userId, DateTime time, int status, int injId)
		{
			using SqlConnection connection = new SqlConnection(connectString);
			// Each call opens a fresh connection from the connectString inherited from CommonDB.
			// The using declaration disposes it when the method exits, whether it returns normally
			// or throws.
			connection.Open();
			// Setting CommandType to StoredProcedure makes the text a procedure name, so the
			// parameters are bound to the procedure's own parameters by name and must match those
			// names.
			SqlCommand commandre = new SqlCommand("up_addResult", connection);
			commandre.CommandType = CommandType.StoredProcedure;
			// The sizes given here are byte widths: 4 for Int and 1 for TinyInt.
			SqlParameter p1re = new SqlParameter("@user_id", SqlDbType.Int, 4);
			p1re.Value = userId;
			commandre.Parameters.Add(p1re);
			SqlParameter p7re = new SqlParameter("@injector_id", SqlDbType.Int, 4);
			p7re.Value = injId;
			commandre.Parameters.Add(p7re);
			// The @type code is the only input that separates a new-user row (1) from a
			// delete-user row (2), since both go through up_addResult with the same parameter
			// list.
			SqlParameter p2re = new SqlParameter("@type", SqlDbType.TinyInt, 1);
			p2re.Value = TYPE_NEW_USER;
			commandre.Parameters.Add(p2re);
			SqlParameter p3re = new SqlParameter("@name", SqlDbType.NVarChar, 50);
			// New-user rows carry no text, so @name is still sent, as an empty string.
			p3re.Value = String.Empty;
			commandre.Parameters.Add(p3re);
			SqlParameter p4re = new SqlParameter("@time", SqlDbType.DateTime);
			p4re.Value = time;
			commandre.Parameters.Add(p4re);
			// Return value
			SqlParameter p5re = new SqlParameter("@result_id", SqlDbType.Int, 4);
			p5re.Direction = ParameterDirection.Output;
			commandre.Parameters.Add(p5re);
			// Retcode
			SqlParameter p6re = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			// This parameter receives the procedure's RETURN value, not a row count, and it is
			// filled only once ExecuteNonQuery has finished.
			p6re.Direction = ParameterDirection.ReturnValue;
			commandre.Parameters.Add(p6re);
			// Execute
			commandre.ExecuteNonQuery();
			// Success means a return code of exactly 1; any other code, including 0, counts as a
			// failure.
			if ( (int) commandre.Parameters["RETURN_VALUE"].Value != 1 )
			{
				// The connection is closed before the throw; one raised by Open or ExecuteNonQuery
				// itself closes it through its using.
				connection.Close();
				// The exception carries no message, so the caller cannot tell which return code
				// was seen.
				throw new ApplicationException();
			}
			connection.Close();
		}
		
		/// <summary>
		/// Add a new result controller output for delete user
		/// </summary>
		/// <param name="userId">User id</param>
		/// <param name="time">current time</param>
		/// <param name="status">user status</param>
		/// <param name="injId">Injector id</param>
		public void AddDeleteUser(int userId, DateTime time, int status, int injId)
		{
			using SqlConnection connection = new SqlConnection(connectString);
			// Apart from the type code, this body repeats AddNewUser step for step.
			connection.Open();
			SqlCommand commandre = new SqlCommand("up_addResult", connection);
			commandre.CommandType = CommandType.StoredProcedure;
			SqlParameter p1re = new SqlParameter("@user_id", SqlDbType.Int, 4);
			p1re.Value = userId;
			commandre.Parameters.Add(p1re);
			SqlParameter p7re = new SqlParameter("@injector_id", SqlDbType.Int, 4);
			p7re.Value = injId;
			commandre.Parameters.Add(p7re);
			SqlParameter p2re = new SqlParameter("@type", SqlDbType.TinyInt, 1);
			// Type code 2 marks a delete; AddNewUser and this method must both keep to the
			// parameter list that up_addResult expects, because they share it.
			p2re.Value = TYPE_DELETE_USER;
			commandre.Parameters.Add(p2re);
			SqlParameter p3re = new SqlParameter("@name", SqlDbType.NVarChar, 50);
			p3re.Value = String.Empty;
			commandre.Parameters.Add(p3re);
			SqlParameter p4re = new SqlParameter("@time", SqlDbType.DateTime);
			p4re.Value = time;
			commandre.Parameters.Add(p4re);
			// Return value
			SqlParameter p5re = new SqlParameter("@result_id", SqlDbType.Int, 4);
			p5re.Direction = ParameterDirection.Output;
			commandre.Parameters.Add(p5re);
			// Retcode
			SqlParameter p6re = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			p6re.Direction = ParameterDirection.ReturnValue;
			commandre.Parameters.Add(p6re);
			// Execute
			commandre.ExecuteNonQuery();
			if ( (int) commandre.Parameters["RETURN_VALUE"].Value != 1 )
			{
				connection.Close();
				throw new ApplicationException();
			}
			connection.Close();
		}

		/// <summary>
		/// Add a new result controller output for error
		/// </summary>
		/// <param name="name">Error message</param>
		/// <param name="number">ID message</param>
		/// <param name="userId">User id</param>
		/// <param name="time">current time</param>
		/// <param name="injId">Injector id</param>
		public void AddError(string name, int number, int userId, DateTime time, int injId) {
			using SqlConnection connection = new SqlConnection(connectString);
			connection.Open();
			// Errors go to up_addError, which takes the common parameters plus @number.
			SqlCommand commandre = new SqlCommand("up_addError", connection);
			commandre.CommandType = CommandType.StoredProcedure;
			SqlParameter p1re = new SqlParameter("@user_id", SqlDbType.Int, 4);
			p1re.Value = userId;
			commandre.Parameters.Add(p1re);
			SqlParameter p7re = new SqlParameter("@injector_id", SqlDbType.Int, 4);
			p7re.Value = injId;
			commandre.Parameters.Add(p7re);
			SqlParameter p2re = new SqlParameter("@type", SqlDbType.TinyInt, 1);
			p2re.Value = TYPE_ERROR;
			commandre.Parameters.Add(p2re);
			SqlParameter p3re = new SqlParameter("@name", SqlDbType.NVarChar, 50);
			// The error text travels in @name, declared 50 characters wide.
			p3re.Value = name;
			commandre.Parameters.Add(p3re);
			SqlParameter p4re = new SqlParameter("@time", SqlDbType.DateTime);
			p4re.Value = time;
			commandre.Parameters.Add(p4re);
			// Parameter number
			SqlParameter p8re = new SqlParameter("@number", SqlDbType.Int, 4);
			// number, the message id, is passed through unchanged.
			p8re.Value = number;
			commandre.Parameters.Add(p8re);

			// Return value
			SqlParameter p5re = new SqlParameter("@result_id", SqlDbType.Int, 4);
			p5re.Direction = ParameterDirection.Output;
			commandre.Parameters.Add(p5re);
			// Retcode
			SqlParameter p6re = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			p6re.Direction = ParameterDirection.ReturnValue;
			commandre.Parameters.Add(p6re);
			// Execute
			commandre.ExecuteNonQuery();
			if ( (int) commandre.Parameters["RETURN_VALUE"].Value != 1 )
			{
				connection.Close();
				throw new ApplicationException();
			}
			connection.Close();
		}

		/// <summary>
		/// Add a new result controller output for timer
		/// </summary>
		/// <param name="name">Timer message</param>
		/// <param name="delay">Delay of timer</param>
		/// <param name="userId">User id</param>
		/// <param name="time">current time</param>
		/// <param name="injId">Injector id</param>
		public void AddTimer(string name, TimeSpan delay, int userId, DateTime time, int injId) {
			using SqlConnection connection = new SqlConnection(connectString);
			connection.Open();
			// Timers go to up_addTimer, which takes the common parameters plus @delay.
			SqlCommand commandre = new SqlCommand("up_addTimer", connection);
			commandre.CommandType = CommandType.StoredProcedure;
			SqlParameter p1re = new SqlParameter("@user_id", SqlDbType.Int, 4);
			p1re.Value = userId;
			commandre.Parameters.Add(p1re);
			SqlParameter p7re = new SqlParameter("@injector_id", SqlDbType.Int, 4);
			p7re.Value = injId;
			commandre.Parameters.Add(p7re);
			SqlParameter p2re = new SqlParameter("@type", SqlDbType.TinyInt, 1);
			p2re.Value = TYPE_TIMER;
			commandre.Parameters.Add(p2re);
			SqlParameter p3re = new SqlParameter("@name", SqlDbType.NVarChar, 50);
			// The timer message uses the same 50-character @name slot as the error text.
			p3re.Value = name;
			commandre.Parameters.Add(p3re);
			SqlParameter p4re = new SqlParameter("@time", SqlDbType.DateTime);
			p4re.Value = time;
			commandre.Parameters.Add(p4re);
			// Parameter delay
			SqlParameter p8re = new SqlParameter("@delay", SqlDbType.Float);
			// The delay is sent as a float count of milliseconds. For example, a TimeSpan of 1.5
			// seconds is sent as 1500.0, and fractions of a millisecond are kept.
			p8re.Value = delay.TotalMilliseconds;
			commandre.Parameters.Add(p8re);

			// Return value
			SqlParameter p5re = new SqlParameter("@result_id", SqlDbType.Int, 4);
			p5re.Direction = ParameterDirection.Output;
			commandre.Parameters.Add(p5re);
			// Retcode
			SqlParameter p6re = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			p6re.Direction = ParameterDirection.ReturnValue;
			commandre.Parameters.Add(p6re);
			// Execute
			commandre.ExecuteNonQuery();
			if ( (int) commandre.Parameters["RETURN_VALUE"].Value != 1 )
			{
				connection.Close();
				throw new ApplicationException();
			}
			connection.Close();
		}

		/// <summary>
		/// Add Performance result
		/// </summary>
		public void AddPerf(string name, double minRef, double moyRef, double maxRef, double minRoll, double moyRoll, double maxRoll, double curr, DateTime time, int injId)
		{
			using SqlConnection connection = new SqlConnection(connectString);
			connection.Open();
			// Stored procedure to execute
			SqlCommand commandre = new SqlCommand("up_addPerf", connection);
			commandre.CommandType = CommandType.StoredProcedure;
			SqlParameter p1re = new SqlParameter("@user_id", SqlDbType.Int, 4);
			// This method takes no user argument, so @user_id is fixed at -1.
			p1re.Value = -1;
			commandre.Parameters.Add(p1re);
			SqlParameter p7re = new SqlParameter("@injector_id", SqlDbType.Int, 4);
			p7re.Value = injId;
			commandre.Parameters.Add(p7re);
			SqlParameter p2re = new SqlParameter("@type", SqlDbType.TinyInt, 1);
			p2re.Value = TYPE_PERF;
			commandre.Parameters.Add(p2re);
			SqlParameter p3re = new SqlParameter("@name", SqlDbType.NVarChar, 50);
			p3re.Value = name;
			commandre.Parameters.Add(p3re);
			SqlParameter p4re = new SqlParameter("@time", SqlDbType.DateTime);
			p4re.Value = time;
			commandre.Parameters.Add(p4re);
			// Parameters
			SqlParameter p9re = new SqlParameter("@minRef", SqlDbType.Float);
			p9re.Value = minRef;
			commandre.Parameters.Add(p9re);
			SqlParameter p10re = new SqlParameter("@moyRef", SqlDbType.Float);
			p10re.Value = moyRef;
			commandre.Parameters.Add(p10re);
			SqlParameter p11re = new SqlParameter("@maxRef", SqlDbType.Float);
			p11re.Value = maxRef;
			commandre.Parameters.Add(p11re);
			SqlParameter p12re = new SqlParameter("@minRoll", SqlDbType.Float);
			p12re.Value = minRoll;
			commandre.Parameters.Add(p12re);
			SqlParameter p13re = new SqlParameter("@moyRoll", SqlDbType.Float);
			p13re.Value = moyRoll;
			commandre.Parameters.Add(p13re);
			SqlParameter p14re = new SqlParameter("@maxRoll", SqlDbType.Float);
			p14re.Value = maxRoll;
			commandre.Parameters.Add(p14re);
			SqlParameter p15re = new SqlParameter("@curr", SqlDbType.Float);
			p15re.Value = curr;
			commandre.Parameters.Add(p15re);

			// Return value
			SqlParameter p5re = new SqlParameter("@result_id", SqlDbType.Int, 4);
			p5re.Direction = ParameterDirection.Output;
			commandre.Parameters.Add(p5re);
			// Retcode
			SqlParameter p6re = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			p6re.Direction = ParameterDirection.ReturnValue;
			commandre.Parameters.Add(p6re);
			// Execute
			commandre.ExecuteNonQuery();
			// The same return-code rule applies here: only 1 is success.
			if ( (int) commandre.Parameters["RETURN_VALUE"].Value != 1 )
			{
				connection.Close();
				throw new ApplicationException();
			}
			connection.Close();
		}

		/// <summary>
		/// Add alarm message result
		/// </summary>
		/// <param name="name">Alarm name</param>
		/// <param name="type">Alarm type</param>
		/// <param name="op">Op type</param>
		/// <param name="threshold">Alarm threshold</param>
		/// <param name="val">Alarm value</param>
		/// <param name="time">Alarm time</param>
		/// <param name="injId">Injector Id</param>
		public void AddAlarm(string name, int id, int type, int op, double threshold, double val, DateTime time, int injId )
		{
			using SqlConnection connection = new SqlConnection(connectString);
				connection.Open();
			// Stored procedure to execute
			SqlCommand commandre = new SqlCommand("up_addAlarm", connection);
			commandre.CommandType = CommandType.StoredProcedure;
			SqlParameter p1re = new SqlParameter("@user_id", SqlDbType.Int, 4);
			// As in AddPerf, there is no user argument, so @user_id is -1.
			p1re.Value = -1;
			commandre.Parameters.Add(p1re);
			SqlParameter p7re = new SqlParameter("@injector_id", SqlDbType.Int, 4);
			p7re.Value = injId;
			commandre.Parameters.Add(p7re);
			SqlParameter p2re = new SqlParameter("@type", SqlDbType.TinyInt, 1);
			p2re.Value = TYPE_ALARM;
			commandre.Parameters.Add(p2re);
			SqlParameter p3re = new SqlParameter("@name", SqlDbType.NVarChar, 50);
			p3re.Value = name;
			commandre.Parameters.Add(p3re);
			SqlParameter p4re = new SqlParameter("@time", SqlDbType.DateTime);
			p4re.Value = time;
			commandre.Parameters.Add(p4re);
			// Parameters
			SqlParameter p8re = new SqlParameter("@valType", SqlDbType.TinyInt, 1);
			// type and op are sent as TinyInt, so their values must lie in 0 to 255.
			p8re.Value = type;
			commandre.Parameters.Add(p8re);
			SqlParameter p9re = new SqlParameter("@opType", SqlDbType.TinyInt, 1);
			p9re.Value = op;
			commandre.Parameters.Add(p9re);
			SqlParameter p10re = new SqlParameter("@threshold", SqlDbType.Float);
			p10re.Value = threshold;
			commandre.Parameters.Add(p10re);
			// threshold and val are bound as floats in that order, @threshold then @value.
			SqlParameter p11re = new SqlParameter("@value", SqlDbType.Float);
			p11re.Value = val;
			commandre.Parameters.Add(p11re);
			SqlParameter p12re = new SqlParameter("@counter", SqlDbType.Int, 4);
			// The id argument is bound to @counter, not to @user_id or @result_id.
			p12re.Value = id;
			commandre.Parameters.Add(p12re);
			// Return value
			SqlParameter p5re = new SqlParameter("@result_id", SqlDbType.Int, 4);
			p5re.Direction = ParameterDirection.Output;
			commandre.Parameters.Add(p5re);
			// Retcode
			SqlParameter p6re = new SqlParameter("RETURN_VALUE", SqlDbType.Int, 4);
			p6re.Direction = ParameterDirection.ReturnValue;
			commandre.Parameters.Add(p6re);
			// Execute
			commandre.ExecuteNonQuery();
			if ( (int) commandre.Parameters["RETURN_VALUE"].Value != 1 )
			{
				connection.Close();
				throw new ApplicationException();
			}
			connection.Close();
		}
	}
}
