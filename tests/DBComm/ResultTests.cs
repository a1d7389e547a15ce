/*
 * Rows written through DBResultOutput must come back with the same fields and order when read by
 * injector, by run and through the static DBData readers. Each test first builds a test, a run and
 * an injector with NewInjector, then writes results against that injector id. Reads therefore
 * select only this test's own rows, even when the shared database holds rows from other tests. The
 * Database collection keeps these tests from running in parallel with other tests in that
 * collection.
 */
using System;
using DBComm;
using Xunit;

namespace Tests.DBComm
{
    /// <summary>Results written by DBResultOutput, read back through DBResult and DBData.</summary>
    [Collection("Database")]
    public class ResultTests
    {
        /// <summary>
        /// Fixed base time with zero seconds; every result time is an offset from it, so assertions
        /// can compare exact DateTime values.
        /// </summary>
        static readonly DateTime T = new DateTime(2024, 5, 6, 7, 8, 0);

        /// <summary>A test, a run of it and an injector of that run; returns the injector id.</summary>
        static int NewInjector(string testName, out int test, out int run)
        {
            // Both out parameters are unassigned on entry and must be given a value before they
            // can be passed by ref to the Create calls, which fill in the new ids.
            test = 0; run = 0;
            // Every Create argument is passed by ref, so even constant values need a local
            // variable; url and port serve as both address pairs of the run.
            int version = 1, injector = 0, port = 80, delay = 0; string lang = "C#", url = "http://h", script = "", vars = "";
            DateTime date = T;
            Db.Open<DBTest>().Create(ref test, ref testName, ref date, ref version, ref lang);
            // The run refers to the test id filled in just above, and the injector refers to the
            // run id, so the three creates must stay in this order.
            Db.Open<DBRun>().Create(ref run, ref test, ref date, ref url, ref port, ref url, ref port);
            Db.Open<DBInjector>().Create(ref injector, ref url, ref port, ref run, ref script, ref vars, ref delay);
            return injector;
        }

        [Fact]
        public void AddedResultsAreListedByInjectorAndByRun()
        {
            int test, run, inj = NewInjector("results", out test, out run);
            DBResultOutput o = Db.Open<DBResultOutput>();
            // The six writes follow one user's life; the type codes asserted below (1, 3, 4, 5, 6,
            // 2) follow this call order, giving new user 1, error 3, timer 4, perf 5, alarm 6 and
            // delete user 2.
            o.AddNewUser(3, T, 0, inj);
            o.AddError("not found", 404, 3, T.AddSeconds(1), inj);
            o.AddTimer("home", TimeSpan.FromMilliseconds(250), 3, T.AddSeconds(2), inj);
            o.AddPerf("cpu", 1, 2, 3, 4, 5, 6, 7, T.AddSeconds(3), inj);
            o.AddAlarm("hot", 9, 1, 2, 80, 95, T.AddSeconds(4), inj);
            o.AddDeleteUser(3, T.AddSeconds(5), 0, inj);

            // Each array starts null and is filled by ref with one entry per row; all arrays are
            // parallel, so index 2 is the timer row in every one of them.
            int[] id = null, type = null, number = null, counter = null, injector = null; string[] name = null; DateTime[] time = null;
            double[] delay = null, minRoll = null, moyRoll = null, maxRoll = null, minRef = null, moyRef = null, maxRef = null, curr = null, value = null;
            DBResult r = Db.Open<DBResult>();
            r.ListResultWithInjectorId(inj, ref id, ref name, ref time, ref type, ref number, ref delay, ref minRoll, ref moyRoll,
                ref maxRoll, ref minRef, ref moyRef, ref maxRef, ref curr, ref value, ref counter);
            Assert.Equal(new[] { 1, 3, 4, 5, 6, 2 }, type);
            // User rows carry an empty name; only error, timer, perf and alarm rows keep the name
            // given on write.
            Assert.Equal(new[] { "", "not found", "home", "cpu", "hot", "" }, name);
            Assert.Equal(T.AddSeconds(5), time[5]);
            Assert.Equal(404, number[1]);
            // The 250 ms TimeSpan comes back as the number 250, so timer delays are read in
            // milliseconds.
            Assert.Equal(250, delay[2]);
            // AddPerf's arguments 1 to 7 land in minRef, moyRef, maxRef, minRoll, moyRoll, maxRoll
            // and curr, in that order.
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6, 7 }, new[] { minRef[3], moyRef[3], maxRef[3], minRoll[3], moyRoll[3], maxRoll[3], curr[3] });
            // For AddAlarm("hot", 9, 1, 2, 80, 95, ...), the sixth argument, 95, is read back as
            // value and the second, 9, as counter.
            Assert.Equal(95, value[4]);
            Assert.Equal(9, counter[4]);

