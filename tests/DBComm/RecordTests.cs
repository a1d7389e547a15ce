/*
 * Runs each DBComm record class against the test database. Each test creates a row, reads it back,
 * modifies it, finds it in the full list and, where a class has one, in the list filtered by its
 * parent key; most tests then delete the row. Values go in and come out through ref parameters;
 * lists return parallel arrays, and the row's index from Array.IndexOf(ids, id) is used in every
 * array. Parent keys come from Db.NewKey, so a filtered list holds only this test's row and can be
 * compared exactly. The full lists are shared with other tests and runs, so they are only
 * searched. The last three tests cover a missing id, a failed call on a one-connection pool, and a
 * wrong password.
 */
using System;
using System.Data.SqlClient;
using DBComm;
using Xunit;

namespace Tests.DBComm
{
    /// <summary>Create, Get, Modify, List, List...With... and Delete of each record class.</summary>
    [Collection("Database")]
    public class RecordTests
    {
        /// <summary>
        /// Whole seconds only, so the equality checks after a round trip do not depend on how
        /// finely the stored value keeps fractions of a second.
        /// </summary>
        static readonly DateTime Date = new DateTime(2024, 1, 2, 3, 4, 5);

        [Fact]
        public void TestRecords()
        {
            DBTest db = Db.Open<DBTest>();
            // Create is given id 0 and writes the new key back through ref; it must be positive.
            int id = 0, version = 1; string name = "login", lang = "C#"; DateTime date = Date;
            db.Create(ref id, ref name, ref date, ref version, ref lang);
            Assert.True(id > 0);
            // The start values differ from the expected ones, so a Get that left a parameter
            // untouched would fail the assertion.
            string gName = null, gLang = null; DateTime gDate = DateTime.MinValue; int gVersion = 0;
            db.Get(ref id, ref gName, ref gDate, ref gVersion, ref gLang);
            // Object arrays let one assertion compare mixed types; boxed ints, strings and
            // DateTimes are compared by value.
            Assert.Equal(new object[] { "login", Date, 1, "C#" }, new object[] { gName, gDate, gVersion, gLang });

            // Every column except id changes, so the assertions after Modify show that each column
            // was written, not just some of them.
            name = "checkout"; version = 2; lang = "VB"; date = Date.AddDays(1);
            db.Modify(ref id, ref name, ref date, ref version, ref lang);
            db.Get(ref id, ref gName, ref gDate, ref gVersion, ref gLang);
            Assert.Equal(new object[] { "checkout", Date.AddDays(1), 2, "VB" }, new object[] { gName, gDate, gVersion, gLang });

            int[] ids = null, versions = null; string[] names = null, langs = null; DateTime[] dates = null;
            // The null arrays are replaced by arrays that List fills, one element per row.
            db.List(ref ids, ref names, ref dates, ref versions, ref langs);
            // If the row is missing, IndexOf gives -1 and the indexing below throws, which fails
            // the test.
            int i = Array.IndexOf(ids, id);
            Assert.Equal(new object[] { "checkout", Date.AddDays(1), 2, "VB" }, new object[] { names[i], dates[i], versions[i], langs[i] });
        }

