/*
 * Loads result records for one injector or one run from stored procedures that return alternating
 * result sets: one holding a result's id, name, time and type, then one holding its measurement
 * row. Both methods walk these sets in pairs with a single reader and fill parallel ArrayLists
 * that stay the same length. They then copy the lists into ref arrays whose index i describes one
 * result. Each call opens and closes its own connection, and nothing is kept between calls.
 */
using System;
using System.Collections;
using System.Data.SqlClient; 

namespace DBComm
{
	public sealed class DBResult : CommonDB
	{
		public DBResult()
		{
		}

		/// <summary>
		/// Returns the results for injector_id as fifteen equal-length arrays. For each result it
		/// reads the first row of one set and then the first row of the following set, so any
		/// further rows in either set are skipped. With no results, every array has length zero.
		/// </summary>
		public void ListResultWithInjectorId(int injector_id, ref int[] id, ref string[] name, ref DateTime[] time, ref int[] type, ref int[] number, ref double[] delay, ref double[] minRoll, ref double[] moyRoll, ref double[] maxRoll, ref double[] minRef, ref double[] moyRef, ref double[] maxRef, ref double[] curr, ref double[] value, ref int[] counter)
		{
			using SqlConnection connect = new SqlConnection(connectString);
			connect.Open();
			SqlCommand cmd = new SqlCommand("up_listResultWithInjectorId", connect);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;	
			cmd.Parameters.Add(new SqlParameter("@injector_id", System.Data.SqlDbType.Int));

			cmd.Parameters["@injector_id"].Value = injector_id;

			SqlDataReader rdr;
			rdr = cmd.ExecuteReader();
			ArrayList idList = new ArrayList();
			ArrayList nameList = new ArrayList();
			ArrayList timeList = new ArrayList();
			ArrayList typeList = new ArrayList();
			ArrayList numberList = new ArrayList();
			ArrayList delayList = new ArrayList();
			ArrayList minRollList = new ArrayList();
			ArrayList moyRollList = new ArrayList();
			ArrayList maxRollList = new ArrayList();
			ArrayList minRefList = new ArrayList();
			ArrayList moyRefList = new ArrayList();
			ArrayList maxRefList = new ArrayList();
			ArrayList currList = new ArrayList();
			ArrayList valueList = new ArrayList();
			ArrayList counterList = new ArrayList();

			// The loop ends when the current set has no row: either the sets have run out, or a
			// header set came back empty, in which case any later sets go unread.
			while (rdr.Read()) {
				idList.Add(rdr.GetInt32(0));
				nameList.Add(rdr.GetString(1));
				timeList.Add(rdr.GetDateTime(2));
				typeList.Add(Convert.ToInt32(rdr.GetValue(3)));

				// Moves from the header set to its measurement set, dropping any further header
				// rows.
				rdr.NextResult();

				// The measurement lists get the paired set's row, or zeros when it has none, so the
				// copy loop below finds them as long as idList.
				if (rdr.Read()) {
					numberList.Add(rdr.GetInt32(0));
					delayList.Add(Convert.ToDouble(rdr.GetValue(1)));
					minRollList.Add(Convert.ToDouble(rdr.GetValue(2)));
					moyRollList.Add(Convert.ToDouble(rdr.GetValue(3)));
					maxRollList.Add(Convert.ToDouble(rdr.GetValue(4)));
					minRefList.Add(Convert.ToDouble(rdr.GetValue(5)));
					moyRefList.Add(Convert.ToDouble(rdr.GetValue(6)));
					maxRefList.Add(Convert.ToDouble(rdr.GetValue(7)));
					currList.Add(Convert.ToDouble(rdr.GetValue(8)));
					valueList.Add(Convert.ToDouble(rdr.GetValue(9)));
					counterList.Add(rdr.GetInt32(10));
				}
				else {
					// number and counter get an int 0 and the others a double 0.0 to match the
					// unboxing casts in the copy loop; a boxed int cannot be unboxed as double.
					numberList.Add(0);
					foreach (ArrayList list in new ArrayList[] { delayList, minRollList, moyRollList, maxRollList, minRefList, moyRefList, maxRefList, currList, valueList })
						list.Add(0.0);
					counterList.Add(0);
				}

				// Moves on to the next header set for the loop's Read. With two results: Read gets
				// header 1, NextResult reaches measurements 1, NextResult reaches header 2, and
				// Read gets header 2. After measurements 2 no set remains, so NextResult returns
				// false, Read returns false, and idList.Count is 2.
				rdr.NextResult();

			}
			rdr.Close();

			// Each list received exactly one entry per loop pass, so idList.Count sizes all
			// fifteen arrays, and the casts below match the boxed types added above.
			id = new int[idList.Count];
			name = new string[idList.Count];
			time = new DateTime[idList.Count];
			type = new int[idList.Count];
			number = new int[idList.Count];
			delay = new double[idList.Count];
			minRoll = new double[idList.Count];
			moyRoll = new double[idList.Count];
			maxRoll = new double[idList.Count];
			minRef = new double[idList.Count];
			moyRef = new double[idList.Count];
			maxRef = new double[idList.Count];
			curr = new double[idList.Count];
			value = new double[idList.Count];
			counter = new int[idList.Count];
			for (int i = 0; i < idList.Count; i++) {
				id[i] = (int)idList[i];
				name[i] = (string)nameList[i];
				time[i] = (DateTime)timeList[i];
				type[i] = (int)typeList[i];
				number[i] = (int)numberList[i];
				delay[i] = (double)delayList[i];
				minRoll[i] = (double)minRollList[i];
				moyRoll[i] = (double)moyRollList[i];
				maxRoll[i] = (double)maxRollList[i];
				minRef[i] = (double)minRefList[i];
				moyRef[i] = (double)moyRefList[i];
				maxRef[i] = (double)maxRefList[i];
				curr[i] = (double)currList[i];
				value[i] = (double)valueList[i];
				counter[i] = (int)counterList[i];
			}

			connect.Close();
		}

