/*
 * Holds one threshold rule for a counter and tests a freshly added sample against it. Counter
 * creates each Alarm, subscribes LibPerf.ThrowAlarm to its event, and calls the Counter overload
 * after every AddValue. That overload picks the statistic named by the value type and hands it to
 * the float overload, which compares it with the threshold and raises the event when the
 * comparison holds. An alarm therefore fires again on every sample for which its condition stays
 * true.
 */
using System;

namespace LibPerf
{
    class Alarm
    {
        public Alarm(int id, string name, LibPerf.ValType vType, LibPerf.OpType opType, float threshold)
        {
            m_id = id;
            this.name = name;
            this.valueType = vType;
            this.opType = opType;
            this.threshold = threshold;
        }

        /// <summary>
        /// Does nothing unless at least one handler is attached. This overload always returns false,
        /// whatever the comparison gives.
        /// </summary>
        public bool CheckAlarm(Counter c)
        {
            if (m_alarm == null)
                return false;
            // The value type selects which Counter statistic is tested; a value type outside these
            // seven cases tests nothing.
            switch (valueType)
            {
                case LibPerf.ValType.MinRoll:
                    CheckAlarm(c.MinRoll);
                    break;
                case LibPerf.ValType.MaxRoll:
                    CheckAlarm(c.MaxRoll);
                    break;
                case LibPerf.ValType.MoyRoll:
                    CheckAlarm(c.MoyRoll);
                    break;
                case LibPerf.ValType.MinRef:
                    CheckAlarm(c.MinRef);
                    break;
                case LibPerf.ValType.MaxRef:
                    CheckAlarm(c.MaxRef);
                    break;
                case LibPerf.ValType.MoyRef:
                    CheckAlarm(c.MoyRef);
                    break;
                case LibPerf.ValType.Curr:
                    // Current is the newest sample in the rolling window. Counter adds the sample
                    // before it checks alarms, so the window is not empty here.
                    CheckAlarm(c.Get(LibPerf.ValType.Curr));
                    break;
            }

            return false;
        }

        /// <summary>
        /// The comparison is sample-operator-threshold. For example, Sup with threshold 80 fires
        /// for 85 but not for 80, while SupEq fires for both. The event receives the tested value
        /// alongside the rule's own fields.
        /// </summary>
        private bool CheckAlarm(float val)
        {
            switch (opType)
            {
                case LibPerf.OpType.Inf:
                    if (val < threshold)
                    {
                        m_alarm(m_id, name, valueType, opType, threshold, val);
                        return true;
                    }
                    break;
                case LibPerf.OpType.InfEq:
                    if (val <= threshold)
                    {
                        m_alarm(m_id, name, valueType, opType, threshold, val);
                        return true;
                    }
                    break;
                case LibPerf.OpType.Sup:
                    if (val > threshold)
                    {
                        m_alarm(m_id, name, valueType, opType, threshold, val);
                        return true;
                    }
                    break;
                case LibPerf.OpType.SupEq:
                    if (val >= threshold)
                    {
                        m_alarm(m_id, name, valueType, opType, threshold, val);
                        return true;
                    }
                    break;
            }
            return false;
        }

        public string Name
        {
            get { return name; }
        }

        public LibPerf.ValType ValueType
        {
            get { return valueType; }
        }

        public LibPerf.OpType OperatorType
        {
            get { return opType; }
        }

        public float Threshold
        {
            get { return threshold; }
        }

        public int Id
        {
            get { return m_id; }
        }

        private string name;
        private LibPerf.ValType valueType;
        private LibPerf.OpType opType;
        private float threshold;

        private int m_id;

        /// <summary>
        /// Counter subscribes LibPerf.ThrowAlarm here; that handler adds a timestamp and forwards
        /// to the library-wide event.
        /// </summary>
        public delegate void ThrowAlarmDelegate(int id, string name, LibPerf.ValType vType, LibPerf.OpType opType, float threshold, float val);
        public event ThrowAlarmDelegate m_alarm;
    }
}
