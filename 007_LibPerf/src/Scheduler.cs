/*
 * Owns the list of counters and samples them once a second on a timer thread. Start creates the
 * timer, and Run reads NextValue from each PerformanceCounter and feeds it to Counter.AddValue.
 * The add, remove and read methods change or search the same list, and all of them lock this
 * instance, so sampling, alarm checks and caller calls never interleave. Stop empties the list and
 * disposes the timer, and the finalizer calls Stop.
 */
using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;

namespace LibPerf
{
    class Scheduler
    {
        public Scheduler()
        {
            // Both id counters are incremented before use, so the first counter and the first
            // alarm each get id 2, and -1 stays free to signal failure.
            m_counterId = 1;
            m_alarmId = 1;
        }

        ~Scheduler()
        {
            Stop();
        }

        public void Start()
        {
            m_state.m_stop = false;
            TimerCallback timerDelegate = new TimerCallback(Run); 
            // A due time of 0 takes the first sample at once, then one every 1000 ms; the shared
            // TimerState is passed as the callback state.
            m_state.m_timer = new Timer(timerDelegate, m_state, 0, 1000);
        }

        public int AddCounter(string category, string name, string instanceName)
        {
            try
            {
                // The PerformanceCounter is built outside the lock, so a slow lookup does not hold
                // up sampling; any exception during creation returns -1.
                PerformanceCounter pc = new PerformanceCounter(category, name, instanceName);
                lock (this)
                {
                    m_counterId++;
                    m_state.m_counters.Add(new Counter(m_counterId, pc));
                    return m_counterId;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return -1;
            }
        }

        public bool RemoveCounter(int id)
        {
            bool bRet = false;
            lock (this)
            {
                for (int i = 0; i < m_state.m_counters.Count; i++)
                {
                    Counter c = (Counter)m_state.m_counters[i];
                    if (c != null && c.Id == id)
                    {
                        m_state.m_counters.RemoveAt(i);
                        bRet = true;
                        break;
                    }
                }
            }

            return bRet;
        }

        public float Get(int id, LibPerf.ValType valueType)
        {
            // Returns -1 for an unknown id, the same value Counter.Get gives for an empty window.
            float t = -1;
            lock (this)
            {
                for (int i = 0; i < m_state.m_counters.Count; i++)
                {
                    Counter c = (Counter)m_state.m_counters[i];
                    if (c != null && c.Id == id)
                    {
                        t = c.Get(valueType);
                        break;
                    }
                }
            }

            return t;
        }

        public int AddAlarm(int id, string alarmName, LibPerf.ValType valueType, LibPerf.OpType opType, float threshold)
        {
            int ret = -1;
            lock (this)
            {
                for (int i = 0; i < m_state.m_counters.Count; i++)
                {
                    Counter c = (Counter)m_state.m_counters[i];
                    if (c != null && c.Id == id)
                    {
                        // A new alarm id is taken only when the counter exists; an unknown counter
                        // id returns -1 without using an id.
                        m_alarmId++;
                        c.AddAlarm(m_alarmId, alarmName, valueType, opType, threshold);
                        ret = m_alarmId;
                        break;
                    }
                }
            }

            return ret;
        }

        public bool RemoveAlarm(int id)
        {
            bool bRet = false;
            lock (this)
            {
                // Alarm ids are unique across counters, so the search stops at the first counter
                // that removes one.
                foreach (Counter c in m_state.m_counters)
                {
                    if (c.RemoveAlarm(id) )
                    {
                        bRet = true;
                        break;
                    }
                }
            }

            return bRet;
        }

        public void Stop()
        {
            lock (this)
            {
                // Clearing the list under the lock means a callback already waiting on the lock
                // finds no counters to sample.
                m_state.m_counters.Clear();
                if (m_state.m_timer != null)
                    m_state.m_timer.Dispose();
                m_state.m_timer = null;
                m_state.m_stop = true;
            }
        }

        private void Run(Object state)
        {
            TimerState timerState;

            timerState = (TimerState)state;
            float val;
            lock (this)
            {
                foreach (Counter c in timerState.m_counters)
                {
                    try
                    {
                        val = c.PerfCounter.NextValue();
                        c.AddValue(val);
                    }
                    catch (Exception e)
                    {
                        // A counter whose instance is gone skips this sample; the others go on.
                        Console.WriteLine(e.Message);
                    }
                }

                // The stop flag lets a callback that runs after Stop dispose a timer that is still
                // referenced.
                if (timerState.m_stop && timerState.m_timer != null)
                {
                    timerState.m_timer.Dispose();
                    timerState.m_timer = null;
                }
            }
        }

        class TimerState
        {
            public Timer m_timer;
            public ArrayList m_counters = new ArrayList();
            public bool m_stop = false;
        }

        private volatile TimerState m_state = new TimerState();
        private int m_alarmId;
        private int m_counterId;
    }
}