        [Fact]
        public void FileRecords()
        {
            DBFile db = Db.Open<DBFile>();
            // A random parent key means ListWithTestId below matches only the row created here.
            int id = 0, version = 1, type = 0, test = Db.NewKey(); string name = "main.cs", script = "class A {}";
            db.Create(ref id, ref name, ref version, ref script, ref type, ref test);
            Assert.True(id > 0);
            // gType starts at -1, so the stored type 0 can be told apart from a Get that wrote
            // nothing.
            int gVersion = 0, gType = -1, gTest = 0; string gName = null, gScript = null;
            db.Get(ref id, ref gName, ref gVersion, ref gScript, ref gType, ref gTest);
            Assert.Equal(new object[] { "main.cs", 1, "class A {}", 0, test }, new object[] { gName, gVersion, gScript, gType, gTest });

            // The script contains "\n", which checks that a line break in a script is stored and
            // read back unchanged.
            name = "lib.vb"; version = 2; script = "Module M\nEnd Module"; type = 1;
            db.Modify(ref id, ref name, ref version, ref script, ref type, ref test);
            db.Get(ref id, ref gName, ref gVersion, ref gScript, ref gType, ref gTest);
            Assert.Equal(new object[] { "lib.vb", 2, "Module M\nEnd Module", 1, test }, new object[] { gName, gVersion, gScript, gType, gTest });

            int[] ids = null, versions = null, types = null, tests = null; string[] names = null, scripts = null;
            db.List(ref ids, ref names, ref versions, ref scripts, ref types, ref tests);
            int i = Array.IndexOf(ids, id);
            Assert.Equal(new object[] { "lib.vb", 2, "Module M\nEnd Module", 1, test }, new object[] { names[i], versions[i], scripts[i], types[i], tests[i] });
            // The same arrays are passed again; the filtered call overwrites the ones List filled.
            db.ListWithTestId(test, ref ids, ref names, ref versions, ref scripts, ref types, ref tests);
            // Exactly one id: the row created here, under its unique parent key.
            Assert.Equal(new[] { id }, ids);
            Assert.Equal(new[] { test }, tests);
        }

        [Fact]
        public void RunRecords()
        {
            DBRun db = Db.Open<DBRun>();
            int id = 0, test = Db.NewKey(), ctlPort = 8080, colPort = 8081; DateTime date = Date;
            string ctl = "http://controller", col = "http://collector";
            db.Create(ref id, ref test, ref date, ref ctl, ref ctlPort, ref col, ref colPort);
            Assert.True(id > 0);
            int gTest = 0, gCtlPort = 0, gColPort = 0; DateTime gDate = DateTime.MinValue; string gCtl = null, gCol = null;
            db.Get(ref id, ref gTest, ref gDate, ref gCtl, ref gCtlPort, ref gCol, ref gColPort);
            Assert.Equal(new object[] { test, Date, ctl, 8080, col, 8081 }, new object[] { gTest, gDate, gCtl, gCtlPort, gCol, gColPort });

            // The collector URL and the test key stay the same, so Modify also has to keep the
            // values it is given unchanged.
            ctl = "http://c2"; ctlPort = 9090; colPort = 9091; date = Date.AddHours(1);
            db.Modify(ref id, ref test, ref date, ref ctl, ref ctlPort, ref col, ref colPort);
            db.Get(ref id, ref gTest, ref gDate, ref gCtl, ref gCtlPort, ref gCol, ref gColPort);
            Assert.Equal(new object[] { test, Date.AddHours(1), "http://c2", 9090, col, 9091 }, new object[] { gTest, gDate, gCtl, gCtlPort, gCol, gColPort });

            int[] ids = null, tests = null, ctlPorts = null, colPorts = null; DateTime[] dates = null; string[] ctls = null, cols = null;
            db.List(ref ids, ref tests, ref dates, ref ctls, ref ctlPorts, ref cols, ref colPorts);
            int i = Array.IndexOf(ids, id);
            Assert.Equal(new object[] { test, Date.AddHours(1), "http://c2", 9090, col, 9091 }, new object[] { tests[i], dates[i], ctls[i], ctlPorts[i], cols[i], colPorts[i] });
            db.ListWithTestId(test, ref ids, ref tests, ref dates, ref ctls, ref ctlPorts, ref cols, ref colPorts);
            Assert.Equal(new[] { id }, ids);

            // After Delete, the filtered list must be an empty array. Assert.Empty fails on null,
            // so the list methods must return empty arrays, not null, when no row matches.
            db.Delete(id);
            db.ListWithTestId(test, ref ids, ref tests, ref dates, ref ctls, ref ctlPorts, ref cols, ref colPorts);
            Assert.Empty(ids);
        }