            // Keeps the ids from the injector query, because the run query below overwrites id by
            // ref.
            int[] byInjector = id;
            r.ListResultWithRunId(run, ref id, ref name, ref time, ref type, ref number, ref delay, ref minRoll, ref moyRoll,
                ref maxRoll, ref minRef, ref moyRef, ref maxRef, ref curr, ref value, ref counter, ref injector);
            // The run has a single injector, so both queries return the same rows in the same
            // order.
            Assert.Equal(byInjector, id);
            Assert.Equal(new[] { 1, 3, 4, 5, 6, 2 }, type);
            Assert.Equal(new[] { inj, inj, inj, inj, inj, inj }, injector);
            Assert.Equal(250, delay[2]);
            Assert.Equal(9, counter[4]);
        }

        [Fact]
        public void DataReadersGiveTheRunsResults()
        {
            int test, run, inj = NewInjector("data", out test, out run);
            DBResultOutput o = Db.Open<DBResultOutput>();
            // Two users, each with two timers; user 2 also meets an error. One performance row.
            for (int u = 1; u <= 2; u++)
            {
                // User u starts at T+10u seconds and is deleted 3 seconds later, so user 1 spans
                // T+10..T+13 and user 2 spans T+20..T+23.
                DateTime start = T.AddSeconds(10 * u);
                o.AddNewUser(u, start, 0, inj);
                // Delays are 100u and 100u+50 ms: 100 and 150 for user 1, 200 and 250 for user 2.
                o.AddTimer("login", TimeSpan.FromMilliseconds(100 * u), u, start.AddSeconds(1), inj);
                o.AddTimer("search", TimeSpan.FromMilliseconds(100 * u + 50), u, start.AddSeconds(2), inj);
                o.AddDeleteUser(u, start.AddSeconds(3), 0, inj);
            }
            // The error at T+22 belongs to user 2 and falls inside that user's window.
            o.AddError("timeout", 7, 2, T.AddSeconds(22), inj);
            o.AddPerf("cpu", 1, 2, 3, 4, 5, 6, 7, T.AddSeconds(30), inj);
            // DBData is static and reads its connection string from this field, so it must be set
            // before any of its readers run.
            DBData.connectString = Db.Cnx;

            string[] names = null; DateTime[] times = null; int[] ids = null, testids = null;
            // GetRun lists every run in the database, including runs from other tests, so this run
            // is found by its id.
            DBData.GetRun(ref names, ref times, ref ids, ref testids);
            int i = Array.IndexOf(ids, run);
            Assert.Equal(new object[] { "data", T, test }, new object[] { names[i], times[i], testids[i] });

            int[] types = null;
            DBData.GetUsersTime(run, ref times, ref types);
            // Type 1 is a user start and type 2 a user end, ordered by time: T+10, T+13, T+20,
            // T+23.
            Assert.Equal(new[] { 1, 2, 1, 2 }, types);
            Assert.Equal(new[] { T.AddSeconds(10), T.AddSeconds(13), T.AddSeconds(20), T.AddSeconds(23) }, times);
            // The types array is reused here to hold error codes, so 7 is the code given to
            // AddError.
            DBData.GetErrorTime(run, ref times, ref types);
            Assert.Equal(new[] { 7 }, types);
            Assert.Equal(new[] { T.AddSeconds(22) }, times);

            double[] minRef = null, moyRef = null, maxRef = null, minRoll = null, moyRoll = null, maxRoll = null, curr = null;
            Assert.Equal(1, DBData.GetPerfTime(run, ref names, ref times, ref minRef, ref moyRef, ref maxRef, ref minRoll, ref moyRoll, ref maxRoll, ref curr));
            Assert.Equal(new[] { "cpu" }, names);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6, 7 }, new[] { minRef[0], moyRef[0], maxRef[0], minRoll[0], moyRoll[0], maxRoll[0], curr[0] });

            double[] delays = null;
            // Four timer rows come back, yet the returned count is 2.
            Assert.Equal(2, DBData.GetTimerTime(run, ref names, ref times, ref delays));
            Assert.Equal(new[] { "login", "login", "search", "search" }, names);
            // Rows are grouped by timer name and then ordered by time: login 100 (user 1), login
            // 200 (user 2), search 150, search 250.
            Assert.Equal(new double[] { 100, 200, 150, 250 }, delays);

            // One class per user: begin, end, point count, then (time, delay) of each timer.
            double[][] vals = null;
            // Times come back as DateTime ticks stored in doubles; vals[1] is user 2, starting at
            // T+20.
            DBData.GetACPData(run, ref vals);
            Assert.Equal(2, vals.Length);
            DateTime s = T.AddSeconds(20);
            // User 2's entry is start T+20, end T+23, two points, then (T+21, 200) and (T+22,
            // 250); the error at T+22 is not among them.
            Assert.Equal(new double[] { s.Ticks, s.AddSeconds(3).Ticks, 2, s.AddSeconds(1).Ticks, 200, s.AddSeconds(2).Ticks, 250 }, vals[1]);
        }
    }
}
