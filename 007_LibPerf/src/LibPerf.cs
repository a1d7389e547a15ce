/*
 * Static entry point that forwards counter and alarm calls to one shared Scheduler and exposes two
 * static events for results. Alarms raised by any counter arrive through ThrowAlarm, which stamps
 * them with the current time. ThrowPerf relays the seven-value snapshots pushed by CPerf.
 */
using System;

namespace LibPerf
{
    public class LibPerf
    {
        /// <summary>
        /// Roll values cover the last ten samples and Ref values cover every sample since the
        /// counter was added; Curr is the newest sample.
        /// </summary>
        public enum ValType
        {
            MinRoll =1,
            MoyRoll=2,
            MaxRoll=3,
            MinRef=4,
            MoyRef=5,
            MaxRef=6,
            Curr=7
        }

        public enum OpType
        {
            /// <summary>
            /// Inf and Sup are strict less-than and greater-than; the Eq forms also fire on
            /// equality.
            /// </summary>
            Inf=1,
            Sup=2,
            InfEq=3,
            SupEq=4
        }

        public static void Start()
        {
            m_scheduler.Start();
        }

        public static float Get(int id, ValType valueType)
        {
            return m_scheduler.Get(id, valueType);
        }

        public static int AddCounter(string category, string name, string instanceName)
        {
            return m_scheduler.AddCounter(category, name, instanceName);
        }

        public static bool RemoveCounter(int id)
        {
            return m_scheduler.RemoveCounter(id);
        }

        public static int AddAlarm(int id, string alarmName, ValType valueType, OpType opType, float threshold)
        {
            return m_scheduler.AddAlarm(id, alarmName, valueType, opType, threshold);
        }

        public static void Stop()
        {
            m_scheduler.Stop();
        }

        internal static void ThrowAlarm(int id, string name, ValType vType, OpType opType, float threshold, float val)
        {
            // The alarm is raised only when a handler is attached; with none, it is dropped.
            if (m_alarm != null)
                m_alarm(id, name, vType, opType, threshold, val, DateTime.Now);
        }

        internal static void ThrowPerf(string name, float v1, float v2, float v3, float v4, float v5, float v6, float v7, DateTime time)
        {
            if (m_sendPerf != null)
                m_sendPerf(name, v1, v2, v3, v4, v5, v6, v7, time);
        }

        static Scheduler m_scheduler = new Scheduler();

        public delegate void ThrowAlarmDelegate(int id, string name, ValType vType, OpType opType, float threshold, float val, DateTime time);
        public static event ThrowAlarmDelegate m_alarm;
     
        public delegate void SendPerfDelegate(string name, float v1, float v2, float v3, float v4, float v5, float v6, float v7, DateTime time);
        public static event SendPerfDelegate m_sendPerf;
    }
}