        [Fact]
        public void InjectorRecords()
        {
            DBInjector db = Db.Open<DBInjector>();
            int id = 0, port = 7000, run = Db.NewKey(), delay = 10; string url = "http://inj", script = "s1", vars = "vars.csv";
            db.Create(ref id, ref url, ref port, ref run, ref script, ref vars, ref delay);
            Assert.True(id > 0);
            int gPort = 0, gRun = 0, gDelay = 0; string gUrl = null, gScript = null, gVars = null;
            db.Get(ref id, ref gUrl, ref gPort, ref gRun, ref gScript, ref gVars, ref gDelay);
            Assert.Equal(new object[] { url, 7000, run, "s1", "vars.csv", 10 }, new object[] { gUrl, gPort, gRun, gScript, gVars, gDelay });

            // The URL and run key are kept, and the filter below still finds the row under the
            // same run.
            port = 7001; script = "s2"; vars = "other.csv"; delay = 20;
            db.Modify(ref id, ref url, ref port, ref run, ref script, ref vars, ref delay);
            db.Get(ref id, ref gUrl, ref gPort, ref gRun, ref gScript, ref gVars, ref gDelay);
            Assert.Equal(new object[] { url, 7001, run, "s2", "other.csv", 20 }, new object[] { gUrl, gPort, gRun, gScript, gVars, gDelay });

            int[] ids = null, ports = null, runs = null, delays = null; string[] urls = null, scripts = null, varss = null;
            db.List(ref ids, ref urls, ref ports, ref runs, ref scripts, ref varss, ref delays);
            int i = Array.IndexOf(ids, id);
            Assert.Equal(new object[] { url, 7001, run, "s2", "other.csv", 20 }, new object[] { urls[i], ports[i], runs[i], scripts[i], varss[i], delays[i] });
            db.ListWithRunId(run, ref ids, ref urls, ref ports, ref runs, ref scripts, ref varss, ref delays);
            Assert.Equal(new[] { id }, ids);

            db.Delete(id);
            db.ListWithRunId(run, ref ids, ref urls, ref ports, ref runs, ref scripts, ref varss, ref delays);
            Assert.Empty(ids);
        }

        [Fact]
        public void UserRecords()
        {
            DBUser db = Db.Open<DBUser>();
            int id = 0, vuid = 3, injector = Db.NewKey();
            db.Create(ref id, ref vuid, ref injector);
            Assert.True(id > 0);
            int gVuid = 0, gInjector = 0;
            db.Get(ref id, ref gVuid, ref gInjector);
            Assert.Equal(new[] { 3, injector }, new[] { gVuid, gInjector });

            // Only vuid changes; the injector key must stay the same for ListWithInjectorId to
            // find the row.
            vuid = 4;
            db.Modify(ref id, ref vuid, ref injector);
            db.Get(ref id, ref gVuid, ref gInjector);
            Assert.Equal(4, gVuid);

            int[] ids = null, vuids = null, injectors = null;
            db.List(ref ids, ref vuids, ref injectors);
            int i = Array.IndexOf(ids, id);
            Assert.Equal(new[] { 4, injector }, new[] { vuids[i], injectors[i] });
            db.ListWithInjectorId(injector, ref ids, ref vuids, ref injectors);
            Assert.Equal(new[] { id }, ids);

            db.Delete(id);
            db.ListWithInjectorId(injector, ref ids, ref vuids, ref injectors);
            Assert.Empty(ids);
        }

