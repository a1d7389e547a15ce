/*
 * Runs a Scheduler with a Job subclass that counts and timestamps each OnTop call. WaitFor polls
 * until the expected counts appear. The tests cover one-shot jobs given a date or a delay, a
 * periodic job that is stopped mid-run, removal of a job before it fires, and jobs added from
 * inside another job's OnTop. Fixed sleeps after each wait check that nothing fires again.
 */
using System;
using System.Threading;
using LibScheduler;
using Xunit;

namespace Tests.LibScheduler
{
    public class SchedulerTests
    {
        /// <summary>
        /// OnTop fires while the test thread sleeps and polls, so Count is raised with Interlocked.
        /// At keeps the time of the last firing, and Top lets a test run extra code at that moment.
        /// </summary>
        class Job : Schedulable
        {
            public int Count;
            public DateTime At;
            public Action Top;
            public override void OnTop() { At = DateTime.Now; Interlocked.Increment(ref Count); if (Top != null) Top(); }
        }

        /// <summary>
        /// Checks up to 200 times at 50 ms, about 10 seconds in all. It returns a fresh check at
        /// the end, so a success that comes on the last sleep still passes.
        /// </summary>
        static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        [Fact]
        public void DatedAndDelayedJobsFireOnceAndAreDropped()
        {
            Scheduler scheduler = new Scheduler();
            Job dated = new Job(), delayed = new Job(), far = new Job();
            // far is dated 30 days ahead, so it must be the only job left in taskList at the end,
            // after the fired one-shot jobs have been dropped.
            far.SetDate(DateTime.Now.AddDays(30));
            scheduler.Add(far);
            dated.SetDate(DateTime.Now.AddMilliseconds(100));
            delayed.SetDelay(TimeSpan.FromMilliseconds(200));
            scheduler.Add(dated);
            scheduler.Add(delayed);
            Assert.True(WaitFor(() => dated.Count == 1 && delayed.Count == 1));
            // A further 300 ms after both jobs have fired shows that neither fires a second time.
            Thread.Sleep(300);
            Assert.Equal(1, dated.Count);
            Assert.Equal(1, delayed.Count);
            Assert.Equal(new object[] { far }, scheduler.taskList.ToArray());
        }

        [Fact]
        public void PeriodicJobFiresAgainUntilStopped()
        {
            Scheduler scheduler = new Scheduler();
            Job job = new Job();
            job.SetFrequency(TimeSpan.FromMilliseconds(100));
            scheduler.Add(job);
            Assert.True(WaitFor(() => job.Count >= 3));
            // The count is read after Stop. The 400 ms that follow span four periods, and none of
            // them may add a firing.
            scheduler.Stop();
            int count = job.Count;
            Thread.Sleep(400);
            Assert.Equal(count, job.Count);
        }

        [Fact]
        public void RemovedJobDoesNotFire()
        {
            Scheduler scheduler = new Scheduler();
            Job kept = new Job(), removed = new Job(), last = new Job();
            kept.SetDelay(TimeSpan.FromMilliseconds(300));
            removed.SetDelay(TimeSpan.FromMilliseconds(100));
            scheduler.Add(kept);
            scheduler.Add(removed);
            // removed goes before its 100 ms delay ends. Waiting for kept at 300 ms proves the
            // scheduler kept running past the removed job's time.
            scheduler.Remove(removed);
            Assert.True(WaitFor(() => kept.Count == 1));
            // last is added and removed after the scheduler has already fired a job, so removal is
            // also checked on a scheduler that has run.
            last.SetDelay(TimeSpan.FromMilliseconds(100));
            scheduler.Add(last);
            scheduler.Remove(last);
            Thread.Sleep(500);
            Assert.Equal(0, removed.Count);
            Assert.Equal(0, last.Count);
        }

        [Fact]
        public void JobsAddedFromOnTopFireOnceAtTheirDate()
        {
            Scheduler scheduler = new Scheduler();
            Job first = new Job(), past = new Job(), later = new Job();
            first.SetDelay(TimeSpan.FromMilliseconds(100));
            first.Top = () =>
            {
                // past is dated one second ago, so it must still fire, once, rather than be
                // skipped as overdue.
                past.SetDate(DateTime.Now.AddSeconds(-1));
                scheduler.Add(past);
                later.SetDelay(TimeSpan.FromMilliseconds(300));
                scheduler.Add(later);
            };
            scheduler.Add(first);
            Assert.True(WaitFor(() => later.Count == 1));
            Thread.Sleep(200);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { first.Count, past.Count, later.Count });
            // Next(false) is read as later's due date, and the recorded firing time must not come
            // before it.
            Assert.True(later.At >= later.Next(false));
        }
    }
}
