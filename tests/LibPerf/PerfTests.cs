/*
 * Tests LibPerf counters, which are sampled over time after Perf.Start. Each test polls with
 * WaitFor until samples or events arrive. The tests cover the value ranges of a processor counter,
 * the ten-sample rolling window of the internal Counter type, alarm conditions, scheduled CPerf
 * sends, and Results.Send for a CPerf.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using LibCommon;
using LibPerf;
using Xunit;
using Perf = LibPerf.LibPerf;

namespace Tests.LibPerf
{
    public class PerfTests
    {
        /// <summary>
        /// The static constructor calls Perf.Start once, before the first test of this class runs.
        /// </summary>
        static PerfTests() { Perf.Start(); }

        /// <summary>
        /// Polls up to 300 times at 50 ms, about 15 s, then returns a final check.
        /// </summary>
        static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        [Fact]
        public void CounterIsSampledAndGivesCurrentRollingAndAllTimeValues()
        {
            int id = Perf.AddCounter("Processor", "% Processor Time", "_Total");
            // Waits until a sample makes Curr non-negative before reading the other values.
            Assert.True(WaitFor(() => Perf.Get(id, Perf.ValType.Curr) >= 0));
            float cur = Perf.Get(id, Perf.ValType.Curr);
            Assert.InRange(cur, Perf.Get(id, Perf.ValType.MinRoll), Perf.Get(id, Perf.ValType.MaxRoll));
            Assert.InRange(Perf.Get(id, Perf.ValType.MoyRoll), Perf.Get(id, Perf.ValType.MinRoll), Perf.Get(id, Perf.ValType.MaxRoll));
            Assert.InRange(Perf.Get(id, Perf.ValType.MoyRef), Perf.Get(id, Perf.ValType.MinRef), Perf.Get(id, Perf.ValType.MaxRef));
            // An unknown id and an empty counter name both give -1.
            Assert.Equal(-1, Perf.Get(-5, Perf.ValType.Curr));
            Assert.Equal(-1, Perf.AddCounter("Processor", "", "_Total"));
        }

        [Fact]
        public void RollingValuesCoverTheLastTenSamples()
        {
            // Counter is reached by reflection and built with arguments 1 and null.
            Type type = typeof(Perf).Assembly.GetType("LibPerf.Counter");
            object counter = Activator.CreateInstance(type, 1, null);
            for (int i = 1; i <= 11; i++) type.GetMethod("AddValue").Invoke(counter, new object[] { (float)i });
            // After values 1 to 11 the last ten are 2..11: rolling min 2, mean 6.5, max 11, while
            // MinRef keeps 1 across all values.
            Assert.Equal(new[] { 2f, 6.5f, 11f, 1f }, new[] { "MinRoll", "MoyRoll", "MaxRoll", "MinRef" }.Select(p => (float)type.GetProperty(p).GetValue(counter)));
        }

        [Fact]
        public void AlarmIsRaisedOnlyWhenItsConditionHolds()
        {
            ArrayList names = ArrayList.Synchronized(new ArrayList());
            // Records the alarm name, the value type, the operator and the threshold.
            Perf.ThrowAlarmDelegate handler = (id, name, v, op, t, val, time) => names.Add(name + " " + v + " " + op + " " + t);
            Perf.m_alarm += handler;
            try
            {
                CPerf perf = new CPerf("Processor", "% Processor Time", "_Total");
                // All three alarms use a threshold of -1: "never" fires only if MinRef falls below
                // -1, while SupEq -1 fires on any sample of 0 or more.
                perf.SetAlarm("never", Perf.ValType.MinRef, Perf.OpType.Inf, -1);
                perf.SetAlarm("always", Perf.ValType.MaxRoll, Perf.OpType.SupEq, -1);
                perf.SetAlarm("current", Perf.ValType.Curr, Perf.OpType.SupEq, -1);
                // By the time "current" has fired, "always" is expected to have fired as well.
                Assert.True(WaitFor(() => names.Contains("current Curr SupEq -1")));
                Assert.Contains("always MaxRoll SupEq -1", names.ToArray());
                Assert.DoesNotContain("never MinRef Inf -1", names.ToArray());
            }
            finally { Perf.m_alarm -= handler; }
        }

        /// <summary>
        /// The order matches the arguments of the perf send events: the three all-time values, the
        /// three rolling values, then the current value.
        /// </summary>
        static float[] Seven(CPerf p) { return new[] { p.MinRef, p.MoyRef, p.MaxRef, p.MinRoll, p.MoyRoll, p.MaxRoll, p.Current }; }

        // Values can change between two reads when a sample lands, so a send counts when it
        // matches the values read just before and after it.
        [Fact]
        public void ScheduledCPerfSendsItsSevenValues()
        {
            CPerf perf = new CPerf("Processor", "% Processor Time", "_Total");
            perf.Name = "cpu";
            bool matched = false;
            Perf.SendPerfDelegate handler = (name, v1, v2, v3, v4, v5, v6, v7, time) =>
            {
                float[] before = Seven(perf);
                // Because of |=, one matching send is enough for the test to pass.
                matched |= name == "cpu" && perf.Current >= 0 && before.SequenceEqual(new[] { v1, v2, v3, v4, v5, v6, v7 });
            };
            Perf.m_sendPerf += handler;
            global::LibScheduler.Scheduler scheduler = new global::LibScheduler.Scheduler();
            try
            {
                // Samples every 100 ms, set before the counter is handed to the scheduler.
                perf.SetFrequency(TimeSpan.FromMilliseconds(100));
                scheduler.Add(perf);
                Assert.True(WaitFor(() => matched));
            }
            finally { scheduler.Stop(); Perf.m_sendPerf -= handler; }
        }

        [Fact]
        public void ResultsSendRaisesItsPerfEventWithTheSevenValues()
        {
            CPerf perf = new CPerf("Processor", "% Processor Time", "_Total");
            float[] sent = null;
            Results.SendPerf handler = (name, v1, v2, v3, v4, v5, v6, v7, time) => { if (name == "p") sent = new[] { v1, v2, v3, v4, v5, v6, v7 }; };
            Results.m_sendPerf += handler;
            try
            {
                Assert.True(WaitFor(() =>
                {
                    // Each poll reads the values, sends them, and passes only if the event carried
                    // them and nothing changed by the second read.
                    float[] before = Seven(perf);
                    Results.Send("p", perf);
                    return perf.Current >= 0 && before.SequenceEqual(sent) && before.SequenceEqual(Seven(perf));
                }));
            }
            finally { Results.m_sendPerf -= handler; }
        }
    }
}