        [Fact]
        public void PerformanceRecords()
        {
            DBPerformance db = Db.Open<DBPerformance>();
            int id = 0, injector = Db.NewKey(); string name = "cpu", cat = "Processor", counter = "% Processor Time", inst = "_Total";
            db.Create(ref id, ref name, ref cat, ref counter, ref inst, ref injector);
            Assert.True(id > 0);
            int gInjector = 0; string gName = null, gCat = null, gCounter = null, gInst = null;
            db.Get(ref id, ref gName, ref gCat, ref gCounter, ref gInst, ref gInjector);
            Assert.Equal(new object[] { name, cat, counter, inst, injector }, new object[] { gName, gCat, gCounter, gInst, gInjector });

            // An empty instance name is stored and must come back as "" rather than null for the
            // assertion to pass.
            name = "mem"; cat = "Memory"; counter = "Available MBytes"; inst = "";
            db.Modify(ref id, ref name, ref cat, ref counter, ref inst, ref injector);
            db.Get(ref id, ref gName, ref gCat, ref gCounter, ref gInst, ref gInjector);
            Assert.Equal(new object[] { "mem", "Memory", "Available MBytes", "", injector }, new object[] { gName, gCat, gCounter, gInst, gInjector });

            int[] ids = null, injectors = null; string[] names = null, cats = null, counters = null, insts = null;
            db.List(ref ids, ref names, ref cats, ref counters, ref insts, ref injectors);
            int i = Array.IndexOf(ids, id);
            Assert.Equal(new object[] { "mem", "Memory", "Available MBytes", "", injector }, new object[] { names[i], cats[i], counters[i], insts[i], injectors[i] });
            db.ListWithInjectorId(injector, ref ids, ref names, ref cats, ref counters, ref insts, ref injectors);
            Assert.Equal(new[] { id }, ids);

            db.Delete(id);
            db.ListWithInjectorId(injector, ref ids, ref names, ref cats, ref counters, ref insts, ref injectors);
            Assert.Empty(ids);
        }

        [Fact]
        public void PerfAlarmRecords()
        {
            DBPerfAlarm db = Db.Open<DBPerfAlarm>();
            // 80.5 and -3.25 are exact in binary floating point, so float equality after a round
            // trip is exact.
            int id = 0, valtype = 1, optype = 2, perf = Db.NewKey(); string name = "hot"; float threshold = 80.5f;
            db.Create(ref id, ref name, ref valtype, ref optype, ref threshold, ref perf);
            Assert.True(id > 0);
            int gValtype = 0, gOptype = 0, gPerf = 0; string gName = null; float gThreshold = 0;
            db.Get(ref id, ref gName, ref gValtype, ref gOptype, ref gThreshold, ref gPerf);
            Assert.Equal(new object[] { "hot", 1, 2, 80.5f, perf }, new object[] { gName, gValtype, gOptype, gThreshold, gPerf });

            // A valtype of 200 is stored and read back, while the 300 used in
            // ACallThatFailsReleasesItsConnection makes Create throw.
            name = "cold"; valtype = 200; optype = 0; threshold = -3.25f;
            db.Modify(ref id, ref name, ref valtype, ref optype, ref threshold, ref perf);
            db.Get(ref id, ref gName, ref gValtype, ref gOptype, ref gThreshold, ref gPerf);
            Assert.Equal(new object[] { "cold", 200, 0, -3.25f, perf }, new object[] { gName, gValtype, gOptype, gThreshold, gPerf });

            int[] ids = null, valtypes = null, optypes = null, perfs = null; string[] names = null; float[] thresholds = null;
            db.List(ref ids, ref names, ref valtypes, ref optypes, ref thresholds, ref perfs);
            int i = Array.IndexOf(ids, id);
            Assert.Equal(new object[] { "cold", 200, 0, -3.25f, perf }, new object[] { names[i], valtypes[i], optypes[i], thresholds[i], perfs[i] });
            db.ListWithPerformanceId(perf, ref ids, ref names, ref valtypes, ref optypes, ref thresholds, ref perfs);
            Assert.Equal(new[] { id }, ids);

            db.Delete(id);
            db.ListWithPerformanceId(perf, ref ids, ref names, ref valtypes, ref optypes, ref thresholds, ref perfs);
            Assert.Empty(ids);
        }