		/// <summary>
		/// Works like ListResultWithInjectorId, but selects by run_id and also returns each
		/// result's injector id, taken from column 11 of its measurement row, as a sixteenth array.
		/// </summary>
		public void ListResultWithRunId(int run_id, ref int[] id, ref string[] name, ref DateTime[] time, ref int[] type, ref int[] number, ref double[] delay, ref double[] minRoll, ref double[] moyRoll, ref double[] maxRoll, ref double[] minRef, ref double[] moyRef, ref double[] maxRef, ref double[] curr, ref double[] value, ref int[] counter, ref int[] injector_id)
		{
			using SqlConnection connect = new SqlConnection(connectString);
			connect.Open();
			SqlCommand cmd = new SqlCommand("up_listResultWithRunId", connect);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;	
			cmd.Parameters.Add(new SqlParameter("@run_id", System.Data.SqlDbType.Int));

			cmd.Parameters["@run_id"].Value = run_id;

			SqlDataReader rdr;
			rdr = cmd.ExecuteReader();
			ArrayList idList = new ArrayList();
			ArrayList nameList = new ArrayList();
			ArrayList timeList = new ArrayList();
			ArrayList typeList = new ArrayList();
			ArrayList numberList = new ArrayList();
			ArrayList delayList = new ArrayList();
			ArrayList minRollList = new ArrayList();
			ArrayList moyRollList = new ArrayList();
			ArrayList maxRollList = new ArrayList();
			ArrayList minRefList = new ArrayList();
			ArrayList moyRefList = new ArrayList();
			ArrayList maxRefList = new ArrayList();
			ArrayList currList = new ArrayList();
			ArrayList valueList = new ArrayList();
			ArrayList counterList = new ArrayList();
			ArrayList injector_idList = new ArrayList();

			while (rdr.Read()) {
				idList.Add(rdr.GetInt32(0));
				nameList.Add(rdr.GetString(1));
				timeList.Add(rdr.GetDateTime(2));
				typeList.Add(Convert.ToInt32(rdr.GetValue(3)));

				rdr.NextResult();

				if (rdr.Read()) {
					numberList.Add(rdr.GetInt32(0));
					delayList.Add(Convert.ToDouble(rdr.GetValue(1)));
					minRollList.Add(Convert.ToDouble(rdr.GetValue(2)));
					moyRollList.Add(Convert.ToDouble(rdr.GetValue(3)));
					maxRollList.Add(Convert.ToDouble(rdr.GetValue(4)));
					minRefList.Add(Convert.ToDouble(rdr.GetValue(5)));
					moyRefList.Add(Convert.ToDouble(rdr.GetValue(6)));
					maxRefList.Add(Convert.ToDouble(rdr.GetValue(7)));
					currList.Add(Convert.ToDouble(rdr.GetValue(8)));
					valueList.Add(Convert.ToDouble(rdr.GetValue(9)));
					counterList.Add(rdr.GetInt32(10));
					injector_idList.Add(rdr.GetInt32(11));
				}
				else {
					numberList.Add(0);
					foreach (ArrayList list in new ArrayList[] { delayList, minRollList, moyRollList, maxRollList, minRefList, moyRefList, maxRefList, currList, valueList })
						list.Add(0.0);
					counterList.Add(0);
					// The injector id comes only from the measurement row, so a result without one
					// reports injector id 0.
					injector_idList.Add(0);
				}

				rdr.NextResult();

			}
			rdr.Close();

			id = new int[idList.Count];
			name = new string[idList.Count];
			time = new DateTime[idList.Count];
			type = new int[idList.Count];
			number = new int[idList.Count];
			delay = new double[idList.Count];
			minRoll = new double[idList.Count];
			moyRoll = new double[idList.Count];
			maxRoll = new double[idList.Count];
			minRef = new double[idList.Count];
			moyRef = new double[idList.Count];
			maxRef = new double[idList.Count];
			curr = new double[idList.Count];
			value = new double[idList.Count];
			counter = new int[idList.Count];
			injector_id = new int[idList.Count];
			for (int i = 0; i < idList.Count; i++) {
				id[i] = (int)idList[i];
				name[i] = (string)nameList[i];
				time[i] = (DateTime)timeList[i];
				type[i] = (int)typeList[i];
				number[i] = (int)numberList[i];
				delay[i] = (double)delayList[i];
				minRoll[i] = (double)minRollList[i];
				moyRoll[i] = (double)moyRollList[i];
				maxRoll[i] = (double)maxRollList[i];
				minRef[i] = (double)minRefList[i];
				moyRef[i] = (double)moyRefList[i];
				maxRef[i] = (double)maxRefList[i];
				curr[i] = (double)currList[i];
				value[i] = (double)valueList[i];
				counter[i] = (int)counterList[i];
				injector_id[i] = (int)injector_idList[i];
			}

			connect.Close();
		}
	}
}
