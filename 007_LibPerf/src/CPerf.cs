/*
 * Gives callers an object view of one registered counter. Construction registers the counter and
 * keeps its id, alarms are added through the same id, and each property reads one statistic
 * through LibPerf. OnTop publishes all seven statistics at once via LibPerf.ThrowPerf with the
 * current time.
 */
using System;
using System.Collections;
using LibScheduler;

namespace LibPerf
{
    public class CPerf : Schedulable
    {
        public CPerf(string category, string name, string instance)
        {
            // Returns -1 when the PerformanceCounter cannot be created. Since issued ids start at
            // 2, reads with -1 find no counter and return -1.
            m_id = LibPerf.AddCounter(category, name, instance);
        }

        public void SetAlarm(string name, LibPerf.ValType valType, LibPerf.OpType opType, float val)
        {
            int id = LibPerf.AddAlarm(m_id, name, valType, opType, val);
            m_alarms.Add(id);
        }

        public override void OnTop()
        {
            // The arguments reach SendPerfDelegate as v1 to v7 in this order: reference min, mean
            // and max, rolling min, mean and max, then current.
            LibPerf.ThrowPerf(name, MinRef, MoyRef, MaxRef, MinRoll, MoyRoll, MaxRoll, Current, DateTime.Now);
        }

        public float MinRef
        {
            get { return LibPerf.Get(m_id, LibPerf.ValType.MinRef); }
        }
        public float MoyRef
        {
            get { return LibPerf.Get(m_id, LibPerf.ValType.MoyRef); }
        }
        public float MaxRef
        {
            get { return LibPerf.Get(m_id, LibPerf.ValType.MaxRef); }
        }
        public float MinRoll
        {
            get { return LibPerf.Get(m_id, LibPerf.ValType.MinRoll); }
        }
        public float MoyRoll
        {
            get { return LibPerf.Get(m_id, LibPerf.ValType.MoyRoll); }
        }
        public float MaxRoll
        {
            get { return LibPerf.Get(m_id, LibPerf.ValType.MaxRoll); }
        }
        public float Current
        {
            get { return LibPerf.Get(m_id, LibPerf.ValType.Curr); }
        }

        private int m_id;
        ArrayList m_alarms = new ArrayList();
    }
}