        [Fact]
        public void SchedulerRecords()
        {
            DBScheduler db = Db.Open<DBScheduler>();
            // Distinct values 1 to 5 make a swap of any two columns show up in the assertion.
            int id = 0, day = 1, hour = 2, min = 3, sec = 4, ms = 5, perf = Db.NewKey();
            db.Create(ref id, ref day, ref hour, ref min, ref sec, ref ms, ref perf);
            Assert.True(id > 0);
            int gDay = 0, gHour = 0, gMin = 0, gSec = 0, gMs = 0, gPerf = 0;
            db.Get(ref id, ref gDay, ref gHour, ref gMin, ref gSec, ref gMs, ref gPerf);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, perf }, new[] { gDay, gHour, gMin, gSec, gMs, gPerf });

            // 23, 59, 58 and 999 put each field near the top of its range on a clock.
            day = 6; hour = 23; min = 59; sec = 58; ms = 999;
            db.Modify(ref id, ref day, ref hour, ref min, ref sec, ref ms, ref perf);
            db.Get(ref id, ref gDay, ref gHour, ref gMin, ref gSec, ref gMs, ref gPerf);
            Assert.Equal(new[] { 6, 23, 59, 58, 999, perf }, new[] { gDay, gHour, gMin, gSec, gMs, gPerf });

            int[] ids = null, days = null, hours = null, mins = null, secs = null, mss = null, perfs = null;
            db.List(ref ids, ref days, ref hours, ref mins, ref secs, ref mss, ref perfs);
            int i = Array.IndexOf(ids, id);
            Assert.Equal(new[] { 6, 23, 59, 58, 999, perf }, new[] { days[i], hours[i], mins[i], secs[i], mss[i], perfs[i] });
            db.ListWithPerformanceId(perf, ref ids, ref days, ref hours, ref mins, ref secs, ref mss, ref perfs);
            Assert.Equal(new[] { id }, ids);

            db.Delete(id);
            db.ListWithPerformanceId(perf, ref ids, ref days, ref hours, ref mins, ref secs, ref mss, ref perfs);
            Assert.Empty(ids);
        }

        [Fact]
        public void ModifyOfAMissingRecordThrowsApplicationException()
        {
            DBUser db = Db.Open<DBUser>();
            // No row has id -1; Modify must throw ApplicationException rather than return as if it
            // had worked.
            int id = -1, vuid = 1, injector = 1;
            Assert.Throws<ApplicationException>(() => db.Modify(ref id, ref vuid, ref injector));
        }

        [Fact]
        public void ACallThatFailsReleasesItsConnection()
        {
            // A pool of one connection: a failed call that kept it would make the next call time out.
            DBPerfAlarm db = new DBPerfAlarm();
            // Cnx ends with ';', so the appended settings form a valid string. With one pooled
            // connection and a 3-second connect timeout, a connection that was never released
            // makes the next call fail within about 3 s.
            db.ConnexionStringBuild(Db.Cnx + "Max Pool Size=1;Connect Timeout=3;");
            // valtype 300 makes Create throw; any exception type is accepted.
            int id = 0, valtype = 300, optype = 0, perf = Db.NewKey(); string name = "cpu"; float threshold = 1;
            Assert.ThrowsAny<Exception>(() => db.Create(ref id, ref name, ref valtype, ref optype, ref threshold, ref perf));
            int[] ids = null, valtypes = null, optypes = null, perfs = null; string[] names = null; float[] thresholds = null;
            // This call needs the pool's only connection. An empty result also shows that the
            // failed Create stored nothing under this key.
            db.ListWithPerformanceId(perf, ref ids, ref names, ref valtypes, ref optypes, ref thresholds, ref perfs);
            Assert.Empty(ids);
        }

        [Fact]
        public void WrongPasswordFailsToOpen()
        {
            // The builder parses Cnx, so only the password changes and every other setting is
            // kept.
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(Db.Cnx);
            b.Password = "not-" + b.Password;
            DBUser db = new DBUser();
            db.ConnexionStringBuild(b.ConnectionString);
            int[] ids = null, vuids = null, injectors = null;
            // The open failure must reach the caller as a SqlException itself, not wrapped in
            // another exception type.
            Assert.Throws<SqlException>(() => db.List(ref ids, ref vuids, ref injectors));
        }
    }
}
