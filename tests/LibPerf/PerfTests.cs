using System;
using System.Collections;
using System.Threading;
using LibPerf;
using Xunit;
using Perf = LibPerf.LibPerf;

namespace Tests.LibPerf
{
    public class PerfTests
    {
        static PerfTests() { Perf.Start(); }

        static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        [Fact]
        public void CounterIsSampledAndGivesCurrentRollingAndAllTimeValues()
        {
            int id = Perf.AddCounter("Processor", "% Processor Time", "_Total");
            Assert.True(WaitFor(() => Perf.Get(id, Perf.ValType.Curr) >= 0));
            float cur = Perf.Get(id, Perf.ValType.Curr);
            Assert.InRange(cur, Perf.Get(id, Perf.ValType.MinRoll), Perf.Get(id, Perf.ValType.MaxRoll));
            Assert.InRange(Perf.Get(id, Perf.ValType.MoyRoll), Perf.Get(id, Perf.ValType.MinRoll), Perf.Get(id, Perf.ValType.MaxRoll));
            Assert.InRange(Perf.Get(id, Perf.ValType.MoyRef), Perf.Get(id, Perf.ValType.MinRef), Perf.Get(id, Perf.ValType.MaxRef));
            Assert.Equal(-1, Perf.Get(-5, Perf.ValType.Curr));
        }

        [Fact]
        public void AlarmIsRaisedOnlyWhenItsConditionHolds()
        {
            ArrayList names = ArrayList.Synchronized(new ArrayList());
            Perf.ThrowAlarmDelegate handler = (id, name, v, op, t, val, time) => names.Add(name + " " + v + " " + op + " " + t);
            Perf.m_alarm += handler;
            try
            {
                CPerf perf = new CPerf("Processor", "% Processor Time", "_Total");
                perf.SetAlarm("never", Perf.ValType.MinRef, Perf.OpType.Inf, -1);
                perf.SetAlarm("always", Perf.ValType.MaxRoll, Perf.OpType.SupEq, -1);
                Assert.True(WaitFor(() => names.Count > 0));
                Assert.Equal("always MaxRoll SupEq -1", names[0]);
                Assert.DoesNotContain("never MinRef Inf -1", names.ToArray());
            }
            finally { Perf.m_alarm -= handler; }
        }

        [Fact]
        public void ScheduledCPerfSendsItsSevenValues()
        {
            CPerf perf = new CPerf("Processor", "% Processor Time", "_Total");
            perf.Name = "cpu";
            bool matched = false;
            Perf.SendPerfDelegate handler = (name, v1, v2, v3, v4, v5, v6, v7, time) =>
            {
                if (name == "cpu" && perf.Current >= 0 && v1 == perf.MinRef && v2 == perf.MoyRef && v3 == perf.MaxRef
                    && v4 == perf.MinRoll && v5 == perf.MoyRoll && v6 == perf.MaxRoll && v7 == perf.Current)
                    matched = true;
            };
            Perf.m_sendPerf += handler;
            global::LibScheduler.Scheduler scheduler = new global::LibScheduler.Scheduler();
            try
            {
                perf.SetFrequency(TimeSpan.FromMilliseconds(100));
                scheduler.Add(perf);
                Assert.True(WaitFor(() => matched));
            }
            finally { scheduler.Stop(); Perf.m_sendPerf -= handler; }
        }
    }
}
